using System;
using UnityEngine;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// The scenario VIP reward bonus data
    /// </summary>
    [Serializable]
    public class ScenarioVIPRewardBonusData
    {
        /// <summary>
        /// The reward type
        /// </summary>
        public Evrivik.RCTM.GeneratedEnums.RewardTypeEnum type;

        /// <summary>
        /// The reward bonus
        /// </summary>
        public float bonus;
    }
}
