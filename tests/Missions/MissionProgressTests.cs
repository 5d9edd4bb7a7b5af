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
    // The three mission slots of a new game hold the start missions of the mission table: upgrade one
    // card (50 coins, 20 XP), acquire 3 cards, upgrade the lamp. Game actions reach them as objective
    // events; a claimed slot takes the one other mission of the table (tap 2 to 5 times).
    public class MissionProgressTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests3-missions-" + Guid.NewGuid().ToString("N"));

        public MissionProgressTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            ForgetMissionTables();
            ShippedResources.CopyTo(Path.Combine(root, "Resources"));
            Table("Prop", "[{\"isIn\":true,\"identificationName\":\"Prop_Bench\",\"cardRarity\":\"Common\",\"weight\":10,\"cardType\":\"Prop\"},"
                + "{\"isIn\":true,\"identificationName\":\"Prop_Lamp\",\"cardRarity\":\"Common\",\"weight\":10,\"cardType\":\"Prop\"},"
                + "{\"isIn\":true,\"identificationName\":\"Prop_Statue\",\"cardRarity\":\"Rare\",\"weight\":10,\"cardType\":\"Prop\"}]");
            Table("CardPerRarity", "[{\"rarity\":\"Common\",\"levelAmount\":3,\"maxStored\":20}]");
            Table("CardCommonParameter", "[{\"level\":2,\"amountToMerge\":4,\"costToMerge\":100,\"xpGiven\":10}]");
            Table("MissionTable", "[{\"missionId\":\"M_Upgrade\",\"tutoOrStart\":true,\"objective\":\"Upgrade\",\"maxObjective1\":1,\"coin\":50,\"xp\":20,\"timer\":60},"
                + "{\"missionId\":\"M_Acquire\",\"tutoOrStart\":true,\"objective\":\"AcquireCard\",\"maxObjective1\":3,\"timer\":60},"
                + "{\"missionId\":\"M_Lamp\",\"tutoOrStart\":true,\"objective\":\"Upgrade\",\"setSpecific\":\"Prop_Lamp\",\"timer\":60},"
                + "{\"missionId\":\"M_Tap\",\"objective\":\"Tap\",\"minObjective1\":2,\"maxObjective1\":5,\"roundObjective\":1,\"timer\":60}]");
            EngineLoop.ResourcesPath = Path.Combine(root, "Resources");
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
            MissionManager.Instance.Dispose();
            MissionManager.Instance.Load();
        }

        void Table(string name, string json) => File.WriteAllText(Path.Combine(root, "Resources", "JSONFiles", name + ".json"), json);

        // The mission manager keeps the tables it read for the whole session.
        static void ForgetMissionTables()
        {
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
            EngineLoop.ResourcesPath = null;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        static ulong[] Counters() => MissionManager.Instance.Missions.Select(m => m.objective.counter1).ToArray();

        [Fact]
        public void UpgradingACardCompletesTheUpgradeMissionAndClaimingItPaysTheRewardAndRefillsTheSlot()
        {
            OwnedCard bench = CardDatabase.GetCardByIdentificationName("Prop_Bench").EnsureCardOwnership();
            bench.amount = 4;

            Assert.True(bench.UpgradeCard());

            Mission mission = MissionManager.Instance.GetMission(0);
            Assert.Equal(MissionState.Resolved, mission.state);
            mission.GiveReward();
            Assert.Equal(1000UL - 100 + 50, Wallet.Instance.SoftCurrency);
            Assert.Equal(10 + 20, Account.Instance.PlayerXP);
            Assert.Equal("M_Tap", MissionManager.Instance.GetMission(0).missionId);
            Assert.Equal(MissionState.NotStarted, MissionManager.Instance.GetMission(0).state);
        }

        [Theory]
        [InlineData(ObjectiveEnum.Upgrade, "Prop_Lamp", 1UL, new ulong[] { 1, 0, 1 })]     // the lamp counts for the lamp mission too
        [InlineData(ObjectiveEnum.Upgrade, "Prop_Bench", 1UL, new ulong[] { 1, 0, 0 })]    // another card does not
        [InlineData(ObjectiveEnum.AcquireCard, "Prop_Bench", 2UL, new ulong[] { 0, 2, 0 })] // every copy acquired counts
        [InlineData(ObjectiveEnum.AcquireCard, "Prop_Nothing", 2UL, new ulong[] { 0, 0, 0 })] // a card out of the tables does not
        [InlineData(ObjectiveEnum.GatherCoins, "Prop_Bench", 5UL, new ulong[] { 0, 0, 0 })]  // no mission of that objective
        public void AnActionCountsOnlyForTheMissionsOfItsObjectiveAndCard(ObjectiveEnum objective, string card, ulong amount, ulong[] counters)
        {
            EventSystem.Dispatch(objective, amount, card);

            Assert.Equal(counters, Counters());
        }

        [Fact]
        public void ACompletedMissionCountsNoMoreAndProgressSurvivesARestart()
        {
            EventSystem.Dispatch(ObjectiveEnum.Upgrade, 1UL, "Prop_Lamp");
            EventSystem.Dispatch(ObjectiveEnum.Upgrade, 1UL, "Prop_Lamp");
            EventSystem.Dispatch(ObjectiveEnum.AcquireCard, 2UL, "Prop_Bench");

            EngineLoop.RunFrames(2);
            MissionManager.Instance.Dispose();
            MissionManager.Instance.Load();

            Assert.Equal(new ulong[] { 1, 2, 1 }, Counters());
            Assert.Equal(new[] { MissionState.Resolved, MissionState.NotStarted, MissionState.Resolved }, MissionManager.Instance.Missions.Select(m => m.state));
            EventSystem.Dispatch(ObjectiveEnum.AcquireCard, 1UL, "Prop_Bench");
            Assert.Equal(MissionState.Resolved, MissionManager.Instance.GetMission(1).state);
        }

        // A mission goal (left) against the action a player made (right); nothing in the game calls this yet.
        [Theory]
        [InlineData(MissionActionEnum.Upgrade, MissionGoalEnum.Any, "", MissionActionEnum.Upgrade, "Prop_Bench", true)]
        [InlineData(MissionActionEnum.Upgrade, MissionGoalEnum.Any, "", MissionActionEnum.Place, "Prop_Bench", false)]
        [InlineData(MissionActionEnum.Upgrade, MissionGoalEnum.Rare, "", MissionActionEnum.Upgrade, "Prop_Statue", true)]
        [InlineData(MissionActionEnum.Upgrade, MissionGoalEnum.Rare, "", MissionActionEnum.Upgrade, "Prop_Bench", false)]
        [InlineData(MissionActionEnum.Upgrade, MissionGoalEnum.Specific, "Prop_Lamp", MissionActionEnum.Upgrade, "Prop_Lamp", true)]
        [InlineData(MissionActionEnum.Upgrade, MissionGoalEnum.Specific, "Prop_Lamp", MissionActionEnum.Upgrade, "Prop_Bench", false)]
        [InlineData(MissionActionEnum.OpenPack, MissionGoalEnum.Rare, "", MissionActionEnum.OpenPack, "", false)] // packs: Any or Specific only
        public void ActionMatchesAGoalOfItsActionAndOfItsCardRarityOrName(MissionActionEnum goalAction, MissionGoalEnum goal, string goalCard, MissionActionEnum action, string card, bool matches)
        {
            var missionGoal = new MissionActionGoal(goalAction, goal, 1, goalCard);
            var done = new MissionActionGoal(action, goal == MissionGoalEnum.Any ? MissionGoalEnum.Specific : goal, 1, card);

            Assert.Equal(matches, missionGoal.CompareTo((object)done) == 0);
        }
    }
}
