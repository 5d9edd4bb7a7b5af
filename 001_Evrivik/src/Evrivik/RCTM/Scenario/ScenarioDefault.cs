/*
 * Default scenario setup: a 64 by 64 tile level that offers seven landmark types. Its goal
 * evaluation does nothing, so goals in this scenario never change status through this class.
 */
using System.Collections.Generic;

namespace Evrivik.RCTM.Scenario
{
    public class ScenarioDefault : Scenario
    {
        private const int SCENARIO_WIDTH_IN_TILES = 64;
        private const int SCENARIO_HEIGHT_IN_TILES = 64;

        public ScenarioDefault(ScenarioData scenarioData) : base(scenarioData)
        {
            // Replaces the inherited landmark list with the seven marker types this scenario
            // offers.
            listOfAvailableLandmarks = new List<LandmarksIconMarkerManager.LandmarksMarker>() { LandmarksIconMarkerManager.LandmarksMarker.Billboard, LandmarksIconMarkerManager.LandmarksMarker.Casino, LandmarksIconMarkerManager.LandmarksMarker.Heliport, LandmarksIconMarkerManager.LandmarksMarker.Mall, LandmarksIconMarkerManager.LandmarksMarker.Office, LandmarksIconMarkerManager.LandmarksMarker.TradingFair, LandmarksIconMarkerManager.LandmarksMarker.TrainStation };
        }


        public override int GetLevelWidth()
        {
            return SCENARIO_WIDTH_IN_TILES;
        }

        public override int GetLevelHeight()
        {
            return SCENARIO_HEIGHT_IN_TILES;
        }

        /// <summary>
        /// Left empty, so calling it never marks a goal completed and never saves goal data.
        /// </summary>
        public override void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted)
        {
        }
    }
}
