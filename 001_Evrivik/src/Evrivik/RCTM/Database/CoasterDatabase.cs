/*
 * Static cache of coaster tuning loaded from game data tables: limitation records keyed by coaster
 * type, the list of EIN value records and one speed faking record. InitializeDatabase must run
 * before the properties are read, because they return null until then; calling it again rebuilds
 * all three from the tables.
 */
using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Database
{
    public class CoasterDatabase
    {
        private static Dictionary<CoasterTypeEnum, CoasterLimitationData> coasterLimitationsDatabase;
        private static List<CoasterSimulationEINValuesData> coasterEINValues;
        private static SpeedFakingData speedFakingData;

        #region Properties
		
        public static Dictionary<CoasterTypeEnum, CoasterLimitationData> CoasterLimitationsDatabase
        {
            get {return coasterLimitationsDatabase; }
        }
        public static List<CoasterSimulationEINValuesData> CoasterEINValues
        {
            get { return coasterEINValues; }
        }
        public static SpeedFakingData SpeedFakingData
        {
            get { return speedFakingData; }
        }
        #endregion
        
        public static void InitializeDatabase()
        {
            InitCoasterLimitationsDatabase();
            InitCoasterEINValuesDatabase();
            InitCoasterSpeedFakingDatabase();
        }

        private static void InitCoasterLimitationsDatabase()
        {
            // A new dictionary on each call, so re-initializing drops entries that are missing
            // from the reloaded table.
            coasterLimitationsDatabase = new Dictionary<CoasterTypeEnum, CoasterLimitationData>();

            var database = GameDataManager.GetListFromDatabase<CoasterLimitationData>("CoasterLimitation", true, GameStatus.MainPark);
            for (int i = 0, lim = database.Count; i < lim; i++)
            {
                // Indexer assignment rather than Add, so a duplicate coasterType keeps the last
                // record instead of throwing.
                coasterLimitationsDatabase[database[i].coasterType] = database[i];
            }
        }
        private static void InitCoasterEINValuesDatabase()
        {
            coasterEINValues = GameDataManager.GetListFromDatabase<CoasterSimulationEINValuesData>("SimulationEINValues", true, GameStatus.MainPark);
        }
        private static void InitCoasterSpeedFakingDatabase()
        {
            // Reads a single SpeedFaking record rather than a list.
            speedFakingData = GameDataManager.GetInstanceFromDatabase<SpeedFakingData>("SpeedFaking", GameStatus.MainPark);
        }
    }
}
