/*
 * Defines a 32 by 32 tile scenario whose goals require food satisfaction to stay below a level and
 * a guest count. For each criterion of a goal, UpdateGoalCriteriaStatus picks the base-class check
 * by hash. If every recognised check passes and isPreviousCompleted is true, the goal becomes
 * Completed and SaveGoalData is called.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioFunOverFood : Scenario
    {
        /// <summary>
        /// Static hashes, built once, that identify which criteria this scenario knows how to
        /// check.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_FOOD_BELOW = ScenarioConstants.GOAL_CRITERIA_FOOD_BELOW.GetHashCode();
        private static int GOAL_CRITERIA_HASH_PEEP_COUNT = ScenarioConstants.GOAL_CRITERIA_PEEP_COUNT.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioFunOverFood(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // A false isPreviousCompleted keeps the result false whatever the checks return.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                // The first matching branch wins and continue skips the rest; an unmatched
                // criterion changes nothing.
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_FOOD_BELOW)
                {
                    if (!CheckFoodSatisfactionBelowCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_PEEP_COUNT)
                {
                    if (!CheckPeepCountCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
            }

            // This runs on every call that passes, so an already completed goal is set and saved
            // again.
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
