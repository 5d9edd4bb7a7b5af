/*
 * Adds staff behaviour to the peep component. SetStaffProfile records the owning entity and staff
 * type and picks a fixed animation duration. SetupComponent builds a StaffActor from that type, so
 * SetStaffProfile has to run first or the actor receives None. Wave and Clean requests fire
 * Animator triggers, and a coroutine then waits the chosen duration before telling the actor's
 * controller and raising AnimationEnded. OnEnable restarts a wait that was still pending when the
 * object was deactivated.
 */
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.GeneratedEnums;
using System;
using System.Collections;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class StaffPeepComponent : PeepComponent
    {
        public enum StaffType
        {
            Entertainer,
            Janitor,
            None
        }

        private static readonly string WAVE_TRIGGER_KEY = "Wave";
        private static readonly string CLEAN_TRIGGER_KEY = "Clean";
        /// <summary>
        /// Waits are timed by these fixed seconds, not read from the Animator, so they must match
        /// the clip lengths.
        /// </summary>
        private const float DEFAULT_WAVE_ANIMATION_DURATION = 2.65f;
        private const float SHARK_WAVE_ANIMATION_DURATION = 5.84f;
        private const float CLEAN_ANIMATION_DURATION = 9.25f;

        private ParkEntity ownerEntity;

        public Animator animator;

        private float animationDuration;

        /// <summary>
        /// Pending Wave or Clean animation. Hide means nothing is pending, and it is set back to
        /// Hide only when a wait completes.
        /// </summary>
        private AnimateEventArgs.AnimType animType = AnimateEventArgs.AnimType.Hide;

        private StaffType staffType = StaffType.None;

        public StaffActor StaffActor { get { return this.actor as StaffActor; } }

        public override void SetupComponent()
        {
            // Reads staffType at this moment, so a later SetStaffProfile does not change the
            // actor's type.
            this.actor = new StaffActor(this.gameObject.transform.localPosition, ParkManager.currentPark.GetParkEntitiesMap(), this.gameObject.name, SimulationParameters.GetRandonVisualTimeInEntityInSeconds(), this.staffType);
            this.actor.SetupActor();
            this.actor.AddAnimationCallHandler(AnimateCallHandler);
            // Cached here; AnimateCallHandler fetches it again if it is still null.
            this.animator = this.gameObject.GetComponentInChildren<Animator>();

            base.SetupComponent();
        }

        public void SetStaffProfile(ParkEntity ownerEntity, StaffType staffType)
        {
            this.ownerEntity = ownerEntity;
            this.staffType = staffType;

            // For None, no case matches and animationDuration keeps its previous value, which
            // starts at 0.
            switch (staffType)
            {
                case StaffType.Entertainer:
                    // Only a Summer seasonal owner gets the longer wave.
                    if (ownerEntity.parkEntityData.seasonal != FilterEnum.None && ownerEntity.parkEntityData.seasonal == FilterEnum.Summer)
                    {
                        this.animationDuration = SHARK_WAVE_ANIMATION_DURATION;
                    }
                    else
                    {
                        this.animationDuration = DEFAULT_WAVE_ANIMATION_DURATION;
                    }
                    break;
                case StaffType.Janitor:
                    this.animationDuration = CLEAN_ANIMATION_DURATION;
                    break;
            }
        }

        /// <summary>
        /// Set the profile of the attendant
        /// </summary>
        private void Start()
        {
            // The as cast gives null unless SetupComponent already created a StaffActor.
            StaffActor staffActor = this.actor as StaffActor;

            staffActor.SetStaffProfile(this.ownerEntity);

            var entertainerData = this.GetComponent<EntertainerPeepData>();

            if (entertainerData != null)
            {
                // Uses the speed on an EntertainerPeepData component, otherwise a fixed 5, instead
                // of a random speed.
                this.speed = entertainerData.speed;
            }
            else
            {
                this.speed = 5f;
            }

            this.Initialize();
        }

        protected override void AnimateCallHandler(EventArgs args)
        {
            AnimateEventArgs animArgs = (AnimateEventArgs)args;
            if (animArgs == null)
            { return; }

            // The base handles renderers and walking first; this method adds only the Animator
            // triggers.
            base.AnimateCallHandler(args);

            if (this.animator == null)
            {
                this.animator = this.gameObject.GetComponentInChildren<Animator>();
            }

            switch (animArgs.type)
            {
                case AnimateEventArgs.AnimType.Wave:
                    this.animator.SetTrigger(WAVE_TRIGGER_KEY);
                    this.animType = AnimateEventArgs.AnimType.Wave;
                    // Each request starts its own coroutine.
                    StartCoroutine(this.WaitForAnimationToFinish());
                    break;
                case AnimateEventArgs.AnimType.Clean:
                    this.animator.SetTrigger(CLEAN_TRIGGER_KEY);
                    this.animType = AnimateEventArgs.AnimType.Clean;
                    StartCoroutine(this.WaitForAnimationToFinish());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Waits for animation to finish and call the end of animation
        /// </summary>
        private IEnumerator WaitForAnimationToFinish()
        {
            yield return new WaitForSeconds(this.animationDuration);

            // The controller is told before animType resets and the end event fires.
            this.actor.Controller.MecaninStaffAnimationCalled(this.animType);
            this.animType = AnimateEventArgs.AnimType.Hide;
            this.AnimationEnded();

            yield break;
        }

        /// <summary>
        /// When the component is enabled, made the call to the pending animation again
        /// </summary>
        private void OnEnable()
        {
            // Unity stops coroutines when the GameObject is deactivated, so a pending animation is
            // triggered and waited for again. animType starts as Hide, so the first enable
            // triggers nothing.
            switch (this.animType)
            {
                case AnimateEventArgs.AnimType.Clean:
                    this.animator.SetTrigger(CLEAN_TRIGGER_KEY);
                    StartCoroutine(this.WaitForAnimationToFinish());
                    break;
                case AnimateEventArgs.AnimType.Wave:
                    this.animator.SetTrigger(WAVE_TRIGGER_KEY);
                    StartCoroutine(this.WaitForAnimationToFinish());
                    break;
                default:
                    break;
            }
        }
    }
}
