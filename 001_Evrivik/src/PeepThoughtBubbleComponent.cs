/*
 * Shows a thought bubble above a guest peep or a train-station peep. It turns a thought into an
 * icon sprite and follows the peep's screen position in LateUpdate. It destroys itself after a
 * shared timeout, or as soon as the peep stops being in the park. Tapping the icon swaps it for
 * localized text and opens the peep view. The tap may also award appreciation hearts and
 * dispatches achievement events. The static currentThoughtText keeps one expanded text bubble at a
 * time, and OnDestroy clears it, closes the peep view and starts the heart effects on the shared
 * CoroutineRunner. Callers create the object, which runs Awake, then call one Configure method,
 * which starts the timeout.
 */
using System.Collections;
using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Achievements;
using Assets.Scripts.AI.Peeps.Events;
using static Evrivik.RCTM.Views.PeepView;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Social;

/// <summary>
/// Data for one thought message. stringID is a localization key. isPositive picks the sound and
/// achievement and gates hearts. useFriend and useFacebook choose which value fills the message's
/// format placeholder.
/// </summary>
[System.Serializable]
public class PeepThoughtString
{
    public string stringID;
    public bool isPositive;
    /// <summary>
    /// A fraction that OnIconTapped multiplies by 100 and compares with an integer roll. For
    /// example, 0.3 becomes 30, so a roll below 30 awards a heart.
    /// </summary>
    public float heartDropRate;
    public bool useFacebook;
    public bool useFriend;
}


public class PeepThoughtBubbleComponent : MonoBehaviour
{
    /// <summary>
    /// Camera margins passed to CameraUtils.Is2DObjectOnCamera. The open value replaces the default
    /// once the bubble is tapped.
    /// </summary>
    private const int THOUGHT_BUBBLE_OPEN_CAMERA_OFFSET = 800;
    private const int THOUGHT_BUBBLE_DEFAULT_CAMERA_OFFSET = 400;
    private static readonly string THOUGHT_BUBBLE_ICONS_RESOURCE_PATH = "Billboards/Peep_ThoughtBubbles/";
    private static readonly string PEEP_MOOD_ICONS_RESOURCE_PATH = "PeepMoods/";
    private static readonly string HEART_VFX_PREFAB_NAME = "AppreciationHeartsFX";

    private static readonly Vector3 DoubleHeartOffset = new Vector3(2.5f, 0f, 0f);
    private const int OneHeart = 1;
    private const int DoubleHeart = 2;
    /// <summary>
    /// Shared by every bubble and built on the first timer run, so the stay-on-screen time is read
    /// from the parameters only once per session.
    /// </summary>
    private static WaitForSeconds bubbleTimeout = null;

    private int curThoughtBubbleCameraOffset = THOUGHT_BUBBLE_DEFAULT_CAMERA_OFFSET;
    /// <summary>
    /// Starts at 200 and is raised to 400 by OnIconTapped.
    /// </summary>
    private int curThoughtBubbleCameraHalfOffset = THOUGHT_BUBBLE_DEFAULT_CAMERA_OFFSET / 2;

    protected PeepThoughtEventArgs thought;
    public PeepThoughtEventArgs Thought { get { return thought; } }

    protected GuestPeepComponent thinkingPeep;
    /// <summary>
    /// At most one of these two is set, by ConfigureThoughtBubble or ConfigureTrainThoughtBubble
    /// respectively. LateUpdate uses whichever is set to decide whether the bubble survives.
    /// </summary>
    protected PeepTrainStationComponent thinkingPeepTrain;

    /// <summary>
    /// The object whose position UpdatePosition tracks, whichever kind of peep it belongs to.
    /// </summary>
    private GameObject currentThinkingPeep = null;
    protected IEnumerator thoughtBubbleTimer;
    /// <summary>
    /// The bubble whose text is currently expanded. OnIconTapped replaces it, and OnDestroy clears
    /// it only if it still points at the dying bubble.
    /// </summary>
    private static PeepThoughtBubbleComponent currentThoughtText = null;

    [SerializeField]
    private Transform thoughtBubbleIcon;

    [SerializeField]
    private Image iconImg;

    [SerializeField]
    private Transform thoughtBubbleText;

    [SerializeField]
    private Text messageTxt;

    [SerializeField]
    private Image appreciationHeartImg;

    [SerializeField]
    private Image appreciationHeartDoubleImg;

    /// <summary>
    /// Set during the heart roll in OnIconTapped and read later by OnTextDismissed to spawn the
    /// heart effects.
    /// </summary>
    private bool hasAppreciationHeart = false;

    private bool isDoubleHeart = false;

    /// <summary>
    /// World-space lift equal to the peep's height, so the bubble sits above the head instead of at
    /// the feet.
    /// </summary>
    private Vector3 heightOffset;

    /// <summary>
    /// Visibility result from the previous UpdatePosition. It lets the bubble move one last time on
    /// the frame the peep leaves the camera.
    /// </summary>
    private bool isOnScreen = true;

    /// <summary>
    /// Frame counter for throttling position updates in LateUpdate.
    /// </summary>
    private int counter = 0;

    /// <summary>
    /// Set by OnApplicationQuit so OnDestroy does not start the dismissal coroutine during
    /// shutdown.
    /// </summary>
    private bool quitting = false;

    /// <summary>
    /// Both halves start hidden. The Configure methods reveal the icon, and OnIconTapped swaps it
    /// for the text.
    /// </summary>
    public void Awake()
    {
        thoughtBubbleIcon.gameObject.SetActive(false);
        thoughtBubbleText.gameObject.SetActive(false);

        thinkingPeep = null;
        thinkingPeepTrain = null;
        currentThinkingPeep = null;
    }

    public void ConfigureThoughtBubble(GuestPeepComponent thinkingPeep, PeepThoughtEventArgs peepThought)
    {
        // Destroy(this) removes only this component, and its OnDestroy runs with no peep assigned.
        if (thinkingPeep == null)
        {
            Destroy(this);
            return;
        }

        string iconSprite = string.Empty;

        // Mood thoughts load from the PeepMoods folder and every other thought from the billboard
        // icon folder. Any type not listed falls back to the neutral mood face.
        switch (peepThought.type)
        {
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood:
                iconSprite = PEEP_MOOD_ICONS_RESOURCE_PATH + "Peep_Mood_0_PissedOff";
                break;
            case PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFun:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughRide:
            case PeepThoughtEventArgs.ThoughtType.BadRideQuality:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Balloon";
                break;
            case PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionHygiene:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughToilet:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Toilet";
                break;
            case PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFood:
            case PeepThoughtEventArgs.ThoughtType.NotEnoughResto:
            case PeepThoughtEventArgs.ThoughtType.BadFoodQuality:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Food";
                break;
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkEuphoric:
            case PeepThoughtEventArgs.ThoughtType.ReachedEuphoric:
                iconSprite = PEEP_MOOD_ICONS_RESOURCE_PATH + "Peep_Mood_5_Euphoric";
                break;
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkVeryHappy:
            case PeepThoughtEventArgs.ThoughtType.ReachedVeryHappy:
                iconSprite = PEEP_MOOD_ICONS_RESOURCE_PATH + "Peep_Mood_4_VeryHappy";
                break;
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkSlightlyHappy:
            case PeepThoughtEventArgs.ThoughtType.ReachedSlightlyHappy:
                iconSprite = PEEP_MOOD_ICONS_RESOURCE_PATH + "Peep_Mood_3_SlightlyHappy";
                break;
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkNeutral:
            case PeepThoughtEventArgs.ThoughtType.ReachedNeutral:
                iconSprite = PEEP_MOOD_ICONS_RESOURCE_PATH + "Peep_Mood_2_Neutral";
                break;
            case PeepThoughtEventArgs.ThoughtType.CannotRideFullRide:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Full";
                break;
            case PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Access";
                break;
            case PeepThoughtEventArgs.ThoughtType.CannotRideBroken:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Broken";
                break;
            case PeepThoughtEventArgs.ThoughtType.CannotRideTooExpensive:
            case PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryExpensive:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Price";
                break;
            case PeepThoughtEventArgs.ThoughtType.FoundGoodDeal:
            case PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryCheap:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Positive_Price";
                break;
            case PeepThoughtEventArgs.ThoughtType.DecorationFeedback:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Positive_Decoration";
                break;
            case PeepThoughtEventArgs.ThoughtType.FavoriteRideFeedback:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Positive_Balloon";
                break;
            case PeepThoughtEventArgs.ThoughtType.FavoriteFoodFeedback:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Positive_Food";
                break;
            case PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageLow:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_QuestionMark";
                break;
            case PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageHigh:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_exclamation_blue";
                break;
            case PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageLow:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_cog_red";
                break;
            case PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageHigh:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_cog_blue";
                break;
            case PeepThoughtEventArgs.ThoughtType.JanitorCoverageLow:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "trash_red";
                break;
            case PeepThoughtEventArgs.ThoughtType.JanitorCoverageHigh:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "trash_blue";
                break;
            case PeepThoughtEventArgs.ThoughtType.JanitorDirtyTrigger:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Dirty_Red";
                break;
            case PeepThoughtEventArgs.ThoughtType.EntertainerCoverageLow:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Entertainer";
                break;
            case PeepThoughtEventArgs.ThoughtType.EntertainerCoverageHigh:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Positive_EntertainerCoverage";
                break;
            case PeepThoughtEventArgs.ThoughtType.EntertainerFeedback:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Positive_Entertainer";
                break;
            case PeepThoughtEventArgs.ThoughtType.NotEnoughAsian:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_AsianFood";
                break;
            case PeepThoughtEventArgs.ThoughtType.NotEnoughFastFood:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_FastFood";
                break;
            case PeepThoughtEventArgs.ThoughtType.NotEnoughHealthy:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_HealthyFood";
                break;
            case PeepThoughtEventArgs.ThoughtType.NotEnoughItalian:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_ItalianFood";
                break;
            case PeepThoughtEventArgs.ThoughtType.NotEnoughMexican:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_MexicanFood";
                break;
            case PeepThoughtEventArgs.ThoughtType.NotEnoughSweets:
                iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Negative_Sweets";
                break;
            default:
                iconSprite = PEEP_MOOD_ICONS_RESOURCE_PATH + "Peep_Mood_2_Neutral";
                break;
        }

        // If the path has no sprite, Resources.Load returns null and the image is left without a
        // sprite.
        var icon = Resources.Load<Sprite>(iconSprite);
        iconImg.sprite = icon;

        thought = peepThought;
        this.thinkingPeep = thinkingPeep;
        currentThinkingPeep = this.thinkingPeep.gameObject;

        // The timeout starts before the peep is flagged as thinking. OnDestroy later clears that
        // flag, whether the bubble ends by timeout, tap or the peep leaving.
        StartTimer();
        this.thinkingPeep.IsThinking = true;

        // Sorting first among siblings draws the collapsed icon beneath other bubbles. The
        // expanded text is later moved last so it draws on top.
        this.gameObject.transform.SetAsFirstSibling();

        heightOffset = Vector3.up * this.thinkingPeep.PeepHeight;
        // Forced, so the bubble gets a valid position even when the peep starts off camera.
        UpdatePosition(true);

        thoughtBubbleIcon.gameObject.SetActive(true);
    }

    public void ConfigureTrainThoughtBubble(PeepTrainStationComponent thinkingPeepTrain, PeepThoughtEventArgs peepThought)
    {
        if (thinkingPeepTrain == null)
        {
            Destroy(this);
            return;
        }

        // Train bubbles always use one icon, whatever the thought type. They also never set a
        // thinking flag on the peep.
        string iconSprite = THOUGHT_BUBBLE_ICONS_RESOURCE_PATH + "Icon_Positive_Train";

        var icon = Resources.Load<Sprite>(iconSprite);
        iconImg.sprite = icon;

        thought = peepThought;
        this.thinkingPeepTrain = thinkingPeepTrain;
        currentThinkingPeep = this.thinkingPeepTrain.gameObject;

        StartTimer();
        this.gameObject.transform.SetAsFirstSibling();

        heightOffset = Vector3.up * this.thinkingPeepTrain.PeepHeight;
        UpdatePosition(true);

        thoughtBubbleIcon.gameObject.SetActive(true);
    }

    private void UpdatePosition(bool force = false)
    {
        // Returns whether the lifted peep position is inside the camera with the current margins,
        // and outputs the screen position to place the bubble at.
        bool isObjectInFocus = CameraUtils.Is2DObjectOnCamera(currentThinkingPeep.transform.position + heightOffset,
                curThoughtBubbleCameraHalfOffset,
                curThoughtBubbleCameraOffset,
                curThoughtBubbleCameraOffset,
                curThoughtBubbleCameraOffset,
                out Vector3 newMaskPosition);

        // This reduces to visible, forced, or visible last time. A bubble whose peep walks off
        // screen moves once more on the exit frame, then freezes until the peep is visible again.
        if (isObjectInFocus || force || (isOnScreen && !isObjectInFocus))
        {
            transform.position = newMaskPosition;
        }

        isOnScreen = isObjectInFocus;
    }

    public void LateUpdate()
    {
        // A guest that boards a ride, or a train peep that stops walking, ends the bubble. It also
        // ends if neither peep was ever set.
        bool thinkingPeepIsInPark = thinkingPeep != null && !thinkingPeep.IsUsingRide();
        bool thinkingPeepTrainIsInPark = thinkingPeepTrain != null && thinkingPeepTrain.IsWalking;
        if (thinkingPeepIsInPark || thinkingPeepTrainIsInPark)
        {
            // The post-increment makes the update run every GetFramesToSkip()+1 frames. With a
            // skip of 2, counter goes 0, 1, 2, and the update runs on the third frame before
            // resetting. With a skip of 0, it runs every frame.
            if (counter++ >= QualitySettings.Instance.GetFramesToSkip())
            {
                UpdatePosition();
                counter = 0;
            }
        }
        else
        {
            // Destroying the GameObject runs OnDestroy, which stops the timer and releases the
            // peep.
            Destroy(gameObject);
        }
    }

    public void OnIconTapped()
    {
        // Wider margins keep the expanded text tracked over a larger part of the screen.
        curThoughtBubbleCameraOffset = THOUGHT_BUBBLE_OPEN_CAMERA_OFFSET;
        curThoughtBubbleCameraHalfOffset = THOUGHT_BUBBLE_DEFAULT_CAMERA_OFFSET;
        ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();

        // Closes any other expanded text first and plays its heart effects. Destroy is deferred,
        // and when a message is found below, currentThoughtText is reassigned before then. The old
        // bubble's OnDestroy then sees it is no longer current, so it neither removes the new peep
        // view nor replays the hearts.
        if (currentThoughtText != null)
        {
            CoroutineRunner.RunCoroutine(OnTextDismissed(currentThoughtText));
            Destroy(currentThoughtText.gameObject);
        }

        // With no message, the icon stays collapsed, but the PeepBubble and Tap events at the end
        // are still dispatched.
        var thoughtString = PeepsThoughtsDisplayManager.Instance.GetMessageToDisplay(thought);
        if (thoughtString != null)
        {
            string message = Localization.Instance.GetLocalizedString(thoughtString.stringID);
            // Only one format argument is applied, chosen in this order: the friend name, then the
            // player name, then the thought's park entity name. If none apply, the localized
            // string is used as is.
            if (thoughtString.useFriend)
            {
                string friendName = PeepsThoughtsDisplayManager.Instance.GetFriendNameToDisplay();
                message = string.Format(message, friendName);
            }
            else if (thoughtString.useFacebook)
            {
                message = string.Format(message, SocialPlatformsManager.Instance.GetPlayerName());
            }
            else if (thought.parkEntityThoughtAbout != null)
            {
                message = string.Format(message, thought.parkEntityThoughtAbout.ParkEntityName);
            }

            messageTxt.text = message;
            messageTxt.color = PeepsThoughtsDisplayManager.Instance.GetThoughtTextColor(thoughtString);


            // Stopping the timeout keeps the expanded text up until it is tapped or the peep
            // leaves the park.
            StopTimer();
            thoughtBubbleIcon.gameObject.SetActive(false);
            thoughtBubbleText.gameObject.SetActive(true);
            this.gameObject.transform.SetAsLastSibling();

            // Guest bubbles open or refresh the peep view for that guest. Train bubbles have no
            // guest, so they close any open peep view instead.
            if (thinkingPeep != null)
            {
                ViewManager vm = ViewManager.Instance;
                vm.UpdateView(ViewEnum.InGameOverlayView, true);
                var data = new PeepViewData();
                data.peepComponent = thinkingPeep;

                if (vm.IsActiveView(ViewEnum.PeepView))
                {
                    vm.UpdateView(ViewEnum.PeepView, data);
                }
                else
                {
                    vm.AddView(ViewEnum.PeepView, data);
                }
            }
            else
            {
                ViewManager.Instance.RemoveView(ViewEnum.PeepView);
            }

            // From here this bubble owns the peep view, and its OnDestroy will close it.
            currentThoughtText = this;

            // Reset before the roll so a bubble tapped again does not keep an earlier result.
            hasAppreciationHeart = false;
            isDoubleHeart = false;

            //Heart Mechanic
            if ((SocialPlatformsManager.Instance.IsFacebookConnected() || SocialPlatformsManager.Instance.IsGamingNetworkConnected()) && Evrivik.RCTM.Player.Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency && thoughtString.isPositive)
            {
                // Reached only when the condition above holds: the player is connected to a social
                // platform, has reached the unlock level, and the thought is positive.
                float heartDropRate = thoughtString.heartDropRate * 100.0f;

                if (heartDropRate > 0f)
                {
                    // One roll decides both checks, so the double-heart chance is effectively
                    // capped by the single-heart chance.
                    int heartDropRNG = RandomNumberGenerator.Instance.Range(0, 100);
                    if (heartDropRNG < heartDropRate)
                    {
                        // The double chance adds the train boost to the love bird shop count times
                        // the first shop card's bonus percent. For example, a boost of 0.05 with 2
                        // shops at 10% gives 0.25, which becomes 25. With a heart rate of 30,
                        // rolls 0–24 give two hearts, 25–29 give one, and higher rolls give none.
                        float rideDoubleHeartDrop = SimulationParameters.GetPeepTrainBoostValue().doubleHeartDrop;

                        float restaurantCoverageDoubleHeartDrop = 0f;
                        if (CardDatabase.LoveBirdShopDatabase != null && CardDatabase.LoveBirdShopDatabase.Count > 0)
                        {
                            restaurantCoverageDoubleHeartDrop = CoverageSystem.Instance().GetLoveBirdShopCount() * (CardDatabase.LoveBirdShopDatabase[0].GetDoubleHeartBonus() / 100f);
                        }

                        float totalDoubleHeartDrop = (rideDoubleHeartDrop + restaurantCoverageDoubleHeartDrop) * 100.0f;

                        if (heartDropRNG < totalDoubleHeartDrop)
                        {
                            isDoubleHeart = true;
                        }

                        int heartDropNum = (isDoubleHeart ? DoubleHeart : OneHeart);

                        // The currency is credited right away on the tap. The visual effects only
                        // appear when the text is dismissed.
                        Wallet.Instance.AddHeartCurrency(heartDropNum, true);

                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HeartCollect);

                        hasAppreciationHeart = true;
                    }
                }
            }

            // The double image is only ever shown together with the single one.
            appreciationHeartImg.gameObject.SetActive(hasAppreciationHeart);
            appreciationHeartDoubleImg.gameObject.SetActive(hasAppreciationHeart && isDoubleHeart);

            // The heart-collect sound already played, so the happy or unhappy peep sound is used
            // only when no heart dropped.
            if (!hasAppreciationHeart)
            {
                if (thoughtString.isPositive)
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HappyPeep);
                }
                else
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.UnhappyPeep);
                }
            }

            if (thoughtString.isPositive)
            {
                EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PopPositiveBubbles, 1);
            }
            else
            {
                EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PopNegativeBubbles, 1);
            }
        }

        // Sent on every icon tap, even when no message was found.
        EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepBubble, 1);
        EventSystem.Dispatch(ObjectiveEnum.Tap);
    }

    /// <summary>
    /// Deactivating first hides the bubble for the rest of this frame, since Destroy takes effect
    /// later. The cleanup itself happens in OnDestroy.
    /// </summary>
    public void OnTextTapped()
    {
        thoughtBubbleText.gameObject.SetActive(false);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Runs on CoroutineRunner rather than this component, so it must be stopped explicitly.
    /// StopTimer and OnDestroy do that.
    /// </summary>
    protected IEnumerator ThoughtBubbleOnUpdate()
    {
        if (bubbleTimeout == null)
            bubbleTimeout = new WaitForSeconds(PeepsThoughtsDisplayManager.Instance.Parameters.pbParameters.stayOnScreenTime);

        yield return bubbleTimeout;

        gameObject.SetActive(false);
        // Cleared before Destroy so that StopTimer, called from OnDestroy, does not try to stop
        // the coroutine that is currently finishing.
        thoughtBubbleTimer = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// Runs for every ending: timeout, tap, peep leaving, or replacement by another bubble.
    /// </summary>
    public void OnDestroy()
    {
        StopTimer();

        if (thinkingPeep != null)
        {
            thinkingPeep.IsThinking = false;
        }

        if (currentThoughtText == this)
        {
            ViewManager.Instance.RemoveView(ViewEnum.PeepView);

            // Skipped on shutdown so no effect objects are instantiated while the application is
            // quitting.
            if (!quitting && Application.isPlaying)
            {
                // Runs on the shared runner so the heart effects and their five-second cleanup
                // outlive this destroyed bubble.
                CoroutineRunner.RunCoroutine(OnTextDismissed(this));
            }

            currentThoughtText = null;
        }
    }

    private void OnApplicationQuit()
    {
        quitting = true;
    }

    /// <summary>
    /// Restarting stops any earlier timeout first, so a bubble configured twice has only one
    /// pending timeout.
    /// </summary>
    private void StartTimer()
    {
        // stop timer
        if (thoughtBubbleTimer != null)
            CoroutineRunner.StopCoroutine(thoughtBubbleTimer);

        // start timer 
        thoughtBubbleTimer = ThoughtBubbleOnUpdate();
        CoroutineRunner.RunCoroutine(thoughtBubbleTimer);
    }

    private void StopTimer()
    {
        if (thoughtBubbleTimer != null)
        {
            CoroutineRunner.StopCoroutine(thoughtBubbleTimer);
            thoughtBubbleTimer = null;
        }
    }

    /// <summary>
    /// Lets other code close the open text. The deferred destroy then runs OnDestroy, which handles
    /// the view and heart effects.
    /// </summary>
    public static void DismissThoughtBubbleText()
    {
        if (currentThoughtText != null)
        {
            Destroy(currentThoughtText.gameObject);
        }
    }

    /// <summary>
    /// Spawns and later removes the heart effects for a dismissed bubble. It does nothing if that
    /// bubble won no heart or the prefab fails to load.
    /// </summary>
    private IEnumerator OnTextDismissed(PeepThoughtBubbleComponent thoughtDismissed)
    {
        if (thoughtDismissed.hasAppreciationHeart)
        {
            var heartsVFX = Resources.Load<GameObject>(PEEP_MOOD_ICONS_RESOURCE_PATH + HEART_VFX_PREFAB_NAME);

            if (heartsVFX != null)
            {
                heartsVFX = Instantiate(heartsVFX);
                GameObject doubleHeartsVFX = null;

                if (thoughtDismissed.isDoubleHeart)
                {
                    // Clones the instance just created rather than the prefab. The two copies are
                    // then separated along x.
                    doubleHeartsVFX = Instantiate(heartsVFX);
                }

                // Unity's null check is also true for a destroyed peep, and train bubbles never
                // set thinkingPeep. In both cases the effects appear at the park entrance.
                if (thoughtDismissed.thinkingPeep != null && thoughtDismissed.thinkingPeep.transform != null)
                {
                    if (doubleHeartsVFX != null)
                    {
                        // For two hearts, the copies sit 2.5 units either side of the target on
                        // the x axis.
                        heartsVFX.transform.position = thoughtDismissed.thinkingPeep.transform.position - DoubleHeartOffset;
                        doubleHeartsVFX.transform.position = thoughtDismissed.thinkingPeep.transform.position + DoubleHeartOffset;
                    }
                    else
                    {
                        heartsVFX.transform.position = thoughtDismissed.thinkingPeep.transform.position;
                    }
                }
                else
                {
                    if (doubleHeartsVFX != null)
                    {
                        heartsVFX.transform.position = ParkManager.currentParkManager.GetWorld().EntranceBlock.GetEntrancePosition() - DoubleHeartOffset;
                        doubleHeartsVFX.transform.position = ParkManager.currentParkManager.GetWorld().EntranceBlock.GetEntrancePosition() + DoubleHeartOffset;
                    }
                    else
                    {
                        heartsVFX.transform.position = ParkManager.currentParkManager.GetWorld().EntranceBlock.GetEntrancePosition();
                    }
                }

                // A fixed five-second lifetime before both effect objects are destroyed.
                yield return new WaitForSeconds(5.0f);

                Destroy(heartsVFX);
                if (doubleHeartsVFX != null)
                {
                    Destroy(doubleHeartsVFX);
                }
            }
        }

        yield break;
    }
}
