/*
 * Plays the free-rides scenario's goal tiers and its 7-day clock with managers built by hand, not
 * by a loaded scene. The constructor starts saves and the account in the hub status. It then
 * replaces any earlier ScenarioManager, prepares free rides, switches to the Scenario status and
 * creates a ParkManager through its private static factory. Dispose undoes these steps, so the
 * next test begins with no scenario, no park manager and the main-park status. The tests run
 * frames for the once-a-second goal checks, move the TimeManager clock with ForceDateTime, and
 * read goal statuses and the winning tier.
 */
using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using PlayFab;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Scenarios
{
    // A scenario's three goal tiers (bronze, silver, gold), checked while it is played, and the medal it ends with. The
    // shipped free-rides scenario: 7 days; 1000 gathered coins, then 5 buildings, then 5000 coins and 10 buildings.
    public class ScenarioGoalTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance. Dispose deletes the whole folder along with the saves
        /// written to it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "tests4-scn-" + Guid.NewGuid().ToString("N"));
        const int FreeRides = (int)ScenarioManager.ScenarioType.ScenarioFreeRides;

        public ScenarioGoalTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            // The account is loaded and the scenario prepared under the hub status; the status
            // becomes Scenario only just before the park manager is created.
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;
            SaveManager.StartSaveManager();
            Account.Instance.LoadAccount();
            FieldInfo instance = typeof(ScenarioManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            // The old instance is taken off every event list before its static field is cleared.
            // Without this, it would keep handling events next to the new instance that the
            // Instance getter builds below.
            EventSystem.UnregisterFromAll((IEventObserver)instance.GetValue(null));
            instance.SetValue(null, null);
            ScenarioManager.Instance.Init();
            ScenarioManager.scenarioType = ScenarioManager.ScenarioType.ScenarioFreeRides; // as the park hub starts it
            // Prepare builds currentScenario with its three goal tiers from the free-rides data.
            ScenarioManager.Instance.Prepare(FreeRides);
            SystemManager.Instance.CurrentGameStatus = GameStatus.Scenario;
            // CreateParkManager is private and static, so it is called through reflection.
            typeof(ParkManager).GetMethod("CreateParkManager", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        public void Dispose()
        {
            // Goal checks and the timer are stopped before the managers are dropped.
            ScenarioManager.Instance.currentScenario.StopGoalMonitoring();
            ScenarioManager.Instance.StopScenarioTimer();
            EngineLoop.RunFrames(2); // pending saves land in this test's folder
            EventSystem.UnregisterFromAll(ParkManager.currentParkManager);
            ParkManager.currentParkManager = null;
            EventSystem.UnregisterFromAll(ScenarioManager.Instance);
            typeof(ScenarioManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ScenarioManager.scenarioType = ScenarioManager.ScenarioType.None;
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            EngineLoop.PersistentDataPath = null;
            // The save folder is cleared only after the pending saves have landed in it.
            Directory.Delete(root, true);
        }

        [Fact]
        public void GatheringCoinsWhilePlayingEarnsTheTiersItReaches()
        {
            Scenario scenario = ScenarioManager.Instance.currentScenario;
            scenario.StartGoalMonitoring();
            // 1200 coins passes bronze's 1000 but not gold's 5000. So bronze completes, silver and
            // gold stay in progress, and the winning tier is 1.
            ScenarioManager.Instance.SetGatherCoinsAmountGoal(1200);
            EngineLoop.RunFrames(35); // goals are checked once a second

            Assert.Equal(Scenario.ScenarioGoalStatus.Completed, scenario.listOfScenarioGoal[0].goalStatus);
            Assert.Equal(Scenario.ScenarioGoalStatus.InProgress, scenario.listOfScenarioGoal[1].goalStatus);
            Assert.Equal(Scenario.ScenarioGoalStatus.InProgress, scenario.listOfScenarioGoal[2].goalStatus);
            // Gold's first criterion is its coin goal, and it shows the 1200 as progress.
            Assert.Equal(1200, scenario.listOfScenarioGoal[2].listOfGoalCriteria[0].goalProgress);
            Assert.Equal(1, ScenarioManager.Instance.GetCurrentScenarioWinningTier());
        }

        [Fact]
        public void ScenarioEndsOnceWhenItsDaysHaveRunOut()
        {
            ConnectionManager.checkingDone = true; // a check cut short by an earlier test's end would hold the clock back
            // The clock comes from the back end, so a login is needed before TimeManager has a
            // time. The loop waits at most 20 steps for it.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "scenario-phone", CreateAccount = true }, r => { }, e => { });
            TimeManager clock = TimeManager.Instance;
            for (int frame = 0; frame < 20 && clock.GetDateTime() == null; frame++) EngineLoop.Step();
            DateTime start = clock.GetDateTime().Value;
            int ended = 0;
            ScenarioManager.Instance.OnScenarioEnded += () => ended++;

            ScenarioManager.Instance.HandleEvent(GameStateEvent.ParkEntered, null); // first entry starts the 7-day clock
            // One minute before the 7 days end, Tick gives the time left, about one minute.
            clock.ForceDateTime(start.AddDays(7).AddMinutes(-1));
            Assert.InRange(ScenarioManager.Instance.Tick().Value.TotalMinutes, 0.5, 1.5);
            Assert.Equal(Scenario.Status.InProgress, ScenarioManager.Instance.currentScenario.CurrentStatus);

            clock.ForceDateTime(start.AddDays(7).AddMinutes(1));
            // Past the end, Tick gives null. A second Tick also gives null without ending the
            // scenario again, so ended counts 1.
            Assert.Null(ScenarioManager.Instance.Tick());
            Assert.Null(ScenarioManager.Instance.Tick());
            Assert.Equal(Scenario.Status.Completed, ScenarioManager.Instance.currentScenario.CurrentStatus);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void AReplayKeepsClaimedTiersAndCompletingATierCompletesThoseBelow()
        {
            // The account records tier 1 for free rides before ResetScenarioData runs, so the
            // reset marks bronze as Claimed.
            Account.Instance.AddNewScenarioResult(FreeRides, 1); // bronze claimed on an earlier play
            Scenario scenario = ScenarioManager.Instance.currentScenario;
            scenario.ResetScenarioData(FreeRides);

            // Index 1 is silver. Completing it leaves the claimed bronze as Claimed, not
            // Completed, and the winning tier becomes 2.
            ScenarioManager.Instance.CompleteScenarioGoal(1);

            Assert.Equal(Scenario.ScenarioGoalStatus.Claimed, scenario.listOfScenarioGoal[0].goalStatus);
            Assert.Equal(Scenario.ScenarioGoalStatus.Completed, scenario.listOfScenarioGoal[1].goalStatus);
            Assert.Equal(Scenario.ScenarioGoalStatus.InProgress, scenario.listOfScenarioGoal[2].goalStatus);
            Assert.Equal(2, ScenarioManager.Instance.GetCurrentScenarioWinningTier());
        }
    }
}
