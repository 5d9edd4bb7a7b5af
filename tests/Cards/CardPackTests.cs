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
    // the pack's total. Cards out of the game, of weight 0 or above the player's level never come out.
    public class CardPackTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests3-packs-" + Guid.NewGuid().ToString("N"));

        const string Rates = "\"multiplierCommon\":1,\"multiplierRare\":1,\"multiplierEpic\":1,\"multiplierLegendary\":1,\"maxFillerAmount\":50";

        public CardPackTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            // The pack's rarity multipliers are kept from the first pack drawn in the session.
            typeof(CardPack).GetField("rarityMultipliersWithoutLevelScaling", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ShippedResources.CopyTo(Path.Combine(root, "Resources"));
            Table("BYOCoaster", "[]");   // no coaster cards, which every player is given
            Table("Prop", "[" + Card("Prop_Bench", "Common", 10) + "," + Card("Prop_Lamp", "Common", 5) + "," + Card("Prop_Statue", "Rare", 10) + ","
                + Card("Prop_Zero", "Common", 0) + "," + Card("Prop_Locked", "Common", 10, levelUnlock: 5) + "," + Card("Prop_Out", "Common", 10, isIn: false) + "]");
            Table("CardPerRarity", "[{\"rarity\":\"Common\",\"levelAmount\":3,\"maxStored\":50},{\"rarity\":\"Rare\",\"levelAmount\":3,\"maxStored\":50}]");
            Table("CardPackData", "[{\"identificationName\":\"Pack_Commons\",\"total\":10,\"fillerWeightCommon\":1,\"forcedCardId\":[]," + Rates + "},"
                + "{\"identificationName\":\"Pack_Rares\",\"total\":10,\"fillerWeightRare\":1,\"forcedCardId\":[]," + Rates + "},"
                + "{\"identificationName\":\"Pack_Forced\",\"total\":10,\"fillerWeightCommon\":1,\"forcedRare\":1,\"forcedCardId\":[\"Prop_Lamp\"]," + Rates + "},"
                + "{\"identificationName\":\"Pack_New\",\"total\":1,\"forcedNewCard\":1,\"forcedCardId\":[]," + Rates + "},"
                + "{\"identificationName\":\"Pack_Over\",\"total\":2,\"forcedCommon\":4,\"forcedCardId\":[]," + Rates + "}]");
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
            CardPack.LoadCardPackDatabase();
            CardInventory.Instance.Dispose();
            CardInventory.Instance.Load();
        }

        static string Card(string id, string rarity, int weight, int levelUnlock = 1, bool isIn = true) =>
            $"{{\"isIn\":{(isIn ? "true" : "false")},\"identificationName\":\"{id}\",\"levelUnlock\":{levelUnlock},\"cardRarity\":\"{rarity}\",\"weight\":{weight},\"cardType\":\"Prop\"}}";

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

        // As a mission reward or a purchase gives a pack: drawn from its row, then opened.
        static CardPack OpenPack(string packId)
        {
            var pack = new CardPack();
            pack.Generate(CardPack.GetCardPackOfPackId(packId));
            pack.OpenPack(true);
            return pack;
        }

        static Card[] CardsOf(CardPack pack) => Enumerable.Range(0, pack.GetCardsCount()).Select(pack.GetCardsAt).ToArray();

        [Theory]
        [InlineData("Pack_Commons", "Prop_Bench", "Prop_Lamp")]
        [InlineData("Pack_Rares", "Prop_Statue", "Prop_Statue")]
        public void PackGivesItsTotalOfCardsOfTheRarityItsWeightsDrawAndThePlayerGetsThemAll(string packId, string card1, string card2)
        {
            CardPack pack = OpenPack(packId);

            Assert.Equal(10, pack.GetTotalCards());
            Assert.Equal(10, CardsOf(pack).Sum(c => c.amount));
            Assert.All(CardsOf(pack), c => Assert.Contains(c.entityData.identificationName, new[] { card1, card2 }));
            Assert.Equal(10, CardInventory.Instance.Cards.Sum(c => c.amount));
        }

        [Fact]
        public void ForcedCardsComeFirstAndTheFillerOnlyMakesUpTheTotal()
        {
            CardPack pack = OpenPack("Pack_Forced");

            Assert.Equal(10, pack.GetTotalCards());
            Assert.Equal(1, pack.GetCardById("Prop_Statue").amount);
            Assert.NotNull(pack.GetCardById("Prop_Lamp"));
        }

        [Fact]
        public void NewCardSlotGivesACardThePlayerDoesNotHoldYet()
        {
            CardDatabase.GetCardByIdentificationName("Prop_Bench").EnsureCardOwnership();
            CardDatabase.GetCardByIdentificationName("Prop_Lamp").EnsureCardOwnership();

            CardPack pack = OpenPack("Pack_New");

            Assert.Equal("Prop_Statue", Assert.Single(CardsOf(pack)).entityData.identificationName);
        }

        [Fact]
        public void MoreForcedCardsThanTheTotalAreTrimmedBackToIt()
        {
            Assert.Equal(2, OpenPack("Pack_Over").GetTotalCards());
        }
    }
}
