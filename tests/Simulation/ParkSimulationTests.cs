using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Simulation
{
    // The park simulation: park value, the entrance's default price (a root of the park value) and the
    // visitors' bonus or penalty for the price the player asks, from the DefaultPrice and EntrancePriceBonus tables.
    public class ParkSimulationTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests5-sim-" + Guid.NewGuid().ToString("N"));
        readonly GameStatus gameStatus = SystemManager.Instance.CurrentGameStatus;
        readonly Park park;

        public ParkSimulationTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;   // no expansions, medals or scenario in play
            ShippedResources.CopyTo(root);
            Table("DefaultPrice", "[{\"rootValue\":2,\"startingPrice\":5,\"maxBasePrice\":500}]");
            Table("EntrancePriceBonus", "[{\"state\":2,\"parkPriceRatioTresholdMax\":-0.2,\"entrancePriceBonus\":1.5},"   // Cheap
                + "{\"state\":3,\"parkPriceRatioTresholdMax\":0.2,\"entrancePriceBonus\":1},"                           // GoodValue
                + "{\"state\":4,\"parkPriceRatioTresholdMax\":1,\"entrancePriceBonus\":0.5}]");                        // Expensive
            Table("NeedThreshold", "[{\"food\":40,\"hygiene\":40}]");
            foreach (string t in new[] { "GeneralPeepStats", "PeepSatisfactionWeightData", "PeepGeneration" }) Table(t, "[{}]");
            Table("AdjustmentValues", "[{},{},{},{}]");   // presim weights, all 0: one row per building kind, bonus, ride type
            Table("BonusValues", "[{},{},{},{},{},{},{}]");
            Table("InitialValue", "[{},{}]");
            Table("BYOCoaster", "[]");   // no coasters: their stats are not computed here
            EngineLoop.ResourcesPath = root;
            CardDatabase.InitializeDatabase();
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SaveManager.StartSaveManager();
            DefaultProfilesDistribution.Initialize();
            SimulationParameters.Initialize();
            Account.Instance.LoadAccount();

            ParkManager.currentParkManager = null;
            typeof(ParkManager).GetMethod("CreateParkManager", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // The park object as the scene wires it: its entrance and cinemascope animator set before it wakes.
            var go = new GameObject("Park");
            go.SetActive(false);
            park = go.AddComponent<Park>();
            typeof(Park).GetField("parkEntrance", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(park, go.AddComponent<ParkEntrance>());
            typeof(Park).GetField("cinemascopeAnimator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(park, new GameObject("Cinemascope").AddComponent<Animator>());
            go.SetActive(true);
            park.InitialzeParkStatisticsCalculator();
            SimulationManager.Instance.Dispose();
            SimulationManager.Instance.Initialize();
        }

        void Table(string name, string json) => File.WriteAllText(Path.Combine(root, "JSONFiles", name + ".json"), json);

        public void Dispose()
        {
            SystemManager.Instance.CurrentGameStatus = gameStatus;
            SimulationManager.Instance.Dispose();
            CardInventory.Instance.totalPlacingCostInTheBox = 0;
            ParkManager.SetPark(null);
            ParkManager.currentParkManager = null;
            EngineLoop.ResourcesPath = null;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        [Fact]
        public void ParkValueSetsTheEntrancePriceAndTheAskedPriceGetsItsBonus()
        {
            CardInventory.Instance.totalPlacingCostInTheBox = 10000;   // cards bought, still in the box
            park.GetParkEntrance().SetCurrentPrice(150);

            SimulationManager.Instance.RunSimulationCalculations();

            Assert.Equal(10000UL, SimulationManager.Instance.ParkValue);
            Assert.Equal(100f, SimulationManager.Instance.ParkEntranceDefaultPrice);   // square root
            Assert.Equal(EntrancePriceBonusTypeEnum.Expensive, SimulationManager.Instance.GetEntrancePriceBonusStatus());
            Assert.Equal(0.5f, SimulationManager.Instance.GetEntrancePriceBonusValue());
        }

        [Fact]
        public void PresimOfAParkNotYetBuiltInGivesNeutralSatisfactionAndVisitorsFromCapacityAndPriceAndIsSaved()
        {
            park.ParkStatistics.currentParkCapacity = 200;
            park.GetParkEntrance().SetCurrentPrice(2);   // twice the default price of an empty park: Expensive

            SimulationManager.Instance.StartSimulation();
            EngineLoop.RunFrames(2);

            Assert.Equal(50f, SimulationManager.Instance.GetPeepsSatisfaction());
            Assert.Equal(50, SimulationManager.Instance.GetPeepsInThePark());   // 200 * 50% * 0.5
            Assert.Equal(200, SimulationManager.Instance.ParkCapacity);
            SimulationManager.Instance.Dispose();
            SimulationManager.Instance.Initialize();
            Assert.Equal(50, SimulationManager.Instance.GetPeepsInThePark());
            Assert.Equal(200, SimulationManager.Instance.ParkCapacity);
        }

        [Theory]
        [InlineData(0UL, 1f)]            // an empty park's value floors at 1, and so does the price
        [InlineData(100000000UL, 500f)]  // the root (10000) capped at maxBasePrice
        public void DefaultEntrancePriceIsTheRootOfParkValueKeptBetweenOneAndMaxBasePrice(ulong boxedValue, float price)
        {
            CardInventory.Instance.totalPlacingCostInTheBox = boxedValue;

            SimulationManager.Instance.RunSimulationCalculations();

            Assert.Equal(price, SimulationManager.Instance.ParkEntranceDefaultPrice);
        }

        [Theory]
        [InlineData(80, EntrancePriceBonusTypeEnum.Cheap)]       // -20% is on the first row's ceiling
        [InlineData(81, EntrancePriceBonusTypeEnum.GoodValue)]
        [InlineData(120, EntrancePriceBonusTypeEnum.GoodValue)]
        [InlineData(121, EntrancePriceBonusTypeEnum.Expensive)]
        [InlineData(500, EntrancePriceBonusTypeEnum.Expensive)]  // past every ceiling: the last row
        public void AskedPriceGetsTheFirstBonusRowWhoseRatioCeilingItDoesNotPass(int price, EntrancePriceBonusTypeEnum status)
        {
            CardInventory.Instance.totalPlacingCostInTheBox = 10000;   // default price 100
            SimulationManager.Instance.RunSimulationCalculations();

            Assert.Equal(status, SimulationManager.Instance.GetEntrancePriceBonusStatus(price));
        }

        [Theory]
        [InlineData(10000UL, 12, 1300)]  // 100 + price 100 * capacity 12 * time to fill 1
        [InlineData(4225UL, 13, 900)]    // 100 + 65 * 13 = 845, to the nearest hundred
        [InlineData(4225UL, 15, 1100)]   // 100 + 975 rounded up
        public void EntranceStorageGrowsWithPriceAndLastPresimCapacityInHundreds(ulong boxedValue, int capacity, int storage)
        {
            CardInventory.Instance.totalPlacingCostInTheBox = boxedValue;
            park.ParkStatistics.currentParkCapacity = capacity;
            SimulationManager.Instance.StartSimulation();   // the presim records the capacity
            Assert.Equal(100, SimulationManager.Instance.ParkEntranceStorage);

            SimulationManager.Instance.StartSimulation();

            Assert.Equal(storage, SimulationManager.Instance.ParkEntranceStorage);
            Assert.Equal(storage * 0.25f, SimulationManager.Instance.ParkEntranceStorageToCollect);   // ParkEntranceIconMarkerCollectAmount 25%
        }
    }
}
