/*
 * Defines a 32 by 32 tile scenario whose goals count compounds and rides with less nausea.
 * UpdateGoalCriteriaStatus walks a goal's criteria, sending each to the base-class check whose
 * hash it carries. Criteria with an unknown hash are skipped. The goal is marked Completed and
 * saved once all recognised checks pass and isPreviousCompleted is true.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioGardenPark : Scenario
    {
        /// <summary>
        /// Compared with criteriaHash on every update; computed a single time when the type loads.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_COMPOUND_COUNT = ScenarioConstants.GOAL_CRITERIA_COMPOUND_COUNT.GetHashCode();
        private static int GOAL_CRITERIA_HASH_RIDE_LESS_NAUSEA = ScenarioConstants.GOAL_CRITERIA_RIDE_LESS_NAUSEA.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioGardenPark(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // Starts from the previous goal's state, so goals complete in order: with a false flag
            // this goal stays open.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                // Every criterion is still checked after one fails, because no break leaves the
                // loop.
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_COMPOUND_COUNT)
                {
                    if (!CheckCompoundsCountCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_RIDE_LESS_NAUSEA)
                {
                    if (!CheckRideLessNauseaCountCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
            }

            // With no criteria at all the goal completes whenever isPreviousCompleted is true.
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
