using System.IO;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Hub
{
    // The park hub as a start that goes straight to it (or the way back from a park) finds the game: no park loaded,
    // so no card tables and no park simulation.
    public class ParkHubTests
    {
        public ParkHubTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("hub-").FullName;
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;
            SaveManager.isAllowedToSave = true;
            SaveManager.StartSaveManager();
            CardDatabase.Dispose();
            SimulationManager.Instance.Dispose();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            SocialPlatformsManager.Instance.PlayerBasicInfo = new PlayerBasicInfo();
        }

        [Fact]
        public void HubSetsUpWithNoParkLoaded()
        {
            new GameObject("ParkHub").AddComponent<ParkHub>().Start();

            Assert.True(Wallet.Instance.isLoaded);
        }

        [Fact]
        public void CoinChangeInTheHubIsSavedWithThePlayerInfo()
        {
            Wallet.Instance.Load();
            Wallet.Instance.AddSoftCurrency(5);
            EngineLoop.RunFrames(3);

            Assert.Equal(Wallet.Instance.SoftCurrency, SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>.LoadSaveData().GetCoins());
        }
    }
}
