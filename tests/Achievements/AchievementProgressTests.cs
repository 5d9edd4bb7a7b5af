/*
 * Checks achievement progress against a fresh manager. The constructor points saves at a temporary
 * folder in the main park and starts the save manager. It unregisters the previous
 * AchievementManager singleton from the event system, clears its private static field so that
 * Instance builds a new one, and loads it. Tests dispatch goal events and read progress by
 * achievement name. Dispose runs two frames, disposes the manager, restores the status and deletes
 * the folder.
 */
using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Achievements
{
    // Achievement goals reported through the event system move the player's progress towards each achievement's amount
    // (the shipped table: GatherCoins1 at 1000 coins gathered, PeepCount1 at 20 guests).
    public class AchievementProgressTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own folder
        /// name.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "tests4-ach-" + Guid.NewGuid().ToString("N"));

        public AchievementProgressTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            FieldInfo instance = typeof(AchievementManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            // The earlier test's manager is unregistered first; otherwise it would still observe
            // the events this test dispatches.
            EventSystem.UnregisterFromAll((IEventObserver)instance.GetValue(null));
            instance.SetValue(null, null);
            AchievementManager.Instance.Load();
        }

        static void Report(AchievementGoalEnum goal, int value) =>
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, new object[] { goal, value });

        static AchievementProgress Progress(string name) => AchievementManager.Instance.GetAchievementProgress(name);

        public void Dispose()
        {
            EngineLoop.RunFrames(2);
            AchievementManager.Instance.Dispose();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        [Fact]
        public void GatheredCoinsAddUpUntilTheAmountCompletesTheAchievement()
        {
            Report(AchievementGoalEnum.GatherCoins, 600);
            Assert.Equal(600UL, Progress("GatherCoins1").Value);
            Assert.False(Progress("GatherCoins1").IsComplete);

            // 600 + 400 = 1000 reaches GatherCoins1's amount exactly, which completes and resolves
            // it.
            Report(AchievementGoalEnum.GatherCoins, 400);
            Assert.Equal(1000UL, Progress("GatherCoins1").Value);
            Assert.True(Progress("GatherCoins1").IsComplete);
            Assert.Equal(AchievementState.Resolved, Progress("GatherCoins1").State);

            Report(AchievementGoalEnum.GatherCoins, 400); // a resolved achievement no longer moves
            Assert.Equal(1000UL, Progress("GatherCoins1").Value);
            Assert.Null(Progress("PeepCount1"));   // other goals are untouched
        }

        [Fact]
        public void CountGoalsReplaceTheProgressAndCanGoDownBeforeCompletion()
        {
            Report(AchievementGoalEnum.PeepCount, 15);
            // 15 then 10 leaves 10, not 25: a count goal replaces the value, even downwards.
            Report(AchievementGoalEnum.PeepCount, 10);
            Assert.Equal(10UL, Progress("PeepCount1").Value);
            Assert.False(Progress("PeepCount1").IsComplete);

            Report(AchievementGoalEnum.PeepCount, 20);
            Assert.True(Progress("PeepCount1").IsComplete);
        }

        [Fact]
        public void NothingMovesWhileVisitingAFriendsPark()
        {
            // While visiting a friend's park no progress is even created, so the lookup gives
            // null.
            SystemManager.Instance.CurrentGameStatus = GameStatus.FriendParkVisit;
            Report(AchievementGoalEnum.GatherCoins, 5000);

            Assert.Null(Progress("GatherCoins1"));
        }
    }
}
