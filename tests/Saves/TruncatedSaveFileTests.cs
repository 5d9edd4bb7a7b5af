using System.IO;
using System.Linq;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Saves
{
    // A save file cut short (the device died while writing it) is a corrupt file: the load takes it from the backup.
    public class TruncatedSaveFileTests
    {
        [Fact]
        public void TruncatedSaveIsRestoredFromTheBackupAfterAFailedRead()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("truncated-").FullName;
            SaveManager.isAllowedToSave = true;
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;
            SaveManager.StartSaveManager();
            new AccountSaveData { playerLevel = 7 }.Save();
            SaveManager.BackupGameSave();
            string file = Path.Combine(EngineLoop.PersistentDataPath, "SaveFolder", SaveManager.FILENAME_ACCOUNT);
            File.WriteAllBytes(file, File.ReadAllBytes(file).Take(40).ToArray());

            SaveManager.CalculateSaveGameChecksum();   // the start's first read of every file fails on it

            Assert.Equal(7, SaveData<Account, AccountSaveData>.LoadSaveData().playerLevel);
        }
    }
}
