/*
 * Tests how GameDataManager reads its JSON tables: the embedded ones, a downloaded copy when its
 * recorded version is newer, and the water park folder with a fallback to the main one. It also
 * checks what empty and absent tables give, and that absent ones raise a popup that quits the
 * game. Each test gets its own temporary folder as the persistent data path. The constructor and
 * Dispose reset the same static state, so no test sees another's saved files, versions or views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Data
{
    // The game's data tables read from Resources/JSONFiles (or a newer downloaded copy, or the water park's own folder).
    public class GameDataTableTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, because a new Guid is drawn each time; downloaded
        /// tables and saved versions written by one test are not read by another, and Dispose
        /// deletes it.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "tests2-data-" + Guid.NewGuid().ToString("N"));

        public GameDataTableTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = folder;
            // The private static save path is cleared through reflection before the manager
            // starts, so a value set during an earlier test is not carried over.
            typeof(GameDataManager).GetField("savePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameDataManager.StartGameDataManager();
        }

        public void Dispose()
        {
            // Every static that the constructor or a test changes is reset here, including the
            // downloaded version and the resources path, before the folder is deleted with its
            // contents.
            GameDataManager.ServerDbVersionLocal = null;
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            EngineLoop.ResourcesPath = null;
            typeof(GameDataManager).GetField("savePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EmbeddedTableIsReadIntoItsDataClassInOrder()
        {
            List<PlayerLevelData> levels = GameDataManager.GetListFromDatabase<PlayerLevelData>("PlayerLevel");

            Assert.Equal(new[] { 1, 2, 3 }, levels.GetRange(0, 3).ConvertAll(l => l.playerLevel));
            Assert.Equal(new[] { 0, 100, 250 }, levels.GetRange(0, 3).ConvertAll(l => l.xpNeeded));
            Assert.Equal(1000, GameDataManager.GetInstanceFromDatabase<ParkStartingResources>("GameStartResources").softCurrency);
        }

        [Theory]
        [InlineData("27.0", 999)] // newer than the embedded 26.0: the downloaded copy wins
        [InlineData("26.0", 100)] // not newer: the embedded table
        public void DownloadedTableIsUsedOnlyWhenNewerThanTheEmbeddedOne(string downloadedVersion, int level2Xp)
        {
            Settings.Instance.LoadSettings();
            // Saves a downloaded PlayerLevel copy in which level 2 needs 999 XP. With version
            // 27.0, which is greater than 26.0, row 1 reads 999; with 26.0, which is not newer,
            // row 1 keeps the embedded 100.
            GameDataManager.Save("[{\"playerLevel\":1,\"xpNeeded\":0},{\"playerLevel\":2,\"xpNeeded\":999}]", "PlayerLevel", false);
            GameDataManager.SetServerDbVersionLocal(new Version(downloadedVersion));

            Assert.Equal(level2Xp, GameDataManager.GetListFromDatabase<PlayerLevelData>("PlayerLevel")[1].xpNeeded);
        }

        // No water park table ships (JSONFilesWP): the folder is laid down here with one table of its own.
        [Fact]
        public void WaterParkReadsItsOwnFolderFirstAndFallsBackToTheMainTables()
        {
            string root = Path.Combine(folder, "Resources");
            Directory.CreateDirectory(Path.Combine(root, "JSONFilesWP"));
            Directory.CreateDirectory(Path.Combine(root, "JSONFiles"));
            File.WriteAllText(Path.Combine(root, "JSONFilesWP", "PlayerLevel.json"), "[{\"playerLevel\":1,\"xpNeeded\":7}]");
            // The shipped table is copied before ResourcesPath is repointed, because the source
            // path is built from the old value; after the next line the real resources are no
            // longer reached.
            File.Copy(Path.Combine(EngineLoop.ResourcesPath, "JSONFiles", "GameStartResources.json"), Path.Combine(root, "JSONFiles", "GameStartResources.json"));
            EngineLoop.ResourcesPath = root;

            // The water park's own PlayerLevel table, with 7 XP, is read instead of the main
            // table.
            Assert.Equal(7, GameDataManager.GetListFromDatabase<PlayerLevelData>("PlayerLevel", true, GameStatus.WaterPark)[0].xpNeeded);
            // The water park folder has no GameStartResources, so the read falls back to JSONFiles
            // and finds the copied table's 1000.
            Assert.Equal(1000, GameDataManager.GetInstanceFromDatabase<ParkStartingResources>("GameStartResources", GameStatus.WaterPark).softCurrency);
        }

        // The saved table of downloaded versions keeps each file's packet count beside its version.
        [Fact]
        public void SavedVersionTableKeepsThePacketCounts()
        {
            var downloaded = new VersionInfo();
            // PlayerLevel is saved at version 27 with 3 packets. A separate save data object then
            // loads it, and compiling that into a new VersionInfo must give back the 3.
            downloaded.Add("PlayerLevel", 27f, 3);
            new VersionInfoSaveData().Save(downloaded);
            var saved = new VersionInfoSaveData();
            saved.Load();

            var loaded = new VersionInfo();
            loaded.CompileLoadedData(saved);
            Assert.Equal(3, loaded.FilePackets["PlayerLevel"]);
        }

        [Fact]
        public void EmptyTableGivesAnEmptyListAndNoInstance()
        {
            // The shipped love-bird shop table has no rows.
            Assert.Empty(GameDataManager.GetListFromDatabase<LoveBirdShopData>("LoveBirdShop"));
            Assert.Null(GameDataManager.GetInstanceFromDatabase<LoveBirdShopData>("LoveBirdShop"));
        }

        // The error popup the game brings up; it keeps what it was handed.
        class ErrorPopup : BaseView { public object shown; public override void UpdateView(object data) => shown = data; }

        [Fact]
        public void MissingTableShowsTheErrorPopupThatClosesTheGame()
        {
            // The popup is registered as a prefab under the error popup's id, so the view manager
            // has a view to open when a table read fails.
            var prefab = new GameObject("ErrorPopup");
            prefab.AddComponent<ErrorPopup>();
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            registrar.views.Add(new ViewRegistration { id = (int)ViewEnum.CURRENT_VIEW_ERROR_POPUP, prefab = prefab });
            ViewManager.Instance.RegisterViews(registrar);

            Assert.Null(GameDataManager.GetListFromDatabase<PlayerLevelData>("NoSuchTable"));

            var popup = ViewManager.Instance.GetActiveView<ErrorPopup>(ViewEnum.CURRENT_VIEW_ERROR_POPUP);
            var dialog = Assert.IsType<GameDialog>(popup.shown);
            // Pressing the accept button runs the dialog's callback with its own data, and that
            // callback must ask the engine to quit.
            dialog.acceptButtonCallback(dialog.acceptButtonCallbackData);
            Assert.True(EngineLoop.QuitRequested);
        }
    }
}
