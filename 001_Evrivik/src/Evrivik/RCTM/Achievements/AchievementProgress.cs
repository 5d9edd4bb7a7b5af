using System;
using Evrivik.RCTM.Achievements;

namespace Evrivik.RCTM.Achievements
{
    /// <summary>
    /// This is used to keep track of a player's progress
    /// on a certain Achievement.
    /// </summary>
    public class AchievementProgress
    {
        /// <summary>
        /// A new progress record starts in progress, incomplete, at zero and with no start time.
        /// </summary>
        public AchievementProgress(string id)
        {
            AchievementId = id;
            IsComplete = false;
            Value = 0;
            State = AchievementState.InProgress;
            StartTime = null;
        }

        public string AchievementId { get; private set; }
        /// <summary>
        /// Unsigned, so progress can never go below zero.
        /// </summary>
        public ulong Value { get; set; }
        public bool IsComplete { get; set; }
        public AchievementState State { get; set; }
        public DateTime? StartTime { get; set; }
    }
}
