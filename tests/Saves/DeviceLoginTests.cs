using System.IO;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Saves
{
    // The login of a player with no Facebook or gaming network: the device id, as every start makes it.
    public class DeviceLoginTests
    {
        readonly string dir = Directory.CreateTempSubdirectory("login-").FullName;

        public DeviceLoginTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = dir;
            SaveManager.StartSaveManager();
        }

        static string Login()
        {
            SocialPlatformsManager.Instance.LoginWithDeviceID();
            EngineLoop.RunFrames(100);
            return SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
        }

        // The upload stamps the save with the running version (a version after update 26); the restart that follows
        // logs in to the same player, who holds that save.
        [Fact]
        public void RestartAfterACloudUploadFindsTheSamePlayer()
        {
            string player = Login();
            GameVersionUtils.SetCurrentSaveGameValues();   // as the upload (DoServerSave) stamps the save

            Assert.Equal(player, Login());
            Assert.Single(Directory.GetFiles(Path.Combine(dir, "backend", "players")));
        }

        // A friend's park visited by friend code, without Facebook, has its gift chances.
        [Fact]
        public void FriendVisitGiftChancesAreLoadedWithoutFacebook()
        {
            Login();

            Assert.Equal(5, SocialPlatformsManager.Instance.visitCardChances.Length);
        }
    }
}
