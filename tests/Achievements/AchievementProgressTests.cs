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
    // Achievement goals reported through the event system move the player's progress towards each achievement's amount.
    public class AchievementProgressTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests4-ach-" + Guid.NewGuid().ToString("N"));

        public AchievementProgressTests()
        {
            EngineLoop.Reset();
            ShippedResources.CopyTo(root);
            File.WriteAllText(Path.Combine(root, "JSONFiles", "Achievement.json"), "["
                + Row("Gather", AchievementGoalEnum.GatherCoins, 100) + ","
                + Row("Peeps", AchievementGoalEnum.PeepCount, 50) + ","
                + Row("Smoke", AchievementGoalEnum.UpInSmoke, 1) + "]");
            EngineLoop.ResourcesPath = root;
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            FieldInfo instance = typeof(AchievementManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            EventSystem.UnregisterFromAll((IEventObserver)instance.GetValue(null));
            instance.SetValue(null, null);
            AchievementManager.Instance.Load();
        }

        static string Row(string name, AchievementGoalEnum goal, int amount) =>
            "{\"isIn\":true,\"assetName\":\"" + name + "\",\"achievementGoal\":" + (int)goal + ",\"amount\":" + amount + "}";

        static void Report(AchievementGoalEnum goal, int value) =>
            EventSystem.Dispatch(AchievementEvents.AchievementGoal, new object[] { goal, value });

        static AchievementProgress Progress(string name) => AchievementManager.Instance.GetAchievementProgress(name);

        public void Dispose()
        {
            EngineLoop.RunFrames(2);
            AchievementManager.Instance.Dispose();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            EngineLoop.ResourcesPath = null;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        [Fact]
        public void GatheredCoinsAddUpUntilTheAmountCompletesTheAchievement()
        {
            Report(AchievementGoalEnum.GatherCoins, 60);
            Assert.Equal(60UL, Progress("Gather").Value);
            Assert.False(Progress("Gather").IsComplete);

            Report(AchievementGoalEnum.GatherCoins, 40);
            Assert.Equal(100UL, Progress("Gather").Value);
            Assert.True(Progress("Gather").IsComplete);
            Assert.Equal(AchievementState.Resolved, Progress("Gather").State);

            Report(AchievementGoalEnum.GatherCoins, 40); // a resolved achievement no longer moves
            Assert.Equal(100UL, Progress("Gather").Value);
        }

        [Fact]
        public void CountGoalsReplaceTheProgressAndCanGoDownBeforeCompletion()
        {
            Report(AchievementGoalEnum.PeepCount, 30);
            Report(AchievementGoalEnum.PeepCount, 20);
            Assert.Equal(20UL, Progress("Peeps").Value);
            Assert.False(Progress("Peeps").IsComplete);

            Report(AchievementGoalEnum.PeepCount, 50);
            Assert.True(Progress("Peeps").IsComplete);
        }

        [Fact]
        public void TriggerGoalsCompleteWhateverTheValueAndOtherGoalsAreUntouched()
        {
            Report(AchievementGoalEnum.UpInSmoke, 0);

            Assert.True(Progress("Smoke").IsComplete);
            Assert.Null(Progress("Gather"));
        }

        [Fact]
        public void NothingMovesWhileVisitingAFriendsPark()
        {
            SystemManager.Instance.CurrentGameStatus = GameStatus.FriendParkVisit;
            Report(AchievementGoalEnum.GatherCoins, 500);

            Assert.Null(Progress("Gather"));
        }
    }
}
