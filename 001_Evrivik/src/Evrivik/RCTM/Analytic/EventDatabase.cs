/*
 * Loads which analytics events are switched on, and the sampling rate, from the main-park game
 * data into static fields that AnalyticsWrapper.ShouldSendEvent reads. Both fields stay at their
 * defaults, null and zero, until InitializeEventDatabase runs.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GameSystem;

namespace Evrivik.RCTM.Analytic
{
    public class EventDatabase
    {
        public static Dictionary<string, bool> TrackingEvents;
        public static float SamplingRate;

        public static void InitializeEventDatabase()
        {
            var events = GameDataManager.GetListFromDatabase<TrackingEventsData>("trackingEvents", true, GameStatus.MainPark);
            TrackingEvents = new Dictionary<string, bool>();
            for (int i = 0; i < events.Count; i++)
            {
                // A later row with the same eventName overwrites an earlier one, so the last entry
                // wins.
                TrackingEvents[events[i].eventName] = events[i].eventActive;
            }
            SamplingRate = GameDataManager.GetInstanceFromDatabase<TrackingSamplingData>("trackingSampling", GameStatus.MainPark).samplingPercentage;
        }
    }
}
