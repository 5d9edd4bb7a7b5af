using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Cards
{
    // A card pack drawn from its CardPackData row: forced cards first, then filler cards whose rarity
    // is drawn by the pack's filler weights and whose card is drawn by the cards' own weights, up to
    // the pack's total. Cards out of the game, of weight 0 or above the player's level never come out. The shipped
    // packs. (A pack opened in its ceremony: Cards/CardScreensTests.)
    public class CardPackTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests3-packs-" + Guid.NewGuid().ToString("N"));

        public CardPackTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            // The pack's rarity multipliers are kept from the first pack drawn in the session.
            typeof(CardPack).GetField("rarityMultipliersWithoutLevelScaling", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            EngineLoop.PersistentDataPath = Path.Combine(root, "data");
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
            // Opening a pack starts the back end save of the player, after a connection check: let it end.
            EngineLoop.RunFrames(5);
            CardInventory.Instance.Dispose();
            CardDatabase.Dispose();
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        // As a mission reward or a purchase gives a pack: drawn from its row, then opened.
        static CardPack OpenPack(string packId) => Open(CardPack.GetCardPackOfPackId(packId));

        static CardPack Open(CardPack row)
        {
            var pack = new CardPack();
            pack.Generate(row);
            pack.OpenPack(true);
            return pack;
        }

        static Card[] CardsOf(CardPack pack) => Enumerable.Range(0, pack.GetCardsCount()).Select(pack.GetCardsAt).ToArray();

        static bool Drawable(BaseCardData card) => card.isIn && card.weight > 0 && card.levelUnlock <= Account.Instance.PlayerLevel;

        [Fact]
        public void PackGivesItsTotalOfCardsOfTheRarityItsWeightsDrawAndThePlayerGetsThemAll()
        {
            int held = CardInventory.Instance.Cards.Sum(c => c.amount);

            CardPack pack = OpenPack("Pack_Reward_Small");   // 4 cards, commons only

            Assert.Equal(4, pack.GetTotalCards());
            Assert.Equal(4, CardsOf(pack).Sum(c => c.amount));
            Assert.All(CardsOf(pack), c => Assert.Equal(CardRarityEnum.Common, c.entityData.cardRarity));
            Assert.All(CardsOf(pack), c => Assert.True(Drawable(c.entityData), c.entityData.identificationName));
            Assert.Equal(held + 4, CardInventory.Instance.Cards.Sum(c => c.amount));
        }

        [Fact]
        public void ForcedCardsComeFirstAndTheFillerOnlyMakesUpTheTotal()
        {
            Account.Instance.AddXP(100);   // level 2, where the first rares unlock
            CardPack pack = OpenPack("CardPack_02");   // 8 cards: a common and a rare forced

            Assert.Equal(8, pack.GetTotalCards());
            Assert.Contains(CardsOf(pack), c => c.entityData.cardRarity == CardRarityEnum.Rare);
            Assert.All(CardsOf(pack), c => Assert.True(Drawable(c.entityData), c.entityData.identificationName));
        }

        [Fact]
        public void NewCardSlotsGiveCardsThePlayerDoesNotHoldYet()
        {
            // The player holds every card but the bench and the lamp.
            foreach (BaseCardData card in CardDatabase.AllCardDatabase.Where(c => c.identificationName != "Prop_Bench" && c.identificationName != "Prop_Lamp").ToList())
                card.EnsureCardOwnership();

            CardPack pack = OpenPack("Pack_Tutorial_01");   // 2 new cards, then a common

            Assert.NotNull(pack.GetCardById("Prop_Bench"));
            Assert.NotNull(pack.GetCardById("Prop_Lamp"));
        }

        [Fact]
        public void MoreForcedCardsThanTheTotalAreTrimmedBackToIt()
        {
            // No shipped pack forces more cards than its total: a row of that kind, held in memory.
            var row = new CardPack { identificationName = "Pack_Over", total = 2, forcedCommon = 4, multiplierCommon = 1, multiplierRare = 1,
                multiplierEpic = 1, multiplierLegendary = 1, maxFillerAmount = 50, forcedCardId = new string[0] };

            Assert.Equal(2, Open(row).GetTotalCards());
        }
    }
}
