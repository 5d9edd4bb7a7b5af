/*
 * Checks localization, pack opening and shop purchases against the shipped tables. Each test
 * instance gets its own temporary save folder. The constructor loads the save manager, databases
 * and player singletons in a fixed order, and Dispose lets pending writes run, clears static state
 * and deletes the folder. Owned sums every owned copy, so tests compare it before and after an
 * action.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Data
{
    // Jobs on the shipped tables alone: the language setting, a pack opened from CardPackData, the shop's packs bought
    // for coins and for tickets (ShopPack, priced and filled as the shop's confirm button does).
    public class ShippedTablesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test case, so each case gets a unique folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "shipped-" + Guid.NewGuid().ToString("N"));

        public ShippedTablesTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = dir;
            // This static lock is cleared here and again in Dispose, so a value left by another
            // test does not carry over.
            MainHUDView.triggerOpenPackCeremonyLock = false;
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            // This static field is nulled so a value set during an earlier test does not carry
            // into this one.
            typeof(CardPack).GetField("rarityMultipliersWithoutLevelScaling", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The save manager is started before anything loads. Wallet and CardInventory are
            // disposed and loaded again, so they read this test's folder instead of keeping the
            // last test's state.
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            PlayerLevel.LoadPlayerLevelDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            AchievementDatabase.InitializeAchievementDatabase();
            CardDatabase.InitializeDatabase();
            CardPack.LoadCardPackDatabase();
            CardInventory.Instance.Dispose();
            CardInventory.Instance.Load();
        }

        public void Dispose()
        {
            // These frames let pending writes finish before the folder is deleted.
            EngineLoop.RunFrames(5);
            MainHUDView.triggerOpenPackCeremonyLock = false;   // the pack ceremony, not shown here, would release it
            // Localization's static instance is nulled so the next test does not start in French.
            typeof(Localization).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Shop.Instance.Dispose();
            CardInventory.Instance.Dispose();
            CardDatabase.Dispose();
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Cards with a null ownedCard add nothing. A card owned in several copies adds its whole
        /// amount.
        /// </summary>
        static int Owned() => CardDatabase.AllCardDatabase.Where(c => c.ownedCard != null).Sum(c => c.ownedCard.amount);

        [Fact]
        public void ChoosingFrenchShowsItsTextAndKeepsEnglishWhereARowIsMissing()
        {
            // ChangeLanguage is a coroutine, so it is run through CoroutineRunner and given five
            // frames to finish before isLoadingLanguage is checked.
            CoroutineRunner.RunCoroutine(Localization.Instance.ChangeLanguage(Localization.Language.French));
            EngineLoop.RunFrames(5);

            Assert.False(Localization.Instance.isLoadingLanguage);
            Assert.Equal("Erreur", Localization.Instance.GetLocalizedString("generic__error"));
            // This key has no French text, so the English row is returned.
            Assert.Equal("The game data could not be read.", Localization.Instance.GetLocalizedString("error_database_problem"));
        }

        [Fact]
        public void WelcomePackOpensToItsTotalOfCards()
        {
            int owned = Owned();   // the coaster cards that every player is given
            var pack = new CardPack();
            pack.Generate(CardPack.GetCardPackOfPackId("CardPack_Welcome"));
            pack.OpenPack(true);

            Assert.Equal(CardPack.GetCardPackOfPackId("CardPack_Welcome").total, pack.GetTotalCards());
            // Every card in the pack raises Owned, including copies of cards the player already
            // held.
            Assert.Equal(owned + pack.GetTotalCards(), Owned());
        }

        [Theory]
        [InlineData("CardPack_01")]   // priced in coins
        [InlineData("CardPack_02")]   // priced in tickets
        public void ShopPackIsPaidInItsCurrencyAndGivesItsCards(string id)
        {
            // The 100000 coins and 100 tickets cover the price of either row, whichever currency
            // it uses.
            Shop.Instance.Initialize();
            Wallet.Instance.AddSoftCurrency(100000);
            Wallet.Instance.AddHardCurrency(100);
            ShopPack shopPack = Shop.GetShopPackOfId(id);
            // The balance is read in the pack's own price type, so one assertion serves both rows.
            ulong currency = Wallet.Instance.GetCurrencyOfType(shopPack.priceType);
            int owned = Owned();
            var button = new GameObject("button").AddComponent<ShopButton>();
            button.shopPack = shopPack;

            // ApplyPurchase is private and is invoked on a button built around this ShopPack, with
            // a single null argument.
            typeof(ShopButton).GetMethod("ApplyPurchase", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { null });
            // The purchase is given thirty frames to complete before the balance and cards are
            // checked.
            EngineLoop.RunFrames(30);

            Assert.Equal(currency - (ulong)shopPack.price, Wallet.Instance.GetCurrencyOfType(shopPack.priceType));
            // The expected count comes from the pack that articlePack names, not from the ShopPack
            // itself.
            Assert.Equal(owned + CardPack.GetCardPackOfPackId(shopPack.articlePack).total, Owned());
        }
    }
}
