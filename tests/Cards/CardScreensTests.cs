using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;
using EventSystem = Evrivik.RCTM.Events.EventSystem;
using Object = UnityEngine.Object;

namespace Game.Tests.Cards
{
    // The screens that show cards, in a new player's park entered as the start program enters it, on the shipped
    // prefabs (each test in a process of its own, as a park's entry leaves the game's process-wide state behind it).
    public class CardScreensTests
    {
        // The build menu opened from the HUD's build button lists its cards with their costs; a card held and
        // dragged up onto the park places its building, which a finger drags by its middle (the menu still open) and the
        // confirm button builds (as it builds the one that its big card's build button places, the big card closed) and its
        // big card's magnifying glass locates; its skins tab lists the player's skin card.
        [Fact]
        public void ACardDraggedFromTheBuildMenuIsPlaced() => InThePark.Run(nameof(ACardDraggedFromTheBuildMenuIsPlaced), () =>
        {
            CloseTheTutorial();
            Wallet.Instance.AddSoftCurrency(5000);
            CardInventory.Instance.AddCard(new OwnedCard(CardDatabase.GetCardByIdentificationName("Resto_Burger"), 1));
            var cards = OpenServices();
            Assert.True(cards.Length > 1, "cards: " + cards.Length);
            Assert.All(cards, c => Assert.NotNull(c.entity));
            var second = cards[1];
            // Each card shows its own name and amount.
            Assert.NotEqual(NameShown(cards[0]), NameShown(second));
            Assert.All(cards, c => Assert.Equal(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(c.entity.locNameId), NameShown(c)));
            Assert.All(cards.Take(2), c => Assert.Equal($"{c.ownedCard?.amount ?? 0} / {c.entity.GetAmountToMerge()}", ((Text)Field(c, "amount")).text));
            Assert.Equal(Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrency(second.GetPlacingCost()), ((Text)Field(second.GetComponent<CardCostUI>(), "cost")).text);

            // The first card held and dragged up onto the park, then confirmed.
            BuildMenuCardUI first = cards[0];
            int before = ParkManager.currentPark.GetParkEntities().Count;
            Vector3 screen = Camera.main.WorldToScreenPoint(Ground(30, 40));
            Touch("OnScreenInputOnUI", first.gameObject, new Vector2(first.transform.position.x, first.transform.position.y));
            Touch("OnUiDrag", new Vector2(first.transform.position.x, first.transform.position.y), new Vector2(screen.x, screen.y));
            EngineLoop.RunFrames(10);
            // While the placing editor is open (the build menu open under it), a finger at the building's middle (the park's view
            // brought over it) drags it.
            Transform building = ((ParkEntity)Field(ParkManager.currentParkManager.GetCurrentParkEditor(), "currentParkEntity")).gameObject.transform;
            Vector3 was = building.position;
            Vector2 middle = CentreOn(was);
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.ParkEntitySelectionView));
            DragUp(middle);
            Assert.NotEqual(was, building.position);
            ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
            EngineLoop.RunFrames(10);
            Assert.Equal(before + 1, ParkManager.currentPark.GetParkEntities().Count);
            ParkEntity placed = ParkManager.currentPark.GetParkEntities().Last();
            Assert.Equal(first.entity, placed.parkEntityData);

            // Its big card's build button places another: the big card closes over the park, and the confirm builds it.
            OpenServices().Single(c => c.entity == first.entity).UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView).UI_BuildButtonClick();
            EngineLoop.RunFrames(10);
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView));
            ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
            EngineLoop.RunFrames(10);
            Assert.Equal(before + 2, ParkManager.currentPark.GetParkEntities().Count);

            // Its big card's magnifying glass locates it: the info panel opens on it, with the locator's arrows.
            OpenServices().Single(c => c.entity == first.entity).UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView).UI_MagnifyingGlassClick();
            EngineLoop.RunFrames(30);
            var panel = ViewManager.Instance.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView);
            Assert.Equal(placed, Field(Field(panel, "currentActiveInfoPanel"), "currentParkEntity"));
            panel.UI_LocatorArrowPressed(true);
            EngineLoop.RunFrames(10);
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.InfoPanelView));

            // The menu's own back button shows on its tab; its upgrade filter turned on shows its own mark and, with no card to
            // upgrade, its own empty text; the back button goes back to the tabs, and hides.
            OpenServices();
            var menu = ViewManager.Instance.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView);
            var back = ((Component)Field(menu, "backButton")).gameObject;
            Assert.True(back.activeSelf && back.transform.IsChildOf(menu.transform));
            menu.UI_ToggleFilterUpgrade();
            EngineLoop.RunFrames(60);
            var mark = (Component)Field(menu, "filterUpgradeOnIcon");
            var empty = (Text)Field(menu, "emptyText");
            Assert.True(mark.gameObject.activeSelf && mark.transform.IsChildOf(menu.transform));
            Assert.True(empty.enabled && empty.transform.IsChildOf(menu.transform));
            menu.UI_BackButton();
            EngineLoop.RunFrames(10);
            Assert.False(back.activeSelf);

            // The player's skin card is listed under the customisations' skins tab, on its family rides' skins filter.
            var skin = CardDatabase.GetCardByIdentificationName("Skin_Teacups_Candy");
            CardInventory.Instance.AddCard(new OwnedCard(skin, 1));
            menu = OpenBuildMenu(b => b.buildMenuCategory.category == CategoryEnum.Customisation && b.buildMenuCategory.subCategory == SubCategoryEnum.None,
                b => b.buildMenuCategory.subCategory == SubCategoryEnum.Skin && b.buildMenuCategory.filter == FilterEnum.None, b => b.buildMenuCategory.filter == FilterEnum.FamilySkin);
            Assert.Contains(menu.GetComponentsInChildren<BuildMenuCardUI>(), c => c.entity == skin && c.ownedCard != null);
        });

        // The build menu opened from the HUD's build button (or by a landmark), its services' cards shown.
        static BuildMenuCardUI[] OpenServices(System.Action open = null)
        {
            (open ?? ((MainHudBottomIcons)Field(ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView), "bottomIcons")).UI_BuildButton)();
            EngineLoop.RunFrames(60);
            var menu = ViewManager.Instance.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView);
            menu.GetComponentsInChildren<CategoryButton>().First(b => b.buildMenuCategory.subCategory == SubCategoryEnum.Service).SelectCategoryUI();
            EngineLoop.RunFrames(60);
            return menu.GetComponentsInChildren<BuildMenuCardUI>();
        }

        static string NameShown(BaseCardUI card) => ((Text)Field(card, "cardName")).text;

        // A pack given to the player opens in its ceremony; tapped through, the recap shows each of its cards, and
        // the ceremony closes.
        [Fact]
        public void APackOpensWithItsCardsShown() => InThePark.Run(nameof(APackOpensWithItsCardsShown), () =>
        {
            var pack = new CardPack();
            pack.Generate(CardPack.GetCardPackOfPackId("CardPack_01"));
            EventSystem.Dispatch(UIEvent.OpenPackPressed, new object[] { pack, false });
            CardOpening ceremony = TapThroughTheCeremony();
            // Its own banner names the pack and its size, and its own OK button shows.
            Assert.Equal(("Card pack", $"This pack holds {pack.GetTotalCards()} cards."), (ceremony.title.text, ceremony.description.text));
            Assert.All(new Component[] { ceremony.title, ceremony.description, ceremony.okButton }, c => Assert.True(c.transform.IsChildOf(ceremony.transform) && c.gameObject.activeInHierarchy));
            var recap = ceremony.GetComponentsInChildren<OpeningCardUI>();
            var shown = recap.Select(c => c.entity.identificationName).ToList();
            Assert.NotEmpty(shown);
            Assert.Equal(Enumerable.Range(0, pack.GetCardsCount()).Select(i => pack.GetCardsAt(i).entityData.identificationName).OrderBy(n => n), shown.OrderBy(n => n));
            // Each card of the recap shows its own name.
            Assert.All(recap, c => Assert.Equal(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(c.entity.locNameId), NameShown(c)));
            Assert.Equal(shown.Distinct().Count(), recap.Select(NameShown).Distinct().Count());
            ceremony.UI_Close();
            EngineLoop.RunFrames(60);
            Assert.Null(Object.FindObjectOfType<CardOpening>());
            Assert.False(CardInventory.ceremonyLock);
        });

        // The big card opened from the build menu's card upgrades it in its ceremony, which closes; the next start
        // of the game (a new process on the same data folder) finds the card at its new level with its copies spent,
        // and the coins spent.
        [Fact]
        public void AnUpgradeIsSavedAndSurvivesARestart() => Starts(nameof(AnUpgradeIsSavedAndSurvivesARestart), step =>
        {
            var burger = CardDatabase.GetCardByIdentificationName("Resto_Burger");
            string coins = System.IO.Path.Combine(Application.persistentDataPath, "coins");
            if (step == "restart")
            {
                Assert.Equal((2, 1), (burger.ownedCard.Level, burger.ownedCard.amount));
                Assert.Equal(System.IO.File.ReadAllText(coins), Wallet.Instance.SoftCurrency.ToString());
                return;
            }
            // The tutorial is left open: a player who has closed its first sequence starts the next game in the hub.
            Wallet.Instance.AddSoftCurrency(5000);
            CardInventory.Instance.AddCard(new OwnedCard(burger, 3));
            ulong before = Wallet.Instance.SoftCurrency;
            BuildMenuCardUI card = OpenServices().Single(c => c.entity == burger);
            card.UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView).UI_UpgradeButtonClick();
            EngineLoop.RunFrames(10);
            var ceremony = Object.FindObjectOfType<CardUpgrade>();
            for (int k = 0; k < 100 && !ceremony.okButton.gameObject.activeSelf; k++) { ceremony.UI_Skip(); EngineLoop.RunFrames(10); }
            // Its own title, OK button and card: the burger's name, its new level and the copies left of the next level's.
            var upgraded = (UpgradeCardUI)Field(ceremony, "upgradeCardUI");
            Text level = (Text)Field(ceremony, "levelText"), amount = (Text)Field(upgraded, "amount");
            Assert.Equal(("Card upgraded!", Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(burger.locNameId), "Level 2", $"1 / {burger.GetAmountToMerge()}"),
                (ceremony.title.text, NameShown(upgraded), level.text, amount.text));
            Assert.All(new Component[] { ceremony.title, ceremony.okButton, level, amount, (Text)Field(upgraded, "cardName") }, c => Assert.True(c.transform.IsChildOf(ceremony.transform) && c.gameObject.activeInHierarchy));
            ceremony.UI_Close();
            EngineLoop.RunFrames(30);
            Assert.Null(Object.FindObjectOfType<CardUpgrade>());
            Assert.False(CardInventory.ceremonyLock);
            Assert.True(Wallet.Instance.SoftCurrency < before);
            System.IO.File.WriteAllText(coins, Wallet.Instance.SoftCurrency.ToString());
        }, ("player", "upgrade"), ("player", "restart"));

        // The big card opened from the build menu's card, its upgrade refused (one copy, where more are needed) and the shop's
        // offer declined, then closed by its close button, stays closed.
        [Fact]
        public void ARefusedUpgradesCardStaysClosedOnceClosed() => InThePark.Run(nameof(ARefusedUpgradesCardStaysClosedOnceClosed), () =>
        {
            CloseTheTutorial();
            var burger = CardDatabase.GetCardByIdentificationName("Resto_Burger");
            CardInventory.Instance.AddCard(new OwnedCard(burger, 1));
            OpenServices().Single(c => c.entity == burger).UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            var info = ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView);
            info.UI_UpgradeButtonClick();
            EngineLoop.RunFrames(10);
            Assert.Equal(1, burger.ownedCard.Level);
            ViewManager.Instance.GetActiveView<GameDialogView>(ViewEnum.Views_PopUpYesNoView).CloseDialog();   // the shop's offer declined
            EngineLoop.RunFrames(10);
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView));
            info.UI_CloseButtonClick();
            EngineLoop.RunFrames(120);
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView));
        });

        // At the trading fair (level 2), twenty commons of a card are traded from its big card's trade button for two
        // of the rare of the fair's draw that the popup shows, for four hearts, the popup's + pressed by a finger for the
        // second; its ceremony tapped through, a second trade with no hearts left is refused by the popup's button, which
        // says why.
        [Fact]
        public void ATradeAtTheTradingFairGoesThrough() => InThePark.Run(nameof(ATradeAtTheTradingFairGoesThrough), () =>
        {
            CloseTheTutorial();
            Account.Instance.AddXP(100);   // level 2, where the fair opens
            EngineLoop.RunFrames(30);
            var burger = CardDatabase.GetCardByIdentificationName("Resto_Burger");
            CardInventory.Instance.AddCard(new OwnedCard(burger, 32));
            Wallet.Instance.AddHeartCurrency(5);
            int hearts = Wallet.Instance.HeartCurrency, rares = CardInventory.Instance.Cards.Where(c => c.entityData.cardRarity == CardRarityEnum.Rare).Sum(c => c.amount);
            OpenServices(() => { EventSystem.Dispatch(GameStateEvent.TradingFairLandmarkState, null); ViewManager.Instance.AddView((int)ViewEnum.TradingFair, null); });
            TradingFairTradePopupView OpenTheTrade()
            {
                ViewManager.Instance.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView).GetComponentsInChildren<BuildMenuCardUI>().Single(c => c.entity == burger).UI_ButtonTapped();
                EngineLoop.RunFrames(10);
                var bigCard = ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView);
                Shown<GameObject>(bigCard, "tradeButtonParent");
                bigCard.UI_TradeButtonClick();
                EngineLoop.RunFrames(10);
                return ViewManager.Instance.GetActiveView<TradingFairTradePopupView>(ViewEnum.TradingFairTradePopupView);
            }
            // The popup's card shows the burger's name on itself, in the popup.
            var popup = OpenTheTrade();
            var name = (Text)Field(Field(popup, "currentGivenPEData"), "cardName");
            Assert.Equal(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(burger.locNameId), name.text);
            Assert.True(name.transform.IsChildOf(popup.transform));
            // Its + pressed by a finger: a second trade, its collection and cost shown on the popup.
            Vector2 plus = ((Image)Field(popup, "plusButton")).transform.parent.position;
            TouchScreen.Tap(plus);
            Assert.Equal(string.Format(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("card__collection"), 20, 32), Shown<Text>(popup, "cardAmountText").text);
            Assert.Equal("4", Shown<Text>(popup, "tradeButtonText").text);
            popup.UI_TradeCard();
            EngineLoop.RunFrames(10);
            Assert.Equal(12, burger.ownedCard.amount);
            Assert.Equal(hearts - 4, Wallet.Instance.HeartCurrency);
            Assert.Equal(rares + 2, CardInventory.Instance.Cards.Where(c => c.entityData.cardRarity == CardRarityEnum.Rare).Sum(c => c.amount));

            // The traded card's ceremony, tapped through, closes back to the fair.
            for (int k = 0; k < 100 && Object.FindObjectOfType<CardTrade>() != null; k++) { TouchScreen.Tap(new Vector2(960, 540)); EngineLoop.RunFrames(10); }
            Assert.Null(Object.FindObjectOfType<CardTrade>());

            // A second trade, with no hearts left: its popup's trade button refuses it and says why.
            Wallet.Instance.ConsumeHeartCurrency(Wallet.Instance.HeartCurrency);
            OpenTheTrade().GetComponentInChildren<ShowTextOnButtonClick>().ButtonToAffect.onClick.Invoke();
            EngineLoop.RunFrames(10);
            Assert.Equal(12, burger.ownedCard.amount);
            Assert.Equal("Not enough hearts.", ((Text)Field(ViewManager.Instance.GetActiveView<GameWarningMessageView>(ViewEnum.ErrorMessageView), "warningText")).text);
        });

        // At the heliport, an owned card's big card sends the helicopter to fetch copies of it, for its hearts: its own
        // send button shows the cost and what the trip fetches.
        [Fact]
        public void TheHelicopterIsSentForACard() => InThePark.Run(nameof(TheHelicopterIsSentForACard), () =>
        {
            CloseTheTutorial();
            Wallet.Instance.AddHeartCurrency(20);
            var iceCream = CardDatabase.GetCardByIdentificationName("Resto_IceCream");
            CardInventory.Instance.AddCard(new OwnedCard(iceCream, 1));
            OpenServices(() => { EventSystem.Dispatch(GameStateEvent.HeliportLandmarkState); ViewManager.Instance.AddView(ViewEnum.HelicopterView, null); EngineLoop.RunFrames(30); })
                .Single(c => c.entity == iceCream).UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            int hearts = Wallet.Instance.HeartCurrency;
            var bigCard = ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView);
            Assert.NotNull(Shown<Image>(bigCard, "heliportButtonImage").GetComponent<Button>());
            Assert.Equal("2", Shown<Text>(bigCard, "heliportCostText").text);
            Assert.Equal("Fetch 10 copies in 1h 0m", Shown<Text>(bigCard, "heliportDetailText").text.TrimEnd());
            bigCard.UI_HeliportButtonClick();
            EngineLoop.RunFrames(10);
            Assert.Equal(Heliport.HeliportViewState.InProgress, LandmarksManager.Instance.Heliport.CurrentState);
            Assert.True(Wallet.Instance.HeartCurrency < hearts);
        });
    }
}
