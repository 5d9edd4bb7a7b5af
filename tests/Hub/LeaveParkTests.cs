using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Hub
{
    // Leaving the main park for the hub (MainHudBottomIcons' hub button): the park's systems are disposed, the park
    // cleaned, and the hub's scene loads.
    public class LeaveParkTests : IDisposable
    {
        readonly string root = Directory.CreateTempSubdirectory("leave-").FullName;
        readonly World world;

        public LeaveParkTests()
        {
            EngineLoop.Reset();
            ShippedResources.CopyTo(root);
            File.WriteAllText(Path.Combine(root, "JSONFiles", "PeepGeneration.json"), "[{}]");   // the peep spawner's settings
            EngineLoop.ResourcesPath = root;
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;   // the park wakes without its seasonal scene
            SaveManager.isAllowedToSave = true;
            SaveManager.StartSaveManager();
            LandmarkDatabase.InitializeDatabase();
            Account.Instance.LoadAccount();
            Account.Instance.PlayerLevel = 10;   // past every landmark's unlock level
            ParkManager.currentParkManager = null;
            typeof(ParkManager).GetMethod("CreateParkManager", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var go = new GameObject("Park");
            go.SetActive(false);
            var park = go.AddComponent<Park>();
            typeof(Park).GetField("parkEntrance", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(park, go.AddComponent<ParkEntrance>());
            typeof(Park).GetField("cinemascopeAnimator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(park, new GameObject("Cinemascope").AddComponent<Animator>());
            go.SetActive(true);
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            AchievementManager.Instance.Load();
            LandmarksManager.Instance.Load();
            world = ParkManager.currentParkManager.GetWorld();
            world.InitializeParkTilesAndProps();
            world.LoadWorld();
        }

        public void Dispose()
        {
            EngineLoop.ResourcesPath = null;
            EngineLoop.PersistentDataPath = null;
        }

        [Fact]
        public void LeavingReachesTheHubWithoutBuildingTheLandmarkMarkers()
        {
            ParkManager.currentParkManager.GoToParkHub();

            Assert.Equal(GameStatus.ParkHub, SystemManager.Instance.CurrentGameStatus);
            Assert.False(LandmarksIconMarkerManager.IsActive());
        }

        [Fact]
        public void WorldSaveQueuedWhenLeavingIsWritten()
        {
            world.SaveWorld();
            ParkManager.currentParkManager.GoToParkHub();
            EngineLoop.RunFrames(2);

            Assert.NotNull(SaveData<World, WorldSaveData>.LoadSaveData());
        }

        [Fact]
        public void PeepsStopWhenTheParkIsCleaned()
        {
            var peep = new GameObject("peep", typeof(GuestPeepComponent));
            peep.transform.SetParent(GameObject.Find("peepContainer").transform, false);

            ParkManager.currentParkManager.GoToParkHub();

            Assert.False(peep.GetComponent<GuestPeepComponent>().isActiveAndEnabled);
        }
    }
}
