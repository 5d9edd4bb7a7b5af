using System;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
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

            // Three tickets given to the player, short of every ticket pack, offer no shop: the tutorial only checks for an affordable pack.
            wallet.AddHardCurrency(3);
            EngineLoop.RunFrames(5);
            Assert.False(Views.IsActiveView(ViewEnum.Views_PopUpYesNoView));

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

            // The train sent without hearts.
            Told(ViewEnum.SimpleErrorView, "view__peep_station__error_message",
                () => ((TrainStationIconMarker)landmarks.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.TrainStation)).UI_OnSendTrainStation());
            // A fence below level 7.
            Told(ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY, "menu__terraform__locked_fence_by_plvl", () =>
            {
                ((MainHudBottomIcons)Field(Views.GetActiveView<MainHUDView>(ViewEnum.MainHUDView), "bottomIcons")).UI_TerraformButton();
                var terraform = Views.GetActiveView<TerraformToolSelectionView>(ViewEnum.TerraformToolSelectionView);
                ((GenericCategoryToggle)Field(terraform, "fenceToggle")).IsOn = true;
                terraform.UI_FenceToggleOn();
            });
            // A rating sent without stars: the toast asks for one.
            Told(ViewEnum.MOD_Toast, "popup__rating__error", () => ((RateTheAppPopupView)Views.AddView(ViewEnum.ModalRateTheApp)).UI_OnRateClicked());
            Assert.Equal("Please choose a rating first.", Localization.Instance.GetLocalizedString("popup__rating__error"));
            // A friend's park that can't be visited: the friend, another back-end player, never saved a park.
            string friend = null;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "friend-who-never-played", CreateAccount = true }, r => friend = r.PlayFabId, e => { });
            Told(ViewEnum.CommonToast, "view__visit_loading__error_impossible", () =>
            {
                SystemManager.Instance.RequestFriendParkVisit(friend, SocialViewFilters.FriendCodeFriends);
                EngineLoop.RunFrames(5);
            });
            CloseTheTutorial();
            var bottomIcons = (MainHudBottomIcons)Field(Views.GetActiveView<MainHUDView>(ViewEnum.MainHUDView), "bottomIcons");
            // A locked picture frame: the bench's, while no bench is placed.
            Told(ViewEnum.RestrictedFrameTooltip, "picture_frame__frame_bench__locked", () =>
            {
                bottomIcons.UI_OpenScreenshotMode();
                var photo = Views.GetActiveView<ScreenshotHUDView>(ViewEnum.ScreenshotHUDView);
                photo.UI_SetPictureFrame(((FrameMenu)Field(photo, "frameMenu")).FrameButtons.Single(b => b.FrameButtonID == "Frame_Bench"));
            });
            Views.GetActiveView<ScreenshotHUDView>(ViewEnum.ScreenshotHUDView).UI_CloseView();
            // The security guard's card (level 4) in the build menu's utilities: tapped, it is locked.
            BuildMenuCardUI Guard()
            {
                bottomIcons.UI_BuildButton();
                EngineLoop.RunFrames(60);
                var menu = Views.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView);
                menu.GetComponentsInChildren<CategoryButton>().First(b => b.buildMenuCategory.subCategory == SubCategoryEnum.Service).SelectCategoryUI();
                EngineLoop.RunFrames(60);
                menu.GetComponentsInChildren<CategoryButton>().First(b => b.buildMenuCategory.filter == FilterEnum.Utilities).SelectCategoryUI();
                EngineLoop.RunFrames(60);
                return menu.GetComponentsInChildren<BuildMenuCardUI>().Single(c => c.entity.identificationName == "Utilities_SecurityGuard");
            }
            Told(ViewEnum.ErrorButOKView, "card__build__error__card_locked", () => Guard().UI_ButtonTapped());
            Views.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView).UI_CancelButton();
            // Dragged up by a finger over a few frames, its message stays its time too.
            Told(ViewEnum.ErrorButOKView, "card__build__error__card_locked", () =>
            {
                var guard = Guard();
                Vector2 at = new Vector2(guard.transform.position.x, guard.transform.position.y);
                TouchScreen.Press(at);
                for (int k = 1; k <= 3; k++) { EngineLoop.Step(); TouchScreen.MoveTo(at + new Vector2(0, 100 * k)); }
                EngineLoop.Step();
                TouchScreen.Release();
                EngineLoop.RunFrames(30);
            });
            Views.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView).UI_CancelButton();
            // A colour of a later level, for a bench.
            ParkEntity bench = Build("Prop_Bench", 28, 40);
            Told(ViewEnum.ErrorButOKView, "card__build__error__card_locked", () =>
            {
                Tap(bench.gameObject.transform.position);
                Views.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView).UI_ColorSelectionButton();
                EngineLoop.RunFrames(3);
                Views.GetActiveView<ColorSelectionHUDView>(ViewEnum.ColorSelectionHUDView).GetComponentsInChildren<BuildMenuCardUI>().Single(c => c.entity.identificationName == "Color_Yellow").UI_ButtonTapped();
            });
            Views.GetActiveView<ColorSelectionHUDView>(ViewEnum.ColorSelectionHUDView).UI_CancelButton();
            // The guard's card drawn: dragged onto the bench, the editor's confirm refuses; placed beside it, a second
            // one is past its placing limit.
            Wallet.Instance.AddSoftCurrency(5000);
            CardInventory.Instance.AddCard(new OwnedCard(CardDatabase.GetCardByIdentificationName("Utilities_SecurityGuard"), 1));
            void DragGuardTo(int i, int j)
            {
                var guard = Guard();
                Vector2 at = new Vector2(guard.transform.position.x, guard.transform.position.y);
                Vector3 to = Camera.main.WorldToScreenPoint(Ground(i, j));
                Touch("OnScreenInputOnUI", guard.gameObject, at);
                Touch("OnUiDrag", at, new Vector2(to.x, to.y));
                EngineLoop.RunFrames(10);
            }
            Told(ViewEnum.ErrorMessageView, "park_editor__error__cant_place", () =>
            {
                DragGuardTo(28, 40);
                ((Button)Field(Views.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView), "confirmButton")).onClick.Invoke();
            });
            Views.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_CancelButton();
            EngineLoop.RunFrames(10);
            DragGuardTo(30, 40);
            Views.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
            EngineLoop.RunFrames(10);
            Told(ViewEnum.ErrorButOKView, "card__build__error__card_placing_limitation", () => DragGuardTo(32, 40));
            Views.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView).UI_CancelButton();
            // A coaster of only its station, placed as its card places it: its design saved from the customise view,
            // then, in its builder, the hill insert that a new player doesn't own.
            var byo = CardDatabase.GetCardByIdentificationName("Wooden_BYO");
            Vector3 site = Camera.main.WorldToScreenPoint(Ground(30, 50));
            EventSystem.Dispatch(GameStateEvent.EntityBuildingState);
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity, new DragBuildingNewParkEntityCommandStruct { parkEntityData = byo, pos = new Vector2(site.x, site.y) });
            EngineLoop.RunFrames(10);
            Views.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
            EngineLoop.RunFrames(10);
            ParkEntity coaster = ParkManager.currentPark.GetParkEntities().Single(e => e.parkEntityData == byo);
            CoasterCustomizeView Customize()
            {
                Tap(coaster.gameObject.transform.position);
                ((InfoPanelCollectableEntities)Field(Views.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView), "infoPanelLarge")).UI_CoasterCustomizeButton();
                EngineLoop.RunFrames(5);
                return Views.GetActiveView<CoasterCustomizeView>(ViewEnum.CoasterCustomizeView);
            }
            Told(ViewEnum.ErrorPopup, "view__save_blueprint_error_popup__message", () =>
            {
                Customize().UI_GoToBlueprintView();
                EngineLoop.RunFrames(60);
                Views.GetActiveView<BlueprintsSelectionView>(ViewEnum.BlueprintsSelectionView).UI_SaveBlueprint();
            });
            Views.GetActiveView<BlueprintsSelectionView>(ViewEnum.BlueprintsSelectionView).UI_Cancel();
            EngineLoop.RunFrames(5);
            Told(ViewEnum.ErrorButOKView, "card__build__error__card_unlocked_not_owned", () =>
            {
                Customize().UI_CoasterBuilderButton();
                EngineLoop.RunFrames(10);
                Views.GetActiveView<CoasterBuildingView>(ViewEnum.CoasterBuildingView).UI_specialInsert();
                EngineLoop.RunFrames(3);
                Views.GetActiveView<SpecialInsertSelectionView>(ViewEnum.SpecialInsertSelectionView).GetComponentsInChildren<BuildMenuCardUI>().Single(c => c.entity?.identificationName == "Wooden_Hill").UI_ButtonTapped();
            });
            // The fireworks below their level, from the entrance's panel (last: the panel's prefab lacks its small panel, which closing it reads).
            Told(ViewEnum.FireworkMessage, "view__firework_landmark__error",
                () => ((InfoPanelParkEntrance)Field(Views.AddView(ViewEnum.InfoPanelView), "infoPanelParkEntrance")).UI_StartFireworkShow());
        });

        [Fact]
        public void TheTutorialsFirstSequenceDrawsItsPanelAndText() => Run(nameof(TheTutorialsFirstSequenceDrawsItsPanelAndText), () =>
        {
            TapThrough(1001, 3, tutorial => Assert.True(((RectTransform)Field(tutorial, "panel")).gameObject.activeInHierarchy));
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

            // The skip hands over the sequence's pack, opened in its ceremony; that and the shop closed, the chain runs on:
            // the build menu's sequence, then the merry-go-round's, whose end shows the terraform button.
            var terraform = (Button)Field(Field(Views.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView), "bottomIcons"), "terraformButton");
            TapThroughTheCeremony().UI_Close();
            Shop.Instance.CloseShopUi();
            TapThrough(1003, 5, tutorial => Assert.False(terraform.gameObject.activeSelf));
            TapThrough(10032, 2, tutorial => Assert.False(terraform.gameObject.activeSelf));
            Assert.True(TutorialManager.Instance.IsSequenceCompleted(10032));
            Assert.True(terraform.gameObject.activeInHierarchy);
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
            TapThrough(1001, 3, tutorial => Assert.False(markers.activeSelf));
            Wallet.Instance.GotoShopView(ShopCategoryEnum.Coins);
            Shop.Instance.CloseShopUi();
            Assert.True(markers.activeInHierarchy);
        });

        // A sequence's steps, each drawn with its text, tapped through.
        static void TapThrough(int sequence, int steps, Action<TutorialView> check)
        {
            for (int step = 1; step <= steps; step++)
            {
                TutorialView tutorial = null;
                for (int f = 0; f < 300 && ((tutorial = Views.GetActiveView<TutorialView>(ViewEnum.TutorialView)) == null || ((Text)Field(tutorial, "TutoText")).text == ""); f++) EngineLoop.Step();
                Assert.Equal((sequence, step), (TutorialManager.Instance.currentTuto.sequence, TutorialManager.Instance.currentTuto.step));
                Assert.Equal(Localization.Instance.GetLocalizedString("tuto__" + sequence + "__" + step), ((Text)Field(tutorial, "TutoText")).text);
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
