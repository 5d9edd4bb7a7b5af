/*
 * Checks the three start missions against objective events and against a restart. The mission
 * manager caches its tables in static fields, which ForgetMissionTables clears both before loading
 * and on teardown. The constructor then loads a fresh save and the wallet, inventory and missions.
 * Counters returns each slot's counter1 in slot order.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Missions
{
    // The three mission slots of a new game hold the start missions of the shipped mission table: place a building
    // (100 coins, 20 XP), upgrade a card (100 coins, 20 XP), open a pack. Game actions reach them as objective events.
    public class MissionProgressTests : IDisposable
    {
        /// <summary>
        /// The root is unique per instance, and Dispose deletes it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "tests3-missions-" + Guid.NewGuid().ToString("N"));

        public MissionProgressTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            // The cached tables are dropped before Load, so the manager reads them again for this
            // test.
            ForgetMissionTables();
            EngineLoop.PersistentDataPath = Path.Combine(root, "data");
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            PlayerLevel.LoadPlayerLevelDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            AchievementDatabase.InitializeAchievementDatabase();
            CardDatabase.InitializeDatabase();
            CardInventory.Instance.Dispose();
            CardInventory.Instance.Load();
            // The manager is disposed and loaded so it reads this test's new save.
            MissionManager.Instance.Dispose();
            MissionManager.Instance.Load();
        }

        // The mission manager keeps the tables it read for the whole session.
        static void ForgetMissionTables()
        {
            // Both names are private static fields. GetField returns null for a missing name, and
            // SetValue would then throw.
            foreach (string cache in new[] { "missionTables", "objectiveRatios" })
                typeof(MissionManager).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            EngineLoop.RunFrames(5); // the wallet, account and inventory write their saves a frame later
            MissionManager.Instance.Dispose();
            ForgetMissionTables();
            CardInventory.Instance.Dispose();
            CardDatabase.Dispose();
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        static ulong[] Counters() => MissionManager.Instance.Missions.Select(m => m.objective.counter1).ToArray();

        [Fact]
        public void UpgradingACardCompletesTheUpgradeMission()
        {
            // With four copies of the bench, UpgradeCard succeeds and raises the upgrade
            // objective.
            OwnedCard bench = CardDatabase.GetCardByIdentificationName("Prop_Bench").EnsureCardOwnership();
            bench.amount = 4;

            Assert.True(bench.UpgradeCard());

            // Slot 1 holds the upgrade mission.
            Mission mission = MissionManager.Instance.GetMission(1);
            Assert.Equal("Mission_Start_Upgrade", mission.missionId);
            Assert.Equal(MissionState.Resolved, mission.state);
            Assert.Equal(1000UL - 100, Wallet.Instance.SoftCurrency);   // the claim's payment: Missions/MissionClaimTests
        }

        /// <summary>
        /// Traces: a placed bench counts in slot 0, an upgraded lamp in slot 1, and an opened pack
        /// with an empty card name in slot 2. Five coins gathered count nowhere.
        /// </summary>
        [Theory]
        [InlineData(ObjectiveEnum.Place, "Prop_Bench", 1UL, new ulong[] { 1, 0, 0 })]
        [InlineData(ObjectiveEnum.Upgrade, "Prop_Lamp", 1UL, new ulong[] { 0, 1, 0 })]
        [InlineData(ObjectiveEnum.OpenPack, "", 1UL, new ulong[] { 0, 0, 1 })]
        [InlineData(ObjectiveEnum.GatherCoins, "Prop_Bench", 5UL, new ulong[] { 0, 0, 0 })]  // no mission of that objective
        public void AnActionCountsOnlyForTheMissionsOfItsObjectiveAndCard(ObjectiveEnum objective, string card, ulong amount, ulong[] counters)
        {
            // Each event carries its objective, the amount and the card's identification name.
            EventSystem.Dispatch(objective, amount, card);

            Assert.Equal(counters, Counters());
        }

        [Fact]
        public void ACompletedMissionCountsNoMoreAndProgressSurvivesARestart()
        {
            // Slot 0's counter stays at 1 after the second lamp, because the first resolved it and
            // a resolved mission counts no more.
            EventSystem.Dispatch(ObjectiveEnum.Place, 1UL, "Prop_Lamp");
            EventSystem.Dispatch(ObjectiveEnum.Place, 1UL, "Prop_Lamp");
            EventSystem.Dispatch(ObjectiveEnum.Upgrade, 1UL, "Prop_Bench");

            // Two frames let the progress be saved before the manager is disposed and loaded
            // again.
            EngineLoop.RunFrames(2);
            MissionManager.Instance.Dispose();
            MissionManager.Instance.Load();

            Assert.Equal(new ulong[] { 1, 1, 0 }, Counters());
            Assert.Equal(new[] { MissionState.Resolved, MissionState.Resolved, MissionState.NotStarted }, MissionManager.Instance.Missions.Select(m => m.state));
            // After the reload, events still reach the missions: opening a pack resolves slot 2.
            EventSystem.Dispatch(ObjectiveEnum.OpenPack, 1UL, "");
            Assert.Equal(MissionState.Resolved, MissionManager.Instance.GetMission(2).state);
        }
    }
}
