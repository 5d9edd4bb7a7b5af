/*
 * Defines a 32 by 32 tile scenario whose goals are a guest count and guest satisfaction.
 * UpdateGoalCriteriaStatus routes each criterion to one of those two base-class checks by hash,
 * skips criteria with other hashes, and sets the goal Completed and saves it when
 * isPreviousCompleted is true and no recognised check failed.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioUtilitarianism : Scenario
    {
        /// <summary>
        /// Both hashes are evaluated once when the type loads, not on each update.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_SATISFACTION = ScenarioConstants.GOAL_CRITERIA_SATISFACTION.GetHashCode();
        private static int GOAL_CRITERIA_HASH_PEEP_COUNT = ScenarioConstants.GOAL_CRITERIA_PEEP_COUNT.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioUtilitarianism(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // The goal can only complete once the previous one has; otherwise the result stays
            // false.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                // No break follows a failure, so every criterion is checked on each call.
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_PEEP_COUNT)
                {
                    if (!CheckPeepCountCompleted(goalCriteria))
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

            // Completion is one-way here: nothing in this method sets the status back.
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
