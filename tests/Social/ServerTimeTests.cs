/*
 * Logs in and polls TimeManager until it holds the back end's time. It checks that the time falls
 * within a second of local UTC around the fetch. A 30-minute wait counts as future until the clock
 * is forced 31 minutes ahead.
 */
using System;
using System.IO;
using Evrivik.RCTM.DeLorean;
using PlayFab;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // The game's clock is the back end's time (cloud script GetDateTime), fetched once the player is logged in.
    public class ServerTimeTests
    {
        public ServerTimeTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("time-").FullName;
            ConnectionManager.checkingDone = true;   // a check cut short by an earlier test's end would hold the clock back
        }

        static void LogIn()
        {
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "clock-phone", CreateAccount = true }, r => { }, e => { });
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Steps at most 20 times. It returns null if no time arrived by then.
        /// </summary>
        static DateTime? WaitForServerTime(TimeManager clock)
        {
            for (int frame = 0; frame < 20 && clock.GetDateTime() == null; frame++)
            {
                EngineLoop.Step();
            }
            return clock.GetDateTime();
        }

        [Fact]
        public void ClockRunsOnTheServersTime()
        {
            LogIn();
            DateTime before = DateTime.UtcNow.AddSeconds(-1);

            TimeManager clock = TimeManager.Instance;
            // Right after the login the clock has no time yet.
            Assert.Null(clock.GetDateTime());
            DateTime? now = WaitForServerTime(clock);

            Assert.InRange(now.Value, before, DateTime.UtcNow.AddSeconds(1));
        }

        [Fact]
        public void TimerEndsOnceTheServerClockPassesIt()
        {
            LogIn();
            TimeManager clock = TimeManager.Instance;
            DateTime now = WaitForServerTime(clock).Value;
            DateTime? end = clock.GetDateTimeForWaitTime(30, null);

            Assert.True(clock.IsDateTimeInTheFuture(end));
            clock.ForceDateTime(now.AddMinutes(31));
            // With the clock 31 minutes on, the end time and a 30-minute span from now both count
            // as past.
            Assert.True(clock.IsDateTimeInThePast(end));
            Assert.True(clock.IsTimeOver(30, now));
        }
    }
}
