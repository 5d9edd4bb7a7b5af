/*
 * Loads park-wide settings from the main-park tables into public static fields: the entity limit,
 * expansion areas, starting currencies, collector bubble delay and compound shapes.
 * InitParkDatabase merges five compound composition tables into one list and indexes it by the
 * hash of each identificationName, so GetCompoundCompositionData must be given that same hash. All
 * fields hold their default values until InitParkDatabase runs.
 */
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// To control the park database
    /// </summary>
    public class ParkDatabase
    {
        /// <summary>
        /// Public and writable by any caller. InitParkDatabase overwrites these, and they read 0
        /// before it runs.
        /// </summary>
        public static int maxNumberOfEntities;
        public static List<ParkExpansionData> parkExpansions;
        public static int startingSoftCurrency, startingHardCurrency, startingFameCurrency;
        public static float collectorBubbleDelay;

        public static List<CompoundCompositionData> compoundCompositionsList;
        /// <summary>
        /// Created once with the class and never cleared. A second InitParkDatabase call overwrites
        /// matching keys but keeps entries whose names are no longer in the tables.
        /// </summary>
        public static Dictionary<int, CompoundCompositionData> compoundCompositions = new Dictionary<int, CompoundCompositionData>();

        /// <summary>
        /// Initialize the park database
        /// </summary>
        public static void InitParkDatabase()
        {
            // Only scalar fields are kept from the single-row tables. The row objects themselves
            // are not stored.
            maxNumberOfEntities = GameDataManager.GetInstanceFromDatabase<ParkEntitiesLimitation>("ParkLimitation", GameStatus.MainPark).maxEntities;

            parkExpansions = GameDataManager.GetListFromDatabase<ParkExpansionData>("ParkExpansion", true, GameStatus.MainPark);
            ParkStartingResources parkStartingResources = GameDataManager.GetInstanceFromDatabase<ParkStartingResources>("GameStartResources", GameStatus.MainPark);
            startingSoftCurrency = parkStartingResources.softCurrency;
            startingHardCurrency = parkStartingResources.hardCurrency;
            startingFameCurrency = parkStartingResources.fameCurrency;

            collectorBubbleDelay = GameDataManager.GetInstanceFromDatabase<CollectorBubbleData>("CollectorBubble", GameStatus.MainPark).bubbleDelay;

            // The list returned for the first table becomes the combined list, and the other
            // tables are appended to it in order, so list order follows the table order.
            compoundCompositionsList = GameDataManager.GetListFromDatabase<CompoundCompositionData>("CompoundComposition3Lenght", true, GameStatus.MainPark);
            compoundCompositionsList.AddRange(GameDataManager.GetListFromDatabase<CompoundCompositionData>("CompoundComposition4Lenght", true, GameStatus.MainPark));
            compoundCompositionsList.AddRange(GameDataManager.GetListFromDatabase<CompoundCompositionData>("CompoundComposition5Lenght", true, GameStatus.MainPark));
            compoundCompositionsList.AddRange(GameDataManager.GetListFromDatabase<CompoundCompositionData>("CompoundComposition6Lenght", true, GameStatus.MainPark));
            compoundCompositionsList.AddRange(GameDataManager.GetListFromDatabase<CompoundCompositionData>("CompoundComposition7Lenght", true, GameStatus.MainPark));

            // The key is the string hash of the name. The indexer assignment replaces an existing
            // entry instead of throwing, so when two names share a hash, the one appended later
            // wins.
            int identificationName = -1;
            foreach(CompoundCompositionData ccData in compoundCompositionsList)
            {
                identificationName = ccData.identificationName.GetHashCode();
                compoundCompositions[identificationName] = ccData;
            }
        }

        /// <summary>
        /// Returns the data of the specific id number in the list
        /// </summary>
        /// <param name="idNumber">The ID number of the tile</param>
        /// <returns>Data of the expansion</returns>
        public static ParkExpansionData GetParkExpansionDataByID(int idNumber)
        {
            if (parkExpansions == null)
            {
                return null;
            }

            // Linear search where the first row with a matching parkExpansionID wins. It returns
            // null if no row matches or the list is not loaded.
            for (int i = 0, c = parkExpansions.Count; i < c; ++i)
            {
                if (parkExpansions[i].parkExpansionID == idNumber)
                {
                    return parkExpansions[i];
                }
            }

            return null;
        }

        public static CompoundCompositionData GetCompoundCompositionData(int hashCode)
        {
            if (compoundCompositions != null)
            {
                CompoundCompositionData ccData;
                // TryGetValue sets ccData to null when the hash is absent, so an unknown key
                // returns null rather than throwing.
                compoundCompositions.TryGetValue(hashCode, out ccData);
                return ccData;
            }

            return null;
        }
    }
}
