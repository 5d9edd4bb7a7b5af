using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using PlayFab;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Landmarks
{
    // Landmarks as loaded from the player's landmark save. The casino's daily wheel: the first spin costs a heart, each
    // later one more tickets (Casino table: 1 heart, then 10 tickets plus 5 a spin), and every slot pays once. The
    // shipped wheel's 8 slots: coins, tickets, hearts, a card, coins, a new card, a pack, a special pack. The
    // heliport: a card ordered by helicopter arrives when its trip time is up.
    public class LandmarkTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests4-casino-" + Guid.NewGuid().ToString("N"));

        public LandmarkTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            Shop.LoadShopPackDatabase();
            LandmarkDatabase.InitializeDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
        }

        // The shipped wheel's slots that pay coins, tickets or hearts, with the card and pack slots already spun.
        static readonly bool[] CardSlotsSpun = { false, false, false, true, false, true, true, true };

        // Today's wheel as saved (the shipped slots' values), with the given slots already spun, then the landmarks loaded.
        static Casino LoadWheel(params bool[] used)
        {
            var spun = new List<bool>(used);
            while (spun.Count < 8) spun.Add(false);
            Load(new LandmarksSaveData
            {
                casinoSlotValues = new List<float> { 25, 5, 2, 0, 50, 0, 1, 1 },
                casinoSlotIdentificationNames = new List<string> { "", "", "", "", "", "", "", "" },
                casinoSlotIsUsed = spun,
            });
            return LandmarksManager.Instance.Casino;
        }

        static void Load(LandmarksSaveData save)
        {
            save.ForceSave();
            typeof(LandmarksManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LandmarksManager.Instance.Load();
        }

        public void Dispose()
        {
            EngineLoop.RunFrames(2); // pending saves land in this test's folder
            LandmarksManager.Instance.Dispose();
            Wallet.Instance.Dispose();
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        // What the casino view does on a spin.
        static bool Spin(Casino casino)
        {
            if (!casino.CanSpinWheel()) return false;
            casino.BalanceRewardsWeight(casino.GetCasinoRandomReward(), true);
            casino.RefreshSpinCost();
            return true;
        }

        [Fact]
        public void EachSpinCostsMoreAndPaysADifferentSlotUntilTheWheelIsDone()
        {
            Casino casino = LoadWheel(CardSlotsSpun);
            Wallet.Instance.AddHardCurrency(120, false); // 10 at the start: 130 tickets
            Assert.Equal(25, casino.SpinCost); // four spun: 10 + 3 * 5

            for (int spin = 0; spin < 4; spin++) Assert.True(Spin(casino)); // 25, 30, 35, 40 tickets

            Assert.Equal(130UL - 130 + 5, Wallet.Instance.HardCurrency);
            Assert.Equal(1000UL + 25 + 50, Wallet.Instance.SoftCurrency);
            Assert.Equal(2, Wallet.Instance.HeartCurrency);
            Assert.True(casino.IsWheelCompleted());
            Assert.All(casino.CasinoSlotsInfo, slot => Assert.True(slot.isUsed));
        }

        [Fact]
        public void ASpinIsKeptWhenTheGameStartsAgain()
        {
            Wallet.Instance.AddHardCurrency(15, false);
            Assert.True(Spin(LoadWheel(CardSlotsSpun)));
            EngineLoop.RunFrames(2);

            typeof(LandmarksManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LandmarksManager.Instance.Load();

            Assert.Equal(5, LandmarksManager.Instance.Casino.NumberSlotsUsed);
            Assert.Equal(30, LandmarksManager.Instance.Casino.SpinCost);
        }

        [Theory]
        [InlineData(false, false, 1)] // nothing spun today: a heart
        [InlineData(true, false, 10)] // one spin done: the ticket cost
        [InlineData(true, true, 15)] // two done: one increment more
        public void ASavedWheelResumesAtTheCostOfItsNextSpin(bool first, bool second, int cost)
        {
            Assert.Equal(cost, LoadWheel(first, second, false).SpinCost);
        }

        [Fact]
        public void ASpinIsRefusedWithoutEnoughTicketsAndCostsNothing()
        {
            Casino casino = LoadWheel(true, false, false);
            Wallet.Instance.AddHeartCurrency(5, false);
            Wallet.Instance.ConsumeHardCurrency(1); // 9 of the 10 tickets needed

            Assert.False(Spin(casino));
            Assert.Equal(9UL, Wallet.Instance.HardCurrency);
            Assert.Equal(5, Wallet.Instance.HeartCurrency); // hearts pay the first spin only
            Assert.Equal(1, casino.NumberSlotsUsed);
        }

        [Fact]
        public void AHelicopterTripInProgressArrivesWhenItsTimeIsUp()
        {
            ConnectionManager.checkingDone = true; // a check cut short by an earlier test's end would hold the clock back
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "heliport-phone", CreateAccount = true }, r => { }, e => { });
            TimeManager clock = TimeManager.Instance;
            for (int frame = 0; frame < 20 && clock.GetDateTime() == null; frame++) EngineLoop.Step();
            DateTime now = clock.GetDateTime().Value;
            Load(new LandmarksSaveData { heliportCardId = "card", heliportEndTime = JsonUtilityX.DateTime2String(now.AddMinutes(60)) });
            Heliport heliport = LandmarksManager.Instance.Heliport;

            Assert.Equal(Heliport.HeliportViewState.InProgress, heliport.CurrentState);
            Assert.InRange(heliport.GetHelicopterEndsIn().Value.TotalMinutes, 59, 60);

            clock.ForceDateTime(now.AddMinutes(61));
            Assert.Null(heliport.GetHelicopterEndsIn());
            Assert.Equal(Heliport.HeliportViewState.ReadyToClaim, heliport.CurrentState);
        }
    }
}
