using System;
using System.Collections.Generic;
using System.IO;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using PlayFab;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Simulation
{
    // Ride breakdowns: a ride's durability (time its full storage holds before it breaks) and the
    // maintenance booth that lengthens it for the rides in its range.
    public class RideMaintenanceTests : IDisposable
    {
        readonly string folder = Directory.CreateTempSubdirectory("tests5-maintenance-").FullName;
        readonly GameStatus gameStatus = SystemManager.Instance.CurrentGameStatus;

        public RideMaintenanceTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;   // no scenario or friend visit in play
            EngineLoop.PersistentDataPath = folder;
            ConnectionManager.checkingDone = true;   // a check cut short by an earlier test's end would hold the clock back
            SaveManager.StartSaveManager();
            Account.Instance.LoadAccount();
        }

        public void Dispose()
        {
            SystemManager.Instance.CurrentGameStatus = gameStatus;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(folder, true);
        }

        static ParkEntity Placed(BaseCardData card) =>
            ParkEntity.LoadAbstractParkEntity(new ParkEntitySaveData { isOpen = true, identificationName = card.identificationName }, card, null);

        [Fact]
        public void MaintenanceBoothAddsItsBonusToRidesInRangeUntilCutOffFromTheEntrance()
        {
            ParkEntity ride = Placed(new RideData { identificationName = "Flat_Test", cardType = CardTypeEnum.FlatRide, durability = new[] { 60, 80 } });
            ParkEntity booth = Placed(new MaintenanceData { identificationName = "Maintenance_Test", cardType = CardTypeEnum.Shop, durabilityBonus = new[] { 30, 45 } });
            var boothInfluence = booth.construction.GetBrick<InfluenceBrick>();
            var breakable = ride.construction.GetBrick<BreakableBrick>();

            boothInfluence.UpdateListOfMechanicallyEnhancedEntities(new List<ParkEntity> { ride });
            Assert.True(breakable.GetDurabilityWithBonus(out int withBooth));
            Assert.Equal(90, withBooth);   // level 1: 60 + 30

            booth.ConnectedToEntrance = false;
            boothInfluence.UpdateListOfMechanicallyEnhancedEntities(new List<ParkEntity> { ride });
            Assert.True(breakable.GetDurabilityWithBonus(out int without));
            Assert.Equal(60, without);
        }

        [Theory]
        [InlineData(0, true)]    // full for 120 minutes, durability 60: broken
        [InlineData(90, false)]  // a maintenance booth's bonus of 90 keeps it running
        public void RideLeftFullLongerThanItsDurabilityIsFoundBrokenWhenTheParkLoads(int savedBoothBonus, bool broken)
        {
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "tests5-rides", CreateAccount = true }, r => { }, e => { });
            TimeManager.Instance.ForceRequestDateTime();   // the clock asks the back end for the time again, as on resume
            for (int frame = 0; frame < 20 && TimeManager.Instance.GetDateTime() == null; frame++) EngineLoop.Step();
            DateTime now = TimeManager.Instance.GetDateTime().Value;
            var ride = new RideData { identificationName = "Flat_Test", cardType = CardTypeEnum.FlatRide, durability = new[] { 60 }, storage = new[] { 300 } };
            var save = new ParkEntitySaveData
            {
                isOpen = true, identificationName = ride.identificationName, currentPrice = 5, durabilityBonus = savedBoothBonus,
                cashFlowPresimulation = 60,   // 300 a full storage: full 5 hours after the last collect
                lastCashCollectDateTimeString = JsonUtilityX.DateTime2String(now.AddHours(-7)),
            };

            ParkEntity entity = ParkEntity.LoadAbstractParkEntity(save, ride, null);

            Assert.Equal(broken, entity.construction.GetBrick<BreakableBrick>().IsBroken);
        }
    }
}
