/*
 * Small 32 by 32 tile scenario that offers only the train station and billboard landmarks. A goal
 * completes when the previous goal is done and every average decoration and peep count criterion
 * passes. Criteria are matched by comparing each one's stored hash with hashes of two scenario
 * constant strings, computed once when the class loads.
 */
using System.Collections.Generic;

using Evrivik.RCTM.Player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evrivik.RCTM.Scenario
{
    public class ScenarioEden : Scenario
    {
        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        /// <summary>
        /// Computed once when the class loads, so the loop compares ints instead of hashing the
        /// constant strings on every call.
        /// </summary>
        private static readonly int GOAL_CRITERIA_HASH_AVERAGE_DECORATION = ScenarioConstants.GOAL_CRITERIA_AVERAGE_DECORATION.GetHashCode();
        private static readonly int GOAL_CRITERIA_HASH_PEEP_COUNT = ScenarioConstants.GOAL_CRITERIA_PEEP_COUNT.GetHashCode();

        public ScenarioEden(ScenarioData scenarioData) : base(scenarioData)
        {
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker>() { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard};
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            List<GoalCriteria> listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;

            // Starts from the previous goal's state, so an unfinished previous goal blocks
            // completion however the criteria check out. An empty criteria list completes exactly
            // when the previous goal did.
            bool didWeComplete = isPreviousCompleted;
            for (int i = 0; i < listOfGoalCriteria.Count; i++)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];
                // A criterion whose hash matches neither constant is skipped and cannot block
                // completion.
                if(goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_AVERAGE_DECORATION)
                {
                    if(!CheckAverageDecorationCompleted(goalCriteria))
                    {
                        didWeComplete = false;
                    }
                }
                else if(goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_PEEP_COUNT)
                {
                    if(!CheckPeepCountCompleted(goalCriteria))
                    {
                        didWeComplete = false;
                    }
                }
            }

            // When the goal is not completed its status is left as it was. Completion sets the
            // status and stores it through SaveGoalData(true).
            if (didWeComplete)
            {
                scenarioGoal.goalStatus = ScenarioGoalStatus.Completed;
                SaveGoalData(true);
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
