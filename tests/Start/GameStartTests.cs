using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Start
{
    // The start-up flow, started as the start program does: a new player, then a second start in the same folder.
    public class GameStartTests
    {
        [Fact]
        public void NewPlayerGetsAFreshSaveAndASecondStartLoadsIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "park-start-" + Guid.NewGuid().ToString("N"));
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = dir;
            // The game's process-wide state as a new process holds it.
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;
            SaveManager.isAllowedToSave = true;
            ConnectionManager.checkingDone = true;

            GameStart.Launch();
            GameStart.Run(3000);

            Assert.Equal(SystemManager.SCENE_MAIN_PARK, GameStart.ReachedScene);
            foreach (string save in new[] { "Account.gd", "Wallet.gd", "Mission.gd" })
                Assert.True(File.Exists(Path.Combine(dir, "SaveFolder", save)), save);
            Assert.Equal(1, Account.Instance.PlayerLevel);
            List<ParkStartingResources> table = GameDataManager.GetListFromDatabase<ParkStartingResources>("GameStartResources", true, GameStatus.MainPark);
            Assert.Equal((ulong)table[0].softCurrency, Wallet.Instance.SoftCurrency);
            Assert.Equal((ulong)table[0].hardCurrency, Wallet.Instance.HardCurrency);

            Wallet.Instance.AddSoftCurrency(5);
            EngineLoop.RunFrames(2);
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll") + " 3000") { RedirectStandardOutput = true };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = dir;
            using (Process second = Process.Start(start))
            {
                string output = second.StandardOutput.ReadToEnd();
                second.WaitForExit();
                Assert.Contains("at the load of the scene " + SystemManager.SCENE_MAIN_PARK, output);
            }

            Wallet.Instance.Load();
            Assert.Equal((ulong)table[0].softCurrency + 5, Wallet.Instance.SoftCurrency);
            Assert.Single(Directory.GetFiles(Path.Combine(dir, "backend", "players")));
        }
    }
}
