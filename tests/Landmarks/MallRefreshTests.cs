/*
 * Checks when the mall's offers are redrawn. The constructor loads a fresh save, the card,
 * landmark and double-reward data, logs in for server time, and loads a new LandmarksManager. A
 * first Refresh returns true and a second returns false. Moving the clock past the week's end
 * redraws only the weekend slot, once, and pushes the week's end seven days on.
 */
using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using PlayFab;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Landmarks
{
    // The mall's polls: the offers are ready once the weekend's end is known (DoubleXPParameters: Friday
    // 18:00 to Sunday 23:00), and the weekend slot is drawn again once when the week ends, then left alone.
    public class MallRefreshTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests-mall-" + Guid.NewGuid().ToString("N"));

        public MallRefreshTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            PlayerLevel.LoadPlayerLevelDatabase();
            Account.Instance.LoadAccount();
            SoundManager.Instance.Initialize();
            CardDatabase.InitializeDatabase();
            LandmarkDatabase.InitializeDatabase();
            DoubleReward.LoadDatabase();
            ConnectionManager.checkingDone = true;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "mall-phone", CreateAccount = true }, r => { }, e => { });
            // Up to 20 steps are allowed for the login to supply a time before the mall is used.
            for (int frame = 0; frame < 20 && TimeManager.Instance.GetDateTime() == null; frame++) EngineLoop.Step();
            // The static instance is nulled so Load builds a new manager reading this test's save.
            typeof(LandmarksManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LandmarksManager.Instance.Load();
        }

        public void Dispose()
        {
            EngineLoop.RunFrames(2);
            LandmarksManager.Instance.Dispose();
            // The static parameters are cleared so other tests start without them.
            DoubleReward.doubleXPParameters = null;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        [Fact]
        public void TheWeekendSlotIsDrawnOnceWhenTheWeekEndsAndTheOffersStayReady()
        {
            Mall mall = LandmarksManager.Instance.Mall;
            // The first poll draws and returns true. The next poll, with nothing due, returns
            // false.
            Assert.True(mall.Refresh());
            Assert.True(mall.IsMallReady());
            Assert.False(mall.Refresh());

            DateTime weekEnd = mall.weekEndsInTime.Value;
            DateTime now = TimeManager.Instance.GetDateTime().Value;
            // The span is measured against local now and then added to now. For example, with the
            // end at Sunday 23:00 local and now at Sunday 20:00 local, the clock goes to 22:59:50
            // and then 23:00:02.
            TimeSpan toWeekEnd = weekEnd - now.ToLocalTime();
            TimeManager.Instance.ForceDateTime(now + toWeekEnd - TimeSpan.FromSeconds(10));
            DoubleReward.GetDoubleRewardWeekendEnding(); // read just before the end, as the push notes do
            TimeManager.Instance.ForceDateTime(now + toWeekEnd + TimeSpan.FromSeconds(2));

            mall.cards = new string[5]; // the day's slots are left to the day's own rollover
            // The day's end is moved an hour past the week's end, so at the forced time only the
            // weekend slot is due.
            mall.dayEndsInTime = weekEnd.AddHours(1);
            Assert.True(mall.Refresh());
            Assert.NotNull(mall.cards[4]);
            // The next weekend ends exactly seven days after this one.
            Assert.Equal(weekEnd.AddDays(7), mall.weekEndsInTime);
            // Slot 4 is emptied again. The poll below shows it is not redrawn twice in the same
            // week.
            mall.cards[4] = null;
            Assert.False(mall.Refresh());
            Assert.Null(mall.cards[4]);
            Assert.True(mall.IsMallReady());
        }

        [Fact]
        public void WithoutTheWeekendsEndAPollSavesNothing()
        {
            // The parameters are removed after loading, so the weekend's end is unknown. Only the
            // day's slots are drawn on the first poll.
            DoubleReward.doubleXPParameters = null;
            Mall mall = LandmarksManager.Instance.Mall;
            Assert.True(mall.Refresh()); // the day's slots
            Assert.False(mall.Refresh());
        }
    }
}
