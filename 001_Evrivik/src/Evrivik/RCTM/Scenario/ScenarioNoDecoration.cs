/*
 * Defines a 32 by 32 tile scenario whose goals count rides and guest satisfaction.
 * UpdateGoalCriteriaStatus matches each criterion's hash to one of the two base-class checks and,
 * when isPreviousCompleted is true and no recognised check failed, sets the goal Completed and
 * calls SaveGoalData. Criteria with other hashes do not affect the result.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioNoDecoration : Scenario
    {
        /// <summary>
        /// Computed a single time from the scenario constants; criteriaHash values are compared
        /// against these.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_RIDES_COUNT = ScenarioConstants.GOAL_CRITERIA_RIDES_COUNT.GetHashCode();
        private static int GOAL_CRITERIA_HASH_SATISFACTION = ScenarioConstants.GOAL_CRITERIA_SATISFACTION.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioNoDecoration(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // The previous goal's completion gates this one: a false flag can never turn true
            // inside the loop.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                // Only one branch runs per criterion, as continue skips the second comparison.
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_RIDES_COUNT)
                {
                    if (!CheckRidesCountCompleted(goalCriteria))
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

            // The goal status is only ever raised to Completed here, never set back.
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
