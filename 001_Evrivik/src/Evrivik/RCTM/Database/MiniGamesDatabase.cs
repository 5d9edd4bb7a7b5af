/*
 * Holds the mini game configuration loaded from the main-park data tables: shared cost data,
 * level-banded reward rows, and per-game settings for Whack-A-Mole, Hammer, WaterGun, Arcade and
 * FortuneTeller. InitializeDatabase fills every static field in one pass and must run before any
 * getter, because the list and dictionary getters index without null checks. At load time the
 * reward rows are regrouped by minLevel into a dictionary, and GetMiniGameRewardsData picks one
 * group using the current player level from Account. The score lookups use their bracket argument
 * as a list position.
 */
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// To control the mini games database
    /// </summary>
    public class MiniGamesDatabase
    {
        #region Mini Game
        /// <summary>
        /// The mini game cost data
        /// </summary>
        private static MiniGameCostData miniGameCostData;

        /// <summary>
        /// The list of mini game rewards data grouped by the level
        /// </summary>
        private static Dictionary<int, List<MiniGameRewardsData>> miniGameRewardDict;
        #endregion

        #region Whack-A-Mole
        /// <summary>
        /// The Whack-A-Mole game play data
        /// </summary>
        private static WhackAMoleGameplayData whackAMoleGameplayData;

        /// <summary>
        /// The list of Whack-A-Mole score data
        /// </summary>
        private static List<WhackAMoleScoreData> whackAMoleScoreData;
        #endregion

        #region Arcade
        /// <summary>
        /// The Arcade Gameplay data
        /// </summary>
        private static ArcadeGameplayData arcadeGameplayData;

        /// <summary>
        /// The list of Arcade score data
        /// </summary>
        private static List<ArcadeScoreData> arcadeScoreData;

        /// <summary>
        /// The Arcade AI data
        /// </summary>
        private static ArcadeAIData arcadeAIData;
        #endregion

        #region Hammer Power
        /// <summary>
        /// The Hammer game play data
        /// </summary>
        private static HammerGameplayData hammerGameplayData;
        #endregion

        #region WaterGun
        /// <summary>
        /// The WaterGun game play data
        /// </summary>
        private static WaterGunGameplayData waterGunGameplayData;
        #endregion

        #region FortuneTeller
        /// <summary>
        /// The FortuneTeller game play data
        /// </summary>
        private static FortuneTellerGameplayData fortuneTellerGameplayData;

        /// <summary>
        /// The list of FortuneTeller ArtPool data
        /// </summary>
        private static List<FortuneTellerArtPoolData> fortuneTellerArtPoolData;
        #endregion

        /// <summary>
        /// Initialize the database
        /// </summary>
        public static void InitializeDatabase()
        {
            #region Mini Game
            miniGameCostData = GameDataManager.GetInstanceFromDatabase<MiniGameCostData>("MiniGameCost", GameStatus.MainPark);
            // The reward rows are not kept as a flat list. CreateMiniGameRewardData rebuilds
            // miniGameRewardDict from them.
            CreateMiniGameRewardData(GameDataManager.GetListFromDatabase<MiniGameRewardsData>("MiniGameRewards", true, GameStatus.MainPark));
            #endregion Mini Game

            #region Whack-A-Mole
            whackAMoleGameplayData = GameDataManager.GetInstanceFromDatabase<WhackAMoleGameplayData>("Whack-A-Mole_Gameplay", GameStatus.MainPark);
            whackAMoleScoreData = GameDataManager.GetListFromDatabase<WhackAMoleScoreData>("Whack-A-Mole_Score", true, GameStatus.MainPark);
            #endregion

            #region Hammer Power
            hammerGameplayData = GameDataManager.GetInstanceFromDatabase<HammerGameplayData>("Hammer_Gameplay", GameStatus.MainPark);
            #endregion

            #region WaterGun
            waterGunGameplayData = GameDataManager.GetInstanceFromDatabase<WaterGunGameplayData>("WaterGun_Gameplay", GameStatus.MainPark);
            #endregion

            #region Arcade
            arcadeGameplayData = GameDataManager.GetInstanceFromDatabase<ArcadeGameplayData>("Arcade_Gameplay", GameStatus.MainPark);
            arcadeScoreData = GameDataManager.GetListFromDatabase<ArcadeScoreData>("Arcade_Score", true, GameStatus.MainPark);
            arcadeAIData = GameDataManager.GetInstanceFromDatabase<ArcadeAIData>("Arcade_AI", GameStatus.MainPark);
            #endregion

            #region FortuneTeller
            fortuneTellerGameplayData = GameDataManager.GetInstanceFromDatabase<FortuneTellerGameplayData>("FortuneTeller_Gameplay", GameStatus.MainPark);
            fortuneTellerArtPoolData = GameDataManager.GetListFromDatabase<FortuneTellerArtPoolData>("FortuneTeller_ArtPool", true, GameStatus.MainPark);
            #endregion
        }

        #region Mini Game
        /// <summary>
        /// Create mini game reward data
        /// </summary>
        /// <param name="miniGameRewardsData">The list of all mini game rewards</param>
        private static void CreateMiniGameRewardData(List<MiniGameRewardsData> miniGameRewardsData)
        {
            // A fresh dictionary is made on each call, so re-initializing drops the groups from
            // earlier loads instead of appending duplicate rows to them.
            miniGameRewardDict = new Dictionary<int, List<MiniGameRewardsData>>();

            MiniGameRewardsData tempReward;
            for (int i = 0; i < miniGameRewardsData.Count; i++)
            {
                tempReward = miniGameRewardsData[i];
                // Rows that share a minLevel land in the same list in table order. A key is added
                // the first time its level appears, so the keys are inserted in the order each
                // level first shows up in the table.
                if (!miniGameRewardDict.ContainsKey(tempReward.minLevel))
                {
                    miniGameRewardDict.Add(tempReward.minLevel, new List<MiniGameRewardsData>());
                }
                miniGameRewardDict[tempReward.minLevel].Add(tempReward);
            }
        }

        public static MiniGameCostData GetMiniGameCostData
        {
            get
            {
                return miniGameCostData;
            }
        }

        /// <summary>
        /// Picks the reward group for the highest minLevel that is not above the player's level.
        /// The loop stops at the first key greater than the level, so it depends on the keys being
        /// enumerated in ascending order, which holds when the table rows are sorted by minLevel.
        /// Example: with keys 1, 5 and 10 and a player level of 7, target becomes 1, then 5, and
        /// then 10 &gt; 7 breaks the loop, so the level 5 group is returned.
        /// </summary>
        public static List<MiniGameRewardsData> GetMiniGameRewardsData()
        {
            int playerLv = Account.Instance.PlayerLevel;
            // target starts at 0, so a player below every key asks for the group keyed 0. That
            // case needs a row with minLevel 0, otherwise the dictionary indexer throws
            // KeyNotFoundException.
            int target = 0;
            foreach(int tempLv in miniGameRewardDict.Keys)
            {
                if (playerLv < tempLv)
                {
                    break;
                }
                
                target = tempLv;
            }
            return miniGameRewardDict[target];
        }
        #endregion

        #region Whack-A-Mole
        public static WhackAMoleGameplayData GetWhackAMoleGameplayData
        {
            get
            {
                return whackAMoleGameplayData;
            }
        }

        /// <summary>
        /// bracket is a zero-based position in the loaded list, not a match on the rows' bracket
        /// field. An out-of-range value throws ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        public static WhackAMoleScoreData GetWhackAMoleScoreData(int bracket)
        {
            return whackAMoleScoreData[bracket];
        }
        #endregion

        #region Hammer Power
        public static HammerGameplayData GetHammerGameplayData
        {
            get
            {
                return hammerGameplayData;
            }
        }
        #endregion

        #region WaterGun
        public static WaterGunGameplayData GetWaterGunGameplayData
        {
            get
            {
                return waterGunGameplayData;
            }
        }
        #endregion

        #region Arcade
        public static ArcadeGameplayData GetArcadeGameplayData
        {
            get
            {
                return arcadeGameplayData;
            }
        }

        /// <summary>
        /// Uses the same positional lookup as Whack-A-Mole: bracket indexes arcadeScoreData
        /// directly, whatever the rows' bracket values are.
        /// </summary>
        public static ArcadeScoreData GetArcadeScoreData(int bracket)
        {
            return arcadeScoreData[bracket];
        }

        public static ArcadeAIData GetArcadeAIData
        {
            get
            {
                return arcadeAIData;
            }
        }
        #endregion

        #region FortuneTeller
        public static FortuneTellerGameplayData GetFortuneTellerGameplayData
        {
            get
            {
                return fortuneTellerGameplayData;
            }
        }

        /// <summary>
        /// Returns only the artPool string of the row at that position. Valid indexes run from 0 to
        /// GetFortuneTellerArtPoolCount() - 1.
        /// </summary>
        public static string GetFortuneTellerArtPoolData(int index)
        {
            return fortuneTellerArtPoolData[index].artPool;
        }

        /// <summary>
        /// Gives the bound for GetFortuneTellerArtPoolData. For example, a count of 4 allows
        /// indexes 0 to 3.
        /// </summary>
        public static int GetFortuneTellerArtPoolCount()
        {
            return fortuneTellerArtPoolData.Count;
        }
        #endregion
    }
}
