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
    // The start program: a new player enters the main park, then a second start in the same folder loads the player and
    // the park.
    public class GameStartTests
    {
        [Fact]
        public void NewPlayerEntersTheParkAndASecondStartLoadsIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "park-start-" + Guid.NewGuid().ToString("N"));
            List<ParkStartingResources> table = GameDataManager.GetListFromDatabase<ParkStartingResources>("GameStartResources", true, GameStatus.MainPark);

            string first = StartProgram(dir);
            Assert.Contains("scene " + SystemManager.SCENE_MAIN_PARK + ", park entered: True", first);
            Assert.EndsWith("coins: " + table[0].softCurrency, first);
            foreach (string save in new[] { "Account.gd", "Wallet.gd", "Mission.gd", "Park.gd" })
                Assert.True(File.Exists(Path.Combine(dir, "SaveFolder", save)), save);

            // Coins laid down in the player's save between the two starts, its checksum recorded as the game records it
            // after each save (a local save that doesn't hash to it is not trusted, and the server's is loaded): the
            // second start loads that save.
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = dir;
            SaveManager.StartSaveManager();
            SaveManager.isAllowedToSave = true;
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            Wallet.Instance.AddSoftCurrency(5, false);
            EngineLoop.RunFrames(2);
            SocialPlatformsManager.Instance.OnPlayerChecksumChanged(SaveManager.CalculateSaveGameChecksum());
            string second = StartProgram(dir);
            Assert.Contains("scene " + SystemManager.SCENE_MAIN_PARK + ", park entered: True", second);
            Assert.EndsWith("coins: " + (table[0].softCurrency + 5), second);
            Assert.Single(Directory.GetFiles(Path.Combine(dir, "backend", "players")));
        }

        // The start program, in a process of its own (a new process's state), for the player of that folder.
        static string StartProgram(string dir)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll") + " 3000") { RedirectStandardOutput = true };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = dir;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }
    }
}
