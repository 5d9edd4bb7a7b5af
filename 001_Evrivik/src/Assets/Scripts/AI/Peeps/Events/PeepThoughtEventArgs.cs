/*
 * Event payload for a thought a peep expresses, pairing a thought kind with the park entity it
 * concerns. NodeUseRide builds one when a peep is turned away from its destination, fills in the
 * destination as the entity thought about, and hands it to the actor's ExpressIdea.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AI.Peeps.Events
{
    public class PeepThoughtEventArgs : EventArgs
    {
        public enum ThoughtType
        {
            DecidedToLeavePark,
            DecidedToLeaveParkLowFun,
            DecidedToLeaveParkLowHygiene,
            DecidedToLeaveParkLowFood,
            DecidedToLeaveParkEuphoric,
            DecidedToLeaveParkVeryHappy,
            DecidedToLeaveParkSlightlyHappy,
            DecidedToLeaveParkNeutral,
            ReachedCriticalConditionFun,
            ReachedCriticalConditionHygiene,
            ReachedCriticalConditionFood,
            ReachedMidLife,
            ReachedEuphoric,
            ReachedVeryHappy,
            ReachedSlightlyHappy,
            ReachedNeutral,
            CannotRideFullRide,
            CannotRideNotConnected,
            CannotRideBroken,
            CannotRideTooExpensive,
            FoundGoodDeal,
            DecorationFeedback,
            FavoriteRideFeedback,
            FavoriteFoodFeedback,
            ParkEntranceVeryCheap,
            ParkEntranceVeryExpensive,
            InfoBoothCoverageLow,
            InfoBoothCoverageHigh,
            MechanicBoothCoverageLow,
            MechanicBoothCoverageHigh,
            JanitorCoverageLow,
            JanitorCoverageHigh,
            JanitorDirtyTrigger,
            EntertainerCoverageLow,
            EntertainerCoverageHigh,
            EntertainerFeedback,
            NotEnoughResto,
            NotEnoughRide,
            NotEnoughToilet,
            BadFoodQuality,
            BadRideQuality,
            NotEnoughFastFood,
            NotEnoughSweets,
            NotEnoughHealthy,
            NotEnoughItalian,
            NotEnoughAsian,
            NotEnoughMexican,
            ExitTrainStation,
            /// <summary>
            /// Acts as the "no thought" sentinel: NodeUseRide starts from None and raises an event
            /// only if a refusal branch replaced it, so a closed ride produces no thought.
            /// </summary>
            None
        }

        public PeepThoughtEventArgs()
            : base()
        {
        }

        public ThoughtType type { get; set; }
        /// <summary>
        /// Entity the thought refers to; NodeUseRide sets this to the peep's current destination
        /// entity.
        /// </summary>
        public ParkEntity parkEntityThoughtAbout { get; set; }
    }
}
