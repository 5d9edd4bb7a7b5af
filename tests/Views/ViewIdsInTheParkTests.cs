using System;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.InThePark;

namespace Game.Tests.Views
{
    // The views that the game opens under ids of their own or under another name of the same view, in a new player's
    // park entered by the start's flow.
    public class ViewIdsInTheParkTests
    {
        static ViewManager Views => ViewManager.Instance;

        [Fact]
        public void ShopPacksAreBoughtThroughTheConfirmation() => Run(nameof(ShopPacksAreBoughtThroughTheConfirmation), () =>
        {
            Wallet wallet = Wallet.Instance;
            ulong coins = wallet.SoftCurrency, tickets = wallet.HardCurrency;
            wallet.GotoShopView(ShopCategoryEnum.Coins);
            var shop = Views.GetActiveView<ShopView>(ViewEnum.ShopView);

            // The coin pack for 10 tickets: the confirmation shows its cost and currency.
            Buy(shop, "Coins_Pack_1", dialog =>
            {
                Assert.Equal("10", ((Text)Field(dialog, "Cost")).text);
                Assert.True(((Image)Field(dialog, "Ticket")).enabled);
            });
            Assert.Equal(coins + 1000, wallet.SoftCurrency);
            Assert.Equal(tickets - 10, wallet.HardCurrency);
            Assert.False(Views.IsActiveView(-1099132989));
            Object.FindObjectOfType<PurchaseRecap>().UI_Close();

            // The card pack for 2000 coins.
            int cards = CardInventory.Instance.Cards.Sum(c => c.amount);
            Buy(shop, "CardPack_01", dialog => Assert.True(((Image)Field(dialog, "Coin")).enabled));
            Assert.Equal(coins - 1000, wallet.SoftCurrency);
            Assert.Equal(cards + 5, CardInventory.Instance.Cards.Sum(c => c.amount));
            Assert.False(Views.IsActiveView(-1099132989));
        });

        [Fact]
        public void APurchaseShortOfCoinsOffersTheShop() => Run(nameof(APurchaseShortOfCoinsOffersTheShop), () =>
        {
            // The first land for 500 of the player's 1000 coins, then the second, for 1000.
            var markers = (System.Collections.Generic.Dictionary<int, ParkExpansionIconMarker>)Field(ParkExpansionIconMarkerManager.Instance, "parkExpansionIconMarkerDictionary");
            ParkExpansionIconMarker Land(int id) => markers[id];
            Land(1).UI_BuyButton();
            Land(2).UI_BuyButton();

            var offer = Views.GetActiveView<GameDialogView>(ViewEnum.Views_PopUpYesNoView);
            Assert.Equal(Localization.Instance.GetLocalizedString("park_expansion__error__not_enough_money"), ((Text)Field(offer, "Message")).text);
            Assert.Equal(500UL, Wallet.Instance.SoftCurrency);
            offer.AcceptDialog();
            EngineLoop.RunFrames(5);
            Assert.False(Views.IsActiveView(ViewEnum.Views_PopUpYesNoView));
            Assert.Equal(ShopCategoryEnum.Coins, Views.GetActiveView<ShopView>(ViewEnum.ShopView).selectedShopCategory);
        });

        [Fact]
        public void RefusedActionsTellThePlayerWhy() => Run(nameof(RefusedActionsTellThePlayerWhy), () =>
        {
            // Each refused action's message, under its own id, until its time is up.
            void Told(ViewEnum id, string key, Action action)
            {
                action();
                EngineLoop.RunFrames(2);
                Assert.Equal(Localization.Instance.GetLocalizedString(key), ((Text)Field(Views.GetActiveView<GameWarningMessageView>(id), "warningText")).text);
                EngineLoop.RunFrames(150);
                Assert.False(Views.IsActiveView(id));
            }
            var landmarks = LandmarksIconMarkerManager.Instance;

            // The train sent without hearts (J27).
            Told(ViewEnum.SimpleErrorView, "view__peep_station__error_message",
                () => ((TrainStationIconMarker)landmarks.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.TrainStation)).UI_OnSendTrainStation());
            // A fence below level 7 (J12).
            Told(ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY, "menu__terraform__locked_fence_by_plvl", () =>
            {
                ((MainHudBottomIcons)Field(Views.GetActiveView<MainHUDView>(ViewEnum.MainHUDView), "bottomIcons")).UI_TerraformButton();
                var terraform = Views.GetActiveView<TerraformToolSelectionView>(ViewEnum.TerraformToolSelectionView);
                ((GenericCategoryToggle)Field(terraform, "fenceToggle")).IsOn = true;
                terraform.UI_FenceToggleOn();
            });
            // A rating sent without stars (J59).
            Told(ViewEnum.MOD_Toast, "popup__rating__error", () => ((RateTheAppPopupView)Views.AddView(ViewEnum.ModalRateTheApp)).UI_OnRateClicked());
            // A friend's park that can't be visited: the friend, another back-end player, never saved a park (J53).
            string friend = null;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "friend-who-never-played", CreateAccount = true }, r => friend = r.PlayFabId, e => { });
            Told(ViewEnum.CommonToast, "view__visit_loading__error_impossible", () =>
            {
                SystemManager.Instance.RequestFriendParkVisit(friend, SocialViewFilters.FriendCodeFriends);
                EngineLoop.RunFrames(5);
            });
            // The fireworks below their level (J28), from the entrance's panel (last: the panel's prefab lacks its small panel, which closing it reads).
            Told(ViewEnum.FireworkMessage, "view__firework_landmark__error",
                () => ((InfoPanelParkEntrance)Field(Views.AddView(ViewEnum.InfoPanelView), "infoPanelParkEntrance")).UI_StartFireworkShow());
        });

        [Fact]
        public void TheTutorialsFirstSequenceDrawsItsPanelAndText() => Run(nameof(TheTutorialsFirstSequenceDrawsItsPanelAndText), () =>
        {
            TapThroughTheFirstSequence(tutorial => Assert.True(((RectTransform)Field(tutorial, "panel")).gameObject.activeInHierarchy));
            Assert.True(TutorialManager.IsSequence1Completed());

            // The next sequence stays through the shop's opening (which clears the screen's passing views), and is skipped.
            Wallet.Instance.GotoShopView(ShopCategoryEnum.CardsPack);
            var next = Views.GetActiveView<TutorialView>(ViewEnum.TutorialView);
            Assert.Equal(1002, TutorialManager.Instance.currentTuto?.sequence);
            next.SkipButtonClick();
            Views.GetActiveView<GameDialogView>(ViewEnum.GENERIC__SKIP_TITLE).AcceptDialog();
            EngineLoop.RunFrames(5);
            Assert.True(TutorialManager.Instance.IsSequenceCompleted(1002));
            Assert.False(Views.IsActiveView(ViewEnum.GENERIC__SKIP_TITLE));
        });

        [Fact]
        public void TheOfficesCollectAllLeavesTheParkInItsNormalMode() => Run(nameof(TheOfficesCollectAllLeavesTheParkInItsNormalMode), () =>
        {
            Wallet.Instance.AddCurrencyOfType(CurrencyTypeEnum.Heart, 50);
            ((OfficeIconMarker)LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Office)).UI_OnCollectAll();
            EngineLoop.RunFrames(300);   // the plane's animation covers the camera, then ends

            Assert.True(Wallet.Instance.HeartCurrency < 50);
            Assert.False(EditModeHUDView.planeAnimation);
            Assert.Equal(ParkEditor.ParkState.RegularMode, ParkEditor.GetCurrentParkState());
            Assert.False(Views.IsActiveView(ViewEnum.EditModeHUDView));
            Assert.False(Account.Instance.IsParkStateParkEditorMode);
        });

        [Fact]
        public void TheLandmarksMarkersShowAfterEntry() => Run(nameof(TheLandmarksMarkersShowAfterEntry), () =>
        {
            // The markers are made at the park's entry and held by the markers' view on the view canvas.
            Assert.True(LandmarksIconMarkerManager.IsActive());
            var markers = (GameObject)Field(LandmarksIconMarkerManager.Instance, "landmarkIconMarkersParent");
            Assert.Same(Views.GetActiveView<TrainStationIconMarkerView>(ViewEnum.ItemLocatorView).transform, markers.transform.parent);
            Assert.Equal(7, markers.transform.childCount);

            // A new player's markers show once the first sequence is done and the park is back in its normal state.
            TapThroughTheFirstSequence(tutorial => Assert.False(markers.activeSelf));
            Wallet.Instance.GotoShopView(ShopCategoryEnum.Coins);
            Shop.Instance.CloseShopUi();
            Assert.True(markers.activeInHierarchy);
        });

        // The first sequence's steps, each drawn with its text, tapped through.
        static void TapThroughTheFirstSequence(Action<TutorialView> check)
        {
            for (int step = 1; step <= 3; step++)
            {
                TutorialView tutorial = null;
                for (int f = 0; f < 300 && ((tutorial = Views.GetActiveView<TutorialView>(ViewEnum.TutorialView)) == null || ((Text)Field(tutorial, "TutoText")).text == ""); f++) EngineLoop.Step();
                Assert.Equal((1001, step), (TutorialManager.Instance.currentTuto.sequence, TutorialManager.Instance.currentTuto.step));
                Assert.Equal(Localization.Instance.GetLocalizedString("tuto__1001__" + step), ((Text)Field(tutorial, "TutoText")).text);
                check(tutorial);
                tutorial.NextButtonClick();
                EngineLoop.RunFrames(5);
            }
        }

        // The pack's confirmation opened from its button in the shop, and accepted.
        static void Buy(ShopView shop, string pack, Action<GameDialogView> check)
        {
            ShopContainer container = shop.shopContainers.Single(c => c.shopPack.identificationtName == pack);
            if (container.shopButton == null) shop.Filter(container.shopPack.shopCategory, false);
            container.shopButton.ConfirmPurchaseUI();
            var dialog = Views.GetActiveView<GameDialogView>(-1099132989);
            check(dialog);
            dialog.AcceptDialog();
            EngineLoop.RunFrames(300); // the pack's cards are drawn over frames
        }
    }
}
