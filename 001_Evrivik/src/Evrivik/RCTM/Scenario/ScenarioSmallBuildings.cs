/*
 * Defines a 32 by 32 tile scenario whose goals count ride decorations and guest satisfaction.
 * UpdateGoalCriteriaStatus looks at each criterion of a goal, runs the base-class check whose hash
 * matches and, if isPreviousCompleted is true and no recognised check failed, marks the goal
 * Completed and calls SaveGoalData.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioSmallBuildings : Scenario
    {
        /// <summary>
        /// Built once from the scenario constants and compared with criteriaHash on each update.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_SATISFACTION = ScenarioConstants.GOAL_CRITERIA_SATISFACTION.GetHashCode();
        private static int GOAL_CRITERIA_HASH_RIDE_DECORATION = ScenarioConstants.GOAL_CRITERIA_RIDE_DECORATION.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioSmallBuildings(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // A false isPreviousCompleted blocks completion while still letting the checks run.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                // The ride-decoration hash is tested first; order only matters if both hashes were
                // equal.
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_RIDE_DECORATION)
                {
                    if (!CheckRideDecorationCountCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_SATISFACTION)
                {
                    if (!CheckPeepSatisfactionCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
            }

            // A goal with no criteria completes as soon as isPreviousCompleted is true.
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
