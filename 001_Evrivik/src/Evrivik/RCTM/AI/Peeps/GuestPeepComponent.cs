/*
 * Keeps a guest peep's profile, links it to a GuestActor and connects the actor's thoughts and
 * selection to the UI. SetGuestProfile stores the age profile, price tolerance and food
 * preference, and Start passes them to the actor. SetupComponent creates the actor and registers
 * the idea and animation handlers. Ideas from the actor wait in one slot until FixedUpdate turns
 * them into a thought bubble. Selection opens or closes a peep view, a debug window and a child
 * selection tile, and OnDestroy undoes the selection and the handler.
 */
using UnityEngine;
using Assets.Scripts.AI.Peeps.Events;
using static Evrivik.RCTM.Views.PeepView;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class GuestPeepComponent : PeepComponent
    {
        protected PeepAgeProfileTypeEnum profileType;
        /// <summary>
        /// Stays at 1.0 unless SetGuestProfile is called before Start passes it to the actor.
        /// </summary>
        protected float priceRatioTolerance = 1.0f;
        protected FoodTypeEnum foodPreference;

        /// <summary>
        /// Holds one pending thought: a newer idea replaces one not yet shown, and it is cleared
        /// once a bubble is created.
        /// </summary>
        protected PeepThoughtEventArgs nextThought;
        /// <summary>
        /// Set from outside through IsThinking; while it is true, new ideas are dropped and a
        /// pending thought is held back.
        /// </summary>
        protected bool isThinking;
        protected float peepHeight;

        private bool selectedForView;

        public GuestPeepComponent(): base() { }

        public PeepThoughtEventArgs NextThought
        {
            set { nextThought = value; }
        }

        public bool IsThinking
        {
            get { return isThinking; }
            set { isThinking = value; }
        }

        public float PeepHeight
        {
            get { return peepHeight; }
            set { peepHeight = value; }
        }

        public bool SelectedForView { get { return selectedForView; } }

        public PeepAgeProfileTypeEnum PeepProfileType { get { return profileType; } }
        public float PriceRatioTolerance { get { return priceRatioTolerance; } }
        public FoodTypeEnum FoodPreference { get { return foodPreference; } }

        public float Fun { get { return actor.PeepNeeds.Fun; } }
        public float Satiety { get { return actor.PeepNeeds.Satiety; } }
        public float Hygiene { get { return actor.PeepNeeds.Hygiene; } }

        /// <summary>
        /// The cast works because SetupComponent always creates a GuestActor; any other actor type
        /// would throw InvalidCastException.
        /// </summary>
        public GuestActor GuestActor { get { return (GuestActor)actor; } }

        private void Start()
        {
            // The profile must be set by SetGuestProfile before Start runs, and it reaches the
            // actor before the base start logic.
            actor.SetProfile(profileType, priceRatioTolerance, foodPreference);

            base.Start();
        }

        private void FixedUpdate()
        {
            base.FixedUpdate();

            // A thought that arrives while the peep is thinking stays queued and is shown on the
            // first fixed step after thinking ends.
            if (nextThought != null && !isThinking)
            {
                PeepsThoughtsDisplayManager.Instance.CreateThoughtBubble(this, nextThought);

                nextThought = null;
            }
        }

        public override void SetupComponent()
        {
            nextThought = null;
            isThinking = false;
            // The actor starts at the object's local position, with the current park's entity map,
            // the object's name and a random visual time.
            actor = new GuestActor(gameObject.transform.localPosition, ParkManager.currentPark.GetParkEntitiesMap(), gameObject.name, SimulationParameters.GetRandonVisualTimeInEntityInSeconds());
            actor.SetupActor();

            actor.AddExpressIdeaHandler(new Evrivik.RCTM.AI.ExpressIdea(ExpressIdeaHandler));
            actor.AddAnimationCallHandler(AnimateCallHandler);

            base.SetupComponent();
        }

        /// <summary>
        /// Returns the component so calls can be chained while the peep is spawned.
        /// </summary>
        public PeepComponent SetGuestProfile(PeepAgeProfileTypeEnum profileType, float priceRatio, FoodTypeEnum foodPreference)
        {
            this.profileType = profileType;
            priceRatioTolerance = priceRatio;
            this.foodPreference = foodPreference;

            return this;
        }

        /// <summary>
        /// Only a change of state opens or closes the view, so repeating the current value does
        /// nothing.
        /// </summary>
        public void SetSelectedForView(bool select)
        {
            if (select && !selectedForView)
            {
                OpenPeepView();
            }
            else if (!select && selectedForView)
            {
                DebugLogger.Instance.CloseDebugWindow();
                ClosePeepView();
            }
            // The flag is updated after ClosePeepView because that method only cleans up while
            // selectedForView is still true.
            selectedForView = select;
        }

        protected void OpenPeepView()
        {
            PeepViewData peepViewData = new PeepViewData();
            peepViewData.peepComponent = this;

            // This view id must match the one given to RemoveView in ClosePeepView.
            ViewManager.Instance.AddView(132109381, peepViewData);

            DebugLogger.Instance.OpenDebugWindow(DebugLogger.DebugMsgType.SinglePeepMsg, actor);

            // The tile is named so ClosePeepView can find it, and it is parented to the peep so it
            // moves with it.
            GameObject center = (GameObject)GameObject.Instantiate(Resources.Load("World_Tile"));
            center.name = "SelectionBlock";
            center.GetComponent<world_tile>().makeTile(0.1f, 3);
            center.transform.position = gameObject.transform.position;
            center.transform.parent = gameObject.transform;
        }

        protected void ClosePeepView()
        {
            if (selectedForView)
            {
                Transform centerTransform = gameObject.transform.Find("SelectionBlock");
                if (centerTransform != null)
                {
                    Object.Destroy(centerTransform.gameObject);
                }

                ViewManager.Instance.RemoveView(132109381, null, false);
            }
        }

        protected void ExpressIdeaHandler(System.EventArgs args)
        {
            // Ideas that arrive while thinking are thrown away, not queued.
            if (isThinking) return;

            // Event args of any other type are ignored.
            if (args is PeepThoughtEventArgs) nextThought = (PeepThoughtEventArgs)args;
        }

        public new void OnDestroy()
        {
            if (selectedForView)
            {
                ClosePeepView();
            }

            // Unregisters the handler so the actor no longer calls into this destroyed component.
            actor.RemoveExpressIdeaHandler(new Evrivik.RCTM.AI.ExpressIdea(ExpressIdeaHandler));
            base.OnDestroy();
        }
    }
}
