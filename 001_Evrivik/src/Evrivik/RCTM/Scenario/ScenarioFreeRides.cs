/*
 * Defines a 32 by 32 tile scenario with the forceFreeRides flag set, whose goals count buildings
 * and gathered coins. The constructor also starts the coin tally at zero. UpdateGoalCriteriaStatus
 * runs the base-class check matching each criterion's hash and completes and saves the goal only
 * when isPreviousCompleted is true and no recognised check failed.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioFreeRides : Scenario
    {
        /// <summary>
        /// Hashed once at type load; criteria whose criteriaHash matches neither value are ignored
        /// by the loop below.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_BUILDINGS_COUNT = ScenarioConstants.GOAL_CRITERIA_BUILDINGS_COUNT.GetHashCode();
        private static int GOAL_CRITERIA_HASH_GATHER_COINS = ScenarioConstants.GOAL_CRITERIA_GATHER_COINS.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioFreeRides(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
            // Set here, after the base constructor has run, so these values override whatever the
            // base set.
            coinsGatheredAmount = 0;
            forceFreeRides = true;
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // When the previous goal is not complete the checks still run but this goal cannot be
            // marked Completed.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_BUILDINGS_COUNT)
                {
                    if (!CheckBuildingsCountCompleted(goalCriteria))
                        goalCompleted = false;
                    // Each continue ends the matching, so a criterion is checked once even if both
                    // hashes were equal.
                    continue;
                }
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_GATHER_COINS)
                {
                    if (!CheckGatherCoinsCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
            }

            if (goalCompleted)
            {
                scenarioGoal.goalStatus = ScenarioGoalStatus.Completed;
                SaveGoalData();
            }
        }

        public override int GetLevelWidth()
        {
            return SCENARIO_WIDTH_IN_TILES;
        }

        public override int GetLevelHeight()
        {
            return SCENARIO_HEIGHT_IN_TILES;
        }
    }
}
