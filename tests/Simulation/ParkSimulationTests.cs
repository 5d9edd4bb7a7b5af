using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Simulation
{
    // The park simulation: park value, the entrance's default price (a root of the park value) and the
    // visitors' bonus or penalty for the price the player asks, from the shipped DefaultPrice (root 2, at most 500) and
    // EntrancePriceBonus tables (ratio ceilings -0.5, -0.1, 0.1, 0.5, 1, then any: very cheap to too expensive).
    public class ParkSimulationTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests5-sim-" + Guid.NewGuid().ToString("N"));
        readonly GameStatus gameStatus = SystemManager.Instance.CurrentGameStatus;
        readonly Park park;

        public ParkSimulationTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;   // no expansions, medals or scenario in play
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SaveManager.StartSaveManager();
            CardDatabase.InitializeDatabase();   // the card tables loaded and the coaster cards' stats computed, as the park's load does
            CoasterDatabase.InitializeDatabase();
            BaseCoasterData.ComputeAllCoasterStats();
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

        public void Dispose()
        {
            SystemManager.Instance.CurrentGameStatus = gameStatus;
            SimulationManager.Instance.Dispose();
            CardInventory.Instance.totalPlacingCostInTheBox = 0;
            ParkManager.SetPark(null);
            ParkManager.currentParkManager = null;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        [Fact]
        public void PresimOfAParkNotYetBuiltInGivesNeutralSatisfactionAndVisitorsFromCapacityAndPriceAndIsSaved()
        {
            park.ParkStatistics.currentParkCapacity = 200;
            park.GetParkEntrance().SetCurrentPrice(2);   // twice the default price of an empty park: very expensive

            SimulationManager.Instance.StartSimulation();
            EngineLoop.RunFrames(2);

            Assert.Equal(50f, SimulationManager.Instance.GetPeepsSatisfaction());
            Assert.Equal(40, SimulationManager.Instance.GetPeepsInThePark());   // 200 * 50% * 0.4
            Assert.Equal(200, SimulationManager.Instance.ParkCapacity);
            SimulationManager.Instance.Dispose();
            SimulationManager.Instance.Initialize();
            Assert.Equal(40, SimulationManager.Instance.GetPeepsInThePark());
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
        [InlineData(50, EntrancePriceBonusTypeEnum.VeryCheap)]     // -50% is on the first row's ceiling
        [InlineData(51, EntrancePriceBonusTypeEnum.Cheap)]
        [InlineData(110, EntrancePriceBonusTypeEnum.GoodValue)]
        [InlineData(111, EntrancePriceBonusTypeEnum.Expensive)]
        [InlineData(201, EntrancePriceBonusTypeEnum.TooExpensive)] // past a doubled price: the last row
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

        [Fact]
        public void AFlatRideConnectedToTheEntranceAndCutOffAgainStillCountsOnceInTheDecorationAverage()
        {
            var ride = new RideData { identificationName = "Flat_Test", cardType = CardTypeEnum.FlatRide };
            ParkEntity entity = ParkEntity.LoadAbstractParkEntity(new ParkEntitySaveData { isOpen = true, identificationName = ride.identificationName }, ride, null);
            park.AddEntityFromSavedData(entity);

            foreach (bool connected in new[] { true, false })   // as ParkEntity tells of a change in its path to the entrance
            {
                entity.ConnectedToEntrance = connected;
                EventSystem.Dispatch(InfluenceSystemEvent.EntityConnectionToEntranceChangedStatus, new InfluenceSystemEventCommandStruct { parkEntity = entity });
            }

            Assert.Equal(1, park.ParkStatistics.influencableRideCount);
        }
    }
}
