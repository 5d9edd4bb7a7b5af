/*
 * Defines achievement and filter records loaded from the game database, plus a static lookup layer
 * over them. InitializeAchievementDatabase must run first, since it fills the lists and
 * dictionaries that every other static method reads. The tier methods build on each other:
 * GetAchievementTierData finds sibling tier records by asset name, GetAchievementTierCard maps
 * them to unlock cards, GetLastOwnTier picks the highest owned card and IsLastTier compares that
 * card with a given achievement.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Cardulum;

namespace Evrivik.RCTM.Achievements {
    [Serializable]
    public class AchievementData {
        public bool isIn;
        public string assetName;
        public AchievementFilterEnum filter;
        public string titleLoc;
        public bool isTier;
        public int tierNumber;
        public string objectiveLoc;
        public int amount;
        public int value;
        public bool isPercentage;
        public AchievementGoalEnum achievementGoal;
        public int ticketReward;
        public int googlePlayReward;
        public int gameCenterReward;
        public bool visible;
        public bool repeatable;
        public string packID;
    }

    [Serializable]
    public class AchievementFilter {
        public AchievementFilterEnum filter;
        public bool isActive;
        public string displayName;
    }

    public class AchievementDatabase
    {
        /// <summary>
        /// Groups achievements by goal, keeping database order within each list.
        /// </summary>
        public static Dictionary<AchievementGoalEnum, List<AchievementData>> AchievementsDataByGoal;

        public static Dictionary<string, AchievementData> Achievements;

        public static List<AchievementData> AchievementsDatabase;

        public static Dictionary<AchievementFilterEnum, AchievementFilter> AchievementFilterDatabase;

        public static void InitializeAchievementDatabase()
        {
            AchievementsDatabase = GameDataManager.GetListFromDatabase<AchievementData>("Achievement", true, GameStatus.MainPark);
            Achievements = new Dictionary<string, AchievementData>();

            AchievementsDataByGoal = new Dictionary<AchievementGoalEnum, List<AchievementData>>();

            for (int i = 0, l = AchievementsDatabase.Count; i < l; i++)
            {
                var data = AchievementsDatabase[i];
                // The indexer overwrites, so when two records share an assetName the later one
                // wins here while both stay in the list.
                Achievements[data.assetName] = data;

                List<AchievementData> list;
                if (!AchievementsDataByGoal.TryGetValue(data.achievementGoal, out list))
                {
                    AchievementsDataByGoal.Add(data.achievementGoal, new List<AchievementData>() { data });
                }
                else
                {
                    list.Add(data);
                }

            }


            List<AchievementFilter> filterList = GameDataManager.GetListFromDatabase<AchievementFilter>("AchievementFilter", true, GameStatus.MainPark);
            AchievementFilterDatabase = new Dictionary<AchievementFilterEnum, AchievementFilter>();
            for (int i = 0, l = filterList.Count; i < l; i++)
            {
                var filter = filterList[i];
                // Add throws ArgumentException if two filter rows share the same filter value.
                AchievementFilterDatabase.Add(filter.filter, filter);
            }


        }

        public static AchievementData GetAchievementData(string assetName)
        {
            AchievementData data;

            // Throws if called before initialization or with a null assetName, because the
            // dictionary or the key would be null.
            if (Achievements.TryGetValue(assetName, out data))
                return data;

            return null;
        }

        public static List<AchievementData> GetAchievementTierData(string assetName)
        {
            List<AchievementData> result = new List<AchievementData>();

            if (assetName != null && assetName != string.Empty)
            {
                AchievementData data = GetAchievementData(assetName);
                if(data != null && data.isTier && assetName.Length > 1)
                {
                    // Drops the last character as the tier digit and probes suffixes 1 to 3; for
                    // example "Coaster2" looks up "Coaster1", "Coaster2" and "Coaster3", skipping
                    // names that have no record.
                    string tierless = assetName.Substring(0, assetName.Length - 1);
                    for (int i = 0; i < 3; i++)
                    {
                        AchievementData tierData = GetAchievementData(tierless + (i + 1));
                        if(tierData != null)
                        {
                            result.Add(tierData);
                        }
                    }
                }
            }

            return result;
        }


        public static List<BaseCardData> GetAchievementTierCard(string assetName)
        {
            List<BaseCardData> result = new List<BaseCardData>();

            List<AchievementData> dataList = GetAchievementTierData(assetName);

            for (int i = 0, l = dataList.Count; i < l; i++)
            {
                AchievementData data = dataList[i];

                // Tiers without an unlock card are skipped, so the result can be shorter than the
                // tier list.
                BaseCardData card = CardInventory.Instance.GetCardOfAchievementUnlock(data.assetName);

                if (card != null)
                {
                    result.Add(card);
                }
            }

            return result;
        }

        public static BaseCardData GetLastOwnTier (string assetName)
        {
            BaseCardData result = null;

            List<BaseCardData> tiers = GetAchievementTierCard(assetName);

            for (int i = 0, l = tiers.Count; i < l; i++)
            {
                BaseCardData card = tiers[i];

                // Keeps overwriting, so the owned card with the highest tier position wins; null
                // is returned when none is owned.
                if (card.IsCardOwned())
                {
                    result = card;

                }
            }

            return result;
        }

        public static bool IsLastTier(string assetName)
        {
            BaseCardData lastOwmTier = GetLastOwnTier(assetName);

            if (lastOwmTier != null)
            {
                // True only when the highest owned tier card is unlocked by this very achievement.
                return lastOwmTier.achievementUnlock == assetName;
            }

            else
            {
                AchievementData data = GetAchievementData(assetName);

                // With nothing owned, only tier 1 counts as the last tier reached; non-tier or
                // unknown names return true.
                if (data != null && data.isTier)
                {
                    return data.tierNumber == 1;
                }

                return true;
            }

        }

    }

}
