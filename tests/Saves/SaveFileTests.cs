/*
 * Writes and reads the account save through SaveManager, checking every form a stored save may
 * take. xUnit builds a new instance for each test, so every test gets its own temporary save
 * folder. Store puts raw text into the account file, Gzip makes the compressed base64 form, and
 * Load reads the file back through SaveData. Loaded saves are compared through their JsonUtility
 * text. The last test covers how SaveFileUtils cuts a cloud copy into packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Saves
{
    // The game's save files: the JSON of a save-data class, gzip+base64, in persistentDataPath/SaveFolder.
    public class SaveFileTests
    {
        public SaveFileTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("saves-").FullName;
            SaveManager.isAllowedToSave = true;
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;   // saves are dropped while visiting a friend
            // Starts only after the folder, the save permission and the game status are set, since
            // it takes them as they stand at this point.
            SaveManager.StartSaveManager();
        }

        static AccountSaveData Sample()
        {
            // scenarioResults is filled by a collection initializer, which adds 2 and -1 to the
            // list the class already holds.
            return new AccountSaveData { playerLevel = 7, playerExperience = 42, currentSeason = "Winter", scenarioResults = { 2, -1 } };
        }

        static AccountSaveData Load()
        {
            return SaveData<Account, AccountSaveData>.LoadSaveData();
        }

        // Puts a stored string in the save file as it is (as the cloud download does).
        static void Store(string content)
        {
            // Only the account file is replaced, under the key FILENAME_ACCOUNT.
            SaveManager.ReplaceAllLocalSaves(new Dictionary<string, string> { { SaveManager.FILENAME_ACCOUNT, content } });
        }

        static string Gzip(string text)
        {
            var bytes = new MemoryStream();
            // The using block disposes the GZipStream before ToArray. That writes the end of the
            // compressed data, which would be missing if the bytes were read inside the block.
            using (var gzip = new GZipStream(bytes, CompressionMode.Compress))
            {
                gzip.Write(Encoding.UTF8.GetBytes(text));
            }
            return Convert.ToBase64String(bytes.ToArray());
        }

        [Fact]
        public void SavedFileReadsBackEqual()
        {
            AccountSaveData saved = Sample();
            saved.Save();

            // The save class is compared by its JSON text because the test has no other equality
            // for it.
            Assert.Equal(JsonUtility.ToJson(saved), JsonUtility.ToJson(Load()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StoredSaveLoadsCompressedOrPlain(bool compressed)
        {
            string json = JsonUtility.ToJson(Sample());
            Store(compressed ? Gzip(json) : json);

            Assert.Equal(json, JsonUtility.ToJson(Load()));
        }

        [Fact]
        public void MissingOrEmptySaveLoadsAsNone()
        {
            // With no file yet the load gives null, and an empty stored string gives null too.
            Assert.Null(Load());
            Store(string.Empty);
            Assert.Null(Load());
        }

        [Theory]
        [InlineData(true, 7)]
        [InlineData(false, 0)]
        public void CorruptedSaveIsRestoredFromTheBackupElseStartsAnew(bool backedUp, int level)
        {
            Sample().Save();
            if (backedUp)
            {
                SaveManager.BackupGameSave();
            }
            // Text that is not valid JSON stands in the file, on top of any backup that was taken.
            Store("{ not json");

            // With the backup the level-7 sample comes back; without one a new account at level 0
            // is created. The second load must give the same level, so the recovery stays in
            // place.
            Assert.Equal(level, Load().playerLevel);
            Assert.Equal(level, Load().playerLevel);
        }

        [Fact]
        public void NothingIsWrittenWhileSavingIsNotAllowed()
        {
            SaveManager.isAllowedToSave = false;
            Sample().Save();
            // The flag is set back at once, so only the one Save above runs while saving is off.
            SaveManager.isAllowedToSave = true;

            Assert.Null(Load());
        }

        // The cloud copy of a save is cut into numbered packages; the first carries their count.
        [Fact]
        public void CloudCopyIsCutIntoNumberedPackagesUpToTheLimit()
        {
            var packages = new Dictionary<string, string>();
            // 25 characters with a package size of 10 give 3 packages: 10, 10 and 5 characters.
            // The first package is also prefixed with the count, giving "3" followed by ten x.
            int count = SaveFileUtils.AddPackagesToDictionary(packages, new StringBuilder("Park.gd"), new StringBuilder(new string('x', 25)), 10, true, 10);

            Assert.Equal(3, count);
            Assert.Equal(new[] { "Park.gd0", "Park.gd1", "Park.gd2" }, packages.Keys);
            Assert.Equal("3" + new string('x', 10), packages["Park.gd0"]);
            Assert.Equal(new string('x', 5), packages["Park.gd2"]);

            packages.Clear();
            // With 100 characters the count reaches the limit of 10, the call returns 10, and no
            // packages are added.
            Assert.Equal(10, SaveFileUtils.AddPackagesToDictionary(packages, new StringBuilder("Park.gd"), new StringBuilder(new string('x', 100)), 10, true, 10));
            Assert.Empty(packages);
        }
    }
}
