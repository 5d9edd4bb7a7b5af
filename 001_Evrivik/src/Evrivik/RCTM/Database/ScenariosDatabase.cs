using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GameSystem;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// To control the scenarios database
    /// </summary>
    public class ScenariosDatabase
    {
        public static List<ScenarioObjectiveLoc> scenarioObjectiveLoc;

        /// <summary>
        /// All the scenarios
        /// </summary>
        public static List<ScenarioData> scenarios = new List<ScenarioData>();

        /// <summary>
        /// Initialize the scenarios from the database
        /// </summary>
        public static void InitScenarios()
        {
            // Rows with isIn false are dropped, so the indexes used by GetScenarioDataByID count
            // only the kept rows, not table positions.
            List<ScenarioData> tempScenarios = GameDataManager.GetListFromDatabase<ScenarioData>("ScenarioTable", true, GameStatus.MainPark);
            scenarioObjectiveLoc = GameDataManager.GetListFromDatabase<ScenarioObjectiveLoc>("ScenarioObjectiveLoc", true, GameStatus.MainPark);
            // Clearing first keeps repeated calls from stacking copies of the same scenarios.
            scenarios.Clear();
            foreach (ScenarioData scenario in tempScenarios)
            {
                if (scenario.isIn)
                {
                    scenarios.Add(scenario);
                }
            }
        }

        /// <summary>
        /// Returns the data of the specific id number in the list
        /// </summary>
        /// <param name="idNumber">The ID number of the tile</param>
        /// <returns>The scenario data</returns>
        public static ScenarioData GetScenarioDataByID(int idNumber)
        {
            if (scenarios == null)
            {
                return null;
            }

            // The id is a position in the filtered list; ids at or past the end give null. A
            // negative id still throws.
            if (scenarios.Count > idNumber)
            {
                return scenarios[idNumber];
            }

            return null;
        }

        public static string GetScenarioGoalLoc(int goalCriteriaHash)
        {
            if (scenarioObjectiveLoc == null)
            {
                return null;
            }

            for (int i = 0, c = scenarioObjectiveLoc.Count; i < c; ++i)
            {
                // Compares string hashes, so the caller must hash the criteria text the same way;
                // the first match wins.
                if(scenarioObjectiveLoc[i].criteria.GetHashCode() == goalCriteriaHash)
                {
                    return scenarioObjectiveLoc[i].locId;
                }
            }

            return null;
        }
    }
}
