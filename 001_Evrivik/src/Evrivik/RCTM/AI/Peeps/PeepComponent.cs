/*
 * Drives one park visitor's GameObject from an Actor that the subclass creates. The Actor is
 * ticked and the path is followed each FixedUpdate. Animate requests come back through
 * AnimateCallHandler, which shows or hides the child renderers, writes shader movement values and
 * starts or stops path walking. When a walk or animation finishes, AnimationEnded raises
 * animationEndedEvent, which SetupComponent wires to the actor's handler. A subclass must assign
 * actor before SetupComponent and Start run, because both use it straight away.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.GameState;
using static ParkManager;

namespace Evrivik.RCTM.AI.Peeps
{
    public class PeepComponent : MonoBehaviour, IEventObserver
    {
        /// <summary>
        /// Shader property names; Start turns them into integer IDs once so the per-renderer writes
        /// avoid string lookups.
        /// </summary>
        protected static readonly string MOVEMENT_AMOUNT_PROPERTY_KEY = "_MovementAmount";
        protected static readonly string SPEED_PROPERTY_KEY = "_Speed";
        /// <summary>
        /// While walking, shaders get MovementAmount and speed + SpeedOffset; for example, speed 7
        /// sends 9. Start draws speed from the MinSpeed..MaxSpeed range.
        /// </summary>
        private const float MovementAmount = 0.5f;
        private const float SpeedOffset = 2f;
        private const float MinSpeed = 5f;
        private const float MaxSpeed = 10f;

        /// <summary>
        /// Raised by AnimationEnded with the final local position. It is subscribed in
        /// SetupComponent and unsubscribed in OnDestroy.
        /// </summary>
        protected event AnimationEnded animationEndedEvent;

        /// <summary>
        /// The first Show after Initialize only sets this flag and leaves the renderers hidden from
        /// the initial Hide; only later Shows enable them.
        /// </summary>
        private bool alreadyInPark = false;

        private int MovementAmountID;
        private int SpeedPropertyID;
        private Renderer[] childRenderers;

        protected Actor actor;

        protected float speed = 7f;
        private MaterialPropertyBlock mpb;

        /// <summary>
        /// Walking state: pathToFollow[targetIndex] is currentWaypoint, and FollowPath advances it
        /// only while isWalking is true.
        /// </summary>
        private Vector3[] pathToFollow;
        private int targetIndex;
        private Vector3 currentWaypoint;
        private bool isWalking = false;

        public virtual void SetProfile()
        {
            
        }

        public virtual void SetupComponent()
        {
            // Throws if actor has not been assigned yet, so a subclass override sets actor before
            // calling this.
            this.animationEndedEvent += this.actor.AnimationEventHandler;
        }

        public void Start()
        {
            this.mpb = new MaterialPropertyBlock();
            // Replaces the field default of 7 with a random speed.
            this.speed = RandomNumberGenerator.Instance.Range(MinSpeed, MaxSpeed);
            this.MovementAmountID = Shader.PropertyToID(MOVEMENT_AMOUNT_PROPERTY_KEY);
            this.SpeedPropertyID = Shader.PropertyToID(SPEED_PROPERTY_KEY);
            this.Initialize();
        }

        protected void Initialize()
        {
            // Passing true also collects renderers on inactive children, so show and hide reach
            // all of them.
            this.childRenderers = this.gameObject.GetComponentsInChildren<Renderer>(true);

            this.actor.Initialize();

            this.alreadyInPark = false;

            // Every peep starts hidden; a later Show request makes it visible.
            var animArgs = new AnimateEventArgs();
            animArgs.type = AnimateEventArgs.AnimType.Hide;

            this.actor.Animate(animArgs);

            // Shader.maximumLOD belongs to the shader and not the material, so this affects every
            // material using the first renderer's shader. At least one child Renderer is needed.
            this.childRenderers[0].sharedMaterial.shader.maximumLOD = 400;

            // Unregistered in OnDestroy; HandleEvent receives these events.
            EventSystem.Register(this, typeof(GameStateEvent));
        }

        public void RandomizeLifeParameters()
        {
            this.actor.RandomizeLifeParameters();
        }

        public void FixedUpdate()
        {
            // Simulation runs before movement, so a walk the actor starts this tick also moves
            // this tick.
            this.actor.FixedUpdate();
            this.FollowPath();

            if (this.actor.Finalized)
            {
                //PeepSpawn is referencing this gameobject, workaround is call despawn by hand on the PeepSpawn before destroyng
                ParkManager.currentPark.PeepSpawner.Despawn(this);

                Destroy(this.gameObject);
            }
        }

        public void OnDestroy()
        {
            EventSystem.Unregister(this, typeof(GameStateEvent));
            this.actor.RemoveAnimationCallHandler(AnimateCallHandler);
            this.animationEndedEvent -= this.actor.AnimationEventHandler;
            this.actor.Dispose();
        }

        public float GetPeepSatisfaction()
        {
            return this.actor.GetSatisfaction();
        }

        public Actor.PeepSatisfactionState GetStatisfactionState()
        {
            return this.actor.GetStatisfactionState();
        }

        protected virtual void AnimateCallHandler(EventArgs args)
        {
            // Only a null argument returns early.
            AnimateEventArgs animArgs = (AnimateEventArgs)args;
            if (animArgs == null) { return; }

            switch (animArgs.type)
            {
                case AnimateEventArgs.AnimType.Walk:
                    for (int i = 0, length = this.childRenderers.Length; i < length; ++i)
                    {
                        this.childRenderers[i].enabled = true;
                        if (this.mpb != null)
                        {
                            this.mpb.SetFloat(this.MovementAmountID, MovementAmount);
                            this.mpb.SetFloat(this.SpeedPropertyID, (this.speed + SpeedOffset));
                            this.childRenderers[i].SetPropertyBlock(this.mpb);
                        }
                    }

                    // A zero or negative duration ends the walk at once, although the renderers
                    // were still given the moving shader values above.
                    if (animArgs.duration <= 0f)
                    {
                        this.AnimationEnded();
                        this.isWalking = false;
                    }
                    else
                    {
                        this.pathToFollow = animArgs.path;
                        this.targetIndex = 0;
                        // The path needs at least one point, or this index throws.
                        this.currentWaypoint = this.pathToFollow[0];
                        this.isWalking = true;
                    }

                    break;

                case AnimateEventArgs.AnimType.Show:
                    // Show stops any walk in progress and sets the shader movement values to zero.
                    this.isWalking = false;
                    if (this.alreadyInPark)
                    {
                        for (int i = 0, length = this.childRenderers.Length; i < length; ++i)
                        {
                            this.childRenderers[i].enabled = true;
                            if (this.mpb != null)
                            {
                                this.mpb.SetFloat(this.MovementAmountID, 0f);
                                this.mpb.SetFloat(this.SpeedPropertyID, 0f);
                                this.childRenderers[i].SetPropertyBlock(this.mpb);
                            }
                        }
                    }
                    else
                    {
                        this.alreadyInPark = true;
                    }

                    break;

                case AnimateEventArgs.AnimType.Hide:
                    // Hide stops walking, disables every renderer and zeroes the shader values.
                    this.isWalking = false;
                    for (int i = 0, length = this.childRenderers.Length; i < length; ++i)
                    {
                        this.childRenderers[i].enabled = false;
                        if (this.mpb != null)
                        {
                            this.mpb.SetFloat(this.MovementAmountID, 0f);
                            this.mpb.SetFloat(this.SpeedPropertyID, 0f);
                            this.childRenderers[i].SetPropertyBlock(this.mpb);
                        }
                    }

                    break;
            }
        }

        public void FollowPath()
        {
            if (!this.isWalking)
            {
                return;
            }

            // Vector3 == is approximate in Unity, and MoveTowards lands exactly on the target once
            // it is within one step, so reaching a waypoint is detected.
            if (this.gameObject.transform.position == this.currentWaypoint)
            {
                targetIndex++;
                // Past the last waypoint, the walk ends and listeners are told the final position.
                if (targetIndex >= this.pathToFollow.Length)
                {
                    this.AnimationEnded();
                    this.isWalking = false;
                    return;
                }
                else
                {
                    this.currentWaypoint = this.pathToFollow[this.targetIndex];
                }
            }
            // In FixedUpdate, Time.deltaTime is the fixed step. For example, speed 7 with a 0.02 s
            // step moves 0.14 units per tick.
            float step = this.speed * Time.deltaTime;

            var oldPosition = this.transform.position;
            this.transform.localPosition = Vector3.MoveTowards(this.gameObject.transform.position, this.currentWaypoint, step);
            
            // The facing follows the actual displacement this tick and turns toward it by at most
            // step radians.
            Vector3 forwardDirection = this.transform.position - oldPosition;
            Vector3 newDir = Vector3.RotateTowards(this.transform.forward, forwardDirection, step, 0.0f);
            this.transform.localRotation = Quaternion.LookRotation(newDir);
        }

        protected void AnimationEnded()
        {
            AnimationEndedEventArgs eventArgs = new AnimationEndedEventArgs();
            eventArgs.finalPosition = this.gameObject.transform.localPosition;

            if (this.animationEndedEvent != null)
            {
                this.animationEndedEvent(eventArgs);
            }
        }

        public bool IsUsingRide()
        {
            return this.actor.UsingRide;
        }

        public void ExpressIdea(PeepThoughtEventArgs peepThought)
        {
            this.actor.ExpressIdea(peepThought);
        }

        public void HandleEvent(IComparable gameEvent, object data)
        {
            // Leaving the park destroys the object without calling Despawn, unlike Destroy().
            if (gameEvent is GameStateEvent && (GameStateEvent)gameEvent == GameStateEvent.ParkExited)
            {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Despawns from the park's spawner before destroying, so the spawner no longer holds this
        /// component.
        /// </summary>
        public void Destroy()
        {
			currentPark.PeepSpawner.Despawn(this);
            Destroy(this.gameObject);
        }
    }
}
