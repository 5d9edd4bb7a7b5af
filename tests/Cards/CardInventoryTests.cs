using System;
using System.IO;
using System.Reflection;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Cards
{
    // The player's cards: copies come in from packs, pile up to the storage cap (the excess is paid in coins),
    // and enough copies plus coins upgrade a card. The shipped tables: commons have 5 levels, going to level 2
    // takes 2 copies and 100 coins, then 4, 8 and 16 copies; a common stores 50 spare copies and sells for 5 coins.
    // (A pack's cards joining the inventory and an upgrade saved: Cards/CardScreensTests.)
    public class CardInventoryTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests3-cards-" + Guid.NewGuid().ToString("N"));

        public CardInventoryTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            EngineLoop.PersistentDataPath = Path.Combine(root, "data");
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            PlayerLevel.LoadPlayerLevelDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            AchievementDatabase.InitializeAchievementDatabase();
            CardDatabase.InitializeDatabase();
            CardInventory.Instance.Dispose();
            CardInventory.Instance.Load();
        }

        public void Dispose()
        {
            // Opening a pack starts the back end save of the player, after a connection check: let it end.
            EngineLoop.RunFrames(5);
            CardInventory.Instance.Dispose();
            CardDatabase.Dispose();
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        static BaseCardData Bench => CardDatabase.GetCardByIdentificationName("Prop_Bench");

        // A pack of the given copies of the bench, opened the way the game grants single cards.
        static void OpenPackOf(int copies)
        {
            var pack = new CardPack();
            pack.AddCard(Bench, copies);
            pack.OpenPack(false);
        }

        [Theory]
        [InlineData(1, 1, 1000UL)]   // one copy short
        [InlineData(2, 1, 99UL)]     // copies enough, one coin short
        [InlineData(20, 5, 1000UL)]  // already at the last level
        public void UpgradeIsRefusedWithoutCopiesCoinsOrALevelLeftAndNothingIsTaken(int copies, int level, ulong coins)
        {
            Wallet.Instance.ConsumeSoftCurrency(1000 - coins);
            OpenPackOf(copies);
            OwnedCard bench = CardInventory.Instance.GetOwnedCardById("Prop_Bench");
            bench.Level = level;

            Assert.False(bench.UpgradeCard());

            Assert.Equal(level, bench.Level);
            Assert.Equal(copies, bench.amount);
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
            Assert.Equal(0, Account.Instance.PlayerXP);
        }

        [Fact]
        public void CopiesPastWhatTheCardCanStillUseArePaidInCoins()
        {
            // At level 1 the bench can use 2 + 4 + 8 + 16 copies for its upgrades plus 50 stored: 80.
            OpenPackOf(78);
            OpenPackOf(5);

            Assert.Equal(80, CardInventory.Instance.GetOwnedCardById("Prop_Bench").amount);
            Assert.Equal(1000UL + 3 * 5, Wallet.Instance.SoftCurrency);
        }

        [Fact]
        public void ACardAlreadyHeldIsNotAddedTwice()
        {
            OpenPackOf(2);
            int held = CardInventory.Instance.Cards.Count;

            CardInventory.Instance.AddCard(new OwnedCard(Bench, 7));

            Assert.Equal(held, CardInventory.Instance.Cards.Count);
            Assert.Equal(2, Bench.ownedCard.amount);
        }
    }
}
