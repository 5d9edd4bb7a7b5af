/*
 * Defines a 32 by 32 tile scenario whose goals count decorations and connected coasters of a
 * minimum intensity, with both counting methods written in this class. Each check reads the
 * current park, records the count in goalProgress, saving only when it changed, and reports
 * whether the goal threshold is reached. UpdateGoalCriteriaStatus picks the check by criterion
 * hash and completes and saves the goal when isPreviousCompleted is true and no recognised check
 * failed.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Evrivik.RCTM.Scenario
{
    public class ScenarioIntensity : Scenario
    {
        /// <summary>
        /// Hashed once at type load and matched against criteriaHash in UpdateGoalCriteriaStatus.
        /// </summary>
        private static int GOAL_CRITERIA_HASH_PROP_COUNT = ScenarioConstants.GOAL_CRITERIA_PROP_COUNT.GetHashCode();
        private static int GOAL_CRITERIA_HASH_INTENSITY = ScenarioConstants.GOAL_CRITERIA_INTENSITY.GetHashCode();

        private const int SCENARIO_WIDTH_IN_TILES = 32;
        private const int SCENARIO_HEIGHT_IN_TILES = 32;

        public ScenarioIntensity(ScenarioData scenarioData) : base(scenarioData)
        {
            // Specific values
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker> { LandmarksIconMarkerManager.LandmarksMarker.TrainStation, LandmarksIconMarkerManager.LandmarksMarker.Billboard };
        }

        /// <summary>
        /// Counts BYO coasters that are connected to the entrance and whose intensity is at least
        /// secondGoal, and passes when that count reaches goal. Example: goal 2, secondGoal 5,
        /// coasters of intensity 6 and 5 connected plus one of 7 unconnected give count 2, so the
        /// check passes.
        /// </summary>
        private bool CheckCoasterIntensityCompleted(GoalCriteria goalCriteria)
        {
            bool status = false;
            // With no current park the check fails and goalProgress is left untouched.
            if (ParkManager.currentPark != null)
            {
                List<ParkEntity> list = ParkManager.currentPark.GetAllBYOCoasters();

                int count = 0;
                // A null list keeps status false, but count 0 is still written to goalProgress
                // below.
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        ParkEntity parkEntity = list[i];

                        if( parkEntity.ConnectedToEntrance && goalCriteria.secondGoal <= parkEntity.GetIntensityLevel())
                        {
                            count++;
                        }
                    }

                    if( goalCriteria.goal <= count)
                    {
                        status = true;
                    }
                }

                // Save changed
                if (goalCriteria.goalProgress != count)
                {
                    // Writing and saving only on change avoids a save on every update while
                    // progress stays the same.
                    goalCriteria.goalProgress = count;
                    SaveGoalData(false);
                }
            }
            return status;
        }

        /// <summary>
        /// Passes when the number of decorations reaches goal; a goal of 0 passes even with an
        /// empty, non-null list.
        /// </summary>
        private bool CheckPropsCountCompleted(GoalCriteria goalCriteria)
        {
            bool status = false;
            if (ParkManager.currentPark != null)
            {
                int count = 0;
                List<ParkEntity> list = ParkManager.currentPark.GetAllDecorations();
                if (list != null)
                {
                    count = list.Count;
                    if (goalCriteria.goal <= count)
                    {
                        status = true;
                    }
                }

                // Save changed
                if (goalCriteria.goalProgress != count)
                {
                    goalCriteria.goalProgress = count;
                    SaveGoalData(false);
                }
            }
            return status;
        }

        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
            var listOfGoalCriteria = scenarioGoal.listOfGoalCriteria;
            // A false isPreviousCompleted keeps the goal open, although both checks still update
            // progress.
            bool goalCompleted = isPreviousCompleted;

            for (int i = 0; i < listOfGoalCriteria.Count; ++i)
            {
                GoalCriteria goalCriteria = listOfGoalCriteria[i];

                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_PROP_COUNT)
                {
                    if (!CheckPropsCountCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
                if (goalCriteria.criteriaHash == GOAL_CRITERIA_HASH_INTENSITY)
                {
                    if (!CheckCoasterIntensityCompleted(goalCriteria))
                        goalCompleted = false;
                    continue;
                }
            }

            // This is the full save, as opposed to the SaveGoalData(false) calls made for progress
            // changes.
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
