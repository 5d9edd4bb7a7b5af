/*
 * Defines a 32 by 32 tile scenario where entity prices cannot be changed, with goals on guest
 * count and decoration count. UpdateGoalCriteriaStatus runs the base-class check matching each
 * criterion's hash and marks and saves the goal as Completed when isPreviousCompleted is true and
 * no recognised check failed.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioNoPriceChange : Scenario
    {
        /// <summary>
        /// Static hashes of the two criteria constants, evaluated once when the type loads.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_PEEP_COUNT = ScenarioConstants.GOAL_CRITERIA_PEEP_COUNT.GetHashCode();
        private static int GOAL_CRITERIA_HASH_PROP_COUNT = ScenarioConstants.GOAL_CRITERIA_PROP_COUNT.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioNoPriceChange(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
            // Assigned after base(scenarioData) has run, so it overrides the base value for this
            // scenario.
            canChangeEntitiesPrice = false;
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // When the previous goal is incomplete the checks still refresh progress but the goal
            // stays open.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                // A criterion matching neither hash is silently skipped and leaves goalCompleted
                // unchanged.
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_PEEP_COUNT)
                {
                    if (!CheckPeepCountCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_PROP_COUNT)
                {
                    if (!CheckPropsCountCompleted(goalCriteria))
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
