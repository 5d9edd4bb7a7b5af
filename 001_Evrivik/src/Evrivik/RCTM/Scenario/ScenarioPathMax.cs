/*
 * Defines a 32 by 32 tile scenario with a cap on path amount, whose goals are judged on revenue
 * per hour and decoration count. The constructor reads the cap through GetTwistValue.
 * UpdateGoalCriteriaStatus sends each criterion to the check matching its hash and completes and
 * saves the goal once isPreviousCompleted is true and no recognised check failed.
 */
using System.Collections.Generic;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioPathMax : Scenario
    {
        /// <summary>
        /// Hashed once at type load; these are compared with each criterion's criteriaHash.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_REVENUE_PER_HOUR = ScenarioConstants.GOAL_CRITERIA_REVENUE_PER_HOUR.GetHashCode();
        private static int GOAL_CRITERIA_HASH_PROP_COUNT = ScenarioConstants.GOAL_CRITERIA_PROP_COUNT.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioPathMax(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
            // The cap is looked up by the hash of TWIST_PATH_MAX, the same hashing scheme the goal
            // criteria use, so it comes from the scenario's twist values rather than a constant
            // here.
            limitedPathAmount = GetTwistValue(ScenarioConstants.TWIST_PATH_MAX.GetHashCode());
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // Seeding with the previous goal's state makes goals complete in sequence.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                // continue ends the matching after the first equal hash, so each criterion runs at
                // most one check.
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_REVENUE_PER_HOUR)
                {
                    if (!CheckRevenuePerHourCompleted(goalCriteria))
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

            // Every passing call sets Completed and saves again, even for a goal already
            // completed.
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
