using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using System.Collections.Generic;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// To control the rewards database
    /// </summary>
    public class RewardDatabase
    {
        /// <summary>
        /// To hold the rewards
        /// </summary>
        public static List<RewardData> rewards;

        /// <summary>
        /// The VIP rewards bonus data
        /// </summary>
        public static List<ScenarioVIPRewardBonusData> vipRewardsBonus;

        /// <summary>
        /// Initialize the rewards from the database
        /// </summary>
        public static void InitRewards()
        {
            // Both lists are replaced wholesale on each call, so readers holding the old lists
            // keep the old data.
            rewards = GameDataManager.GetListFromDatabase<RewardData>("ScenarioRewardTable", true, GameStatus.MainPark);
            vipRewardsBonus = GameDataManager.GetListFromDatabase<ScenarioVIPRewardBonusData>("ScenarioVIPRewardBonus", true, GameStatus.MainPark);
        }

        /// <summary>
        /// Returns the data of the specific id number in the list
        /// </summary>
        /// <param name="id">The ID of the reward</param>
        /// <returns>Data of the reward</returns>
        public static RewardData GetRewardDataByID(string id)
        {
            if (rewards == null)
            {
                return null;
            }

            for (int i = 0, c = rewards.Count; i < c; ++i)
            {
                // IDs are compared as ordinal strings, so the match is case-sensitive; the first
                // row with the ID wins, and null means not found.
                if (rewards[i].rewardID == id)
                {
                    return rewards[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Get the VIP reward bonus
        /// </summary>
        /// <param name="type">The reward type</param>
        /// <returns>The bonus of the specific reward</returns>
        public static float GetVIPRewardBonus(RewardTypeEnum type)
        {
            if (vipRewardsBonus == null)
            {
                // 1.0 is the neutral multiplier, so a missing table or a type with no row leaves
                // the reward unchanged.
                return 1.0f;
            }

            for (int i = 0, c = vipRewardsBonus.Count; i < c; ++i)
            {
                if (vipRewardsBonus[i].type == type)
                {
                    return vipRewardsBonus[i].bonus;
                }
            }

            return 1.0f;
        }
    }
}
