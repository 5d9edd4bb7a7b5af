/*
 * Drives XP and level-ups on a fresh temporary save with the level table and account loaded. The
 * class registers itself for UIEvent, records the data of every AddLevelEvent in levelUps, and
 * unregisters in Dispose so later tests' events do not reach it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Economy
{
    // Player level and XP: the PlayerLevel table holds the total XP that reaches each level
    // (1: 0, 2: 100, 3: 250, ... 30: 23200), so level 1 spans 100 XP and level 2 spans 150; level 30 is the last.
    public class PlayerLevelTests : IEventObserver, IDisposable
    {
        /// <summary>
        /// Event payloads are kept in the order they arrive.
        /// </summary>
        readonly List<object> levelUps = new List<object>();

        public PlayerLevelTests()
        {
            EngineLoop.Reset();
            // A new temporary subdirectory per instance keeps each test's account save apart.
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("level-").FullName;
            SaveManager.StartSaveManager();
            PlayerLevel.LoadPlayerLevelDatabase();
            Account.Instance.LoadAccount();
            EventSystem.Register(this, typeof(UIEvent));
        }

        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (UIEvent.AddLevelEvent.Equals(gameEvent))
            {
                levelUps.Add(data);
            }
        }

        public void Dispose()
        {
            EventSystem.UnregisterFromAll(this);
        }

        [Fact]
        public void XpPastTheThresholdLevelsUpAndIsSaved()
        {
            Account.Instance.AddXP(130);
            EngineLoop.RunFrames(2);

            // Reloading the account before asserting shows the values were written to the save;
            // the two frames give that write time to run.
            Account.Instance.LoadAccount();
            Assert.Equal(2, Account.Instance.PlayerLevel);
            // 130 XP passes the 100 needed for level 2, leaving 30. Exactly one AddLevelEvent
            // arrives, and its data is 1.
            Assert.Equal(30, Account.Instance.PlayerXP);
            Assert.Equal(new object[] { 1 }, levelUps);
        }

        /// <summary>
        /// Traces: 99 stays at level 1. 100 reaches level 2 with 0 left. 260 reaches level 2 at 100
        /// and level 3 at 250, with 10 left. 30000 passes the 23200 total for level 30, the last
        /// level, with 6800 left.
        /// </summary>
        [Theory]
        [InlineData(99, 1, 99)]
        [InlineData(100, 2, 0)]
        [InlineData(260, 3, 10)]
        [InlineData(30000, 30, 6800)]
        public void XpCarriesOverLevelByLevelUpToTheLastLevel(int xp, int level, int xpLeft)
        {
            // The check is made before adding XP and must be true exactly when the row ends above
            // level 1.
            Assert.Equal(level > 1, Account.Instance.WillPlayerLevelUp(xp));

            Account.Instance.AddXP(xp);

            Assert.Equal(level, Account.Instance.PlayerLevel);
            Assert.Equal(xpLeft, Account.Instance.PlayerXP);
        }
    }
}
