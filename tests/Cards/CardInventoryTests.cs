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
    // The player's cards: copies come in from packs, pile up to the storage cap (the excess is paid
    // in coins), and enough copies plus coins upgrade a card. The tables (laid down here; the shipped
    // ones are empty): commons have 3 levels, going to level 2 takes 4 copies and 100 coins and gives
    // 10 XP, going to level 3 takes 8 copies and 300 coins; a common stores 20 spare copies.
    public class CardInventoryTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests3-cards-" + Guid.NewGuid().ToString("N"));

        public CardInventoryTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            ShippedResources.CopyTo(Path.Combine(root, "Resources"));
            Table("Prop", "[{\"isIn\":true,\"identificationName\":\"Prop_Bench\",\"levelUnlock\":1,\"cardRarity\":\"Common\",\"weight\":10,\"cardType\":\"Prop\"}]");
            Table("BYOCoaster", "[]");   // no coaster cards, which every player is given
            Table("CardPerRarity", "[{\"rarity\":\"Common\",\"levelAmount\":3,\"goldValue\":5,\"maxStored\":20}]");
            Table("CardCommonParameter", "[{\"level\":2,\"amountToMerge\":4,\"costToMerge\":100,\"xpGiven\":10},{\"level\":3,\"amountToMerge\":8,\"costToMerge\":300,\"xpGiven\":20}]");
            EngineLoop.ResourcesPath = Path.Combine(root, "Resources");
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

        void Table(string name, string json) => File.WriteAllText(Path.Combine(root, "Resources", "JSONFiles", name + ".json"), json);

        public void Dispose()
        {
            // Opening a pack starts the back end save of the player, after a connection check: let it end.
            EngineLoop.RunFrames(5);
            CardInventory.Instance.Dispose();
            CardDatabase.Dispose();
            EngineLoop.ResourcesPath = null;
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

        // The game starts again: the inventory is read back from its save.
        static OwnedCard Reload()
        {
            EngineLoop.RunFrames(2);
            CardInventory.Instance.Dispose();
            CardDatabase.InitializeDatabase();
            CardInventory.Instance.Load();
            return CardInventory.Instance.GetOwnedCardById("Prop_Bench");
        }

        [Fact]
        public void PackCardsJoinTheInventoryAnUpgradeSpendsCopiesAndCoinsAndAllIsSaved()
        {
            Assert.Null(CardInventory.Instance.GetOwnedCardById("Prop_Bench"));
            OpenPackOf(2);
            OpenPackOf(3);
            OwnedCard bench = CardInventory.Instance.GetOwnedCardById("Prop_Bench");
            Assert.Equal(5, bench.amount);
            Assert.Single(CardInventory.Instance.Cards);

            Assert.True(bench.UpgradeCard());

            Assert.Equal(2, bench.Level);
            Assert.Equal(1, bench.amount);
            Assert.Equal(900UL, Wallet.Instance.SoftCurrency);
            Assert.Equal(10, Account.Instance.PlayerXP);
            OwnedCard reloaded = Reload();
            Assert.Equal(2, reloaded.Level);
            Assert.Equal(1, reloaded.amount);
        }

        [Theory]
        [InlineData(3, 1, 1000UL)]   // one copy short
        [InlineData(4, 1, 99UL)]     // copies enough, one coin short
        [InlineData(20, 3, 1000UL)]  // already at the last level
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
            // At level 1 the bench can use 4 + 8 copies for its upgrades plus 20 stored: 32.
            OpenPackOf(30);
            OpenPackOf(5);

            Assert.Equal(32, CardInventory.Instance.GetOwnedCardById("Prop_Bench").amount);
            Assert.Equal(1000UL + 3 * 5, Wallet.Instance.SoftCurrency);
        }

        [Fact]
        public void ACardAlreadyHeldIsNotAddedTwice()
        {
            OpenPackOf(2);

            CardInventory.Instance.AddCard(new OwnedCard(Bench, 7));

            Assert.Single(CardInventory.Instance.Cards);
            Assert.Equal(2, Bench.ownedCard.amount);
        }
    }
}
