/*
 * Defines a 32 by 32 tile scenario whose goals are judged on revenue per hour and restaurant
 * satisfaction criteria. UpdateGoalCriteriaStatus sends each criterion to the matching base-class
 * check by hash, then marks the goal Completed and saves it when isPreviousCompleted is true and
 * no recognised check failed.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioFoodFair : Scenario
    {
        /// <summary>
        /// Computed once when the type loads and compared with each criterion's criteriaHash; a
        /// criterion with any other hash is skipped and cannot block completion.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_REVENUE_PER_HOUR = ScenarioConstants.GOAL_CRITERIA_REVENUE_PER_HOUR.GetHashCode();
        private static int GOAL_CRITERIA_HASH_RESTO_SATISFACTION = ScenarioConstants.GOAL_CRITERIA_RESTO_SATISFACTION.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioFoodFair(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // Seeding with isPreviousCompleted means a false flag keeps the goal open even though
            // every check below still runs.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_REVENUE_PER_HOUR)
                {
                    if (!CheckRevenuePerHourCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_RESTO_SATISFACTION)
                {
                    if (!CheckRestoSatisfactionCountCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
            }

            // An empty criteria list completes the goal on isPreviousCompleted alone.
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
