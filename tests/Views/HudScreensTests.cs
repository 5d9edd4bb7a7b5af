using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using EventSystem = Evrivik.RCTM.Events.EventSystem;
using static Game.Tests.InThePark;

namespace Game.Tests.Views
{
    // Screens that the HUD's buttons open, in a park entered by the game's own flow, with their shipped content.
    public class HudScreensTests
    {
        // The statistics screen opens (its toggles and filters popping in) with no errors; on the park value's map a finger
        // taps each of its six filters, its own texts show the park's total value (a bench built), and its own question mark
        // shows its tooltip bubble.
        [Fact]
        public void TheHeatmapTooltipShows() => InThePark.Run(nameof(TheHeatmapTooltipShows), () =>
        {
            var errors = new System.IO.StringWriter();
            System.Console.SetError(errors);
            World world = ParkManager.currentParkManager.GetWorld();
            Build("Prop_Bench", world.EntranceBlock.index.x + 1, world.EntranceBlock.index.y + 2);
            Object.FindObjectOfType<MainHudBottomIcons>().UI_FinanceButton();
            EngineLoop.RunFrames(60);
            var heatmaps = ViewManager.Instance.GetActiveView<HeatmapsView>(ViewEnum.HeatmapsView);
            heatmaps.GetComponentsInChildren<GenericCategoryToggle>().Single(t => t.heatmapsCategory == HeatmapsView.HeatmapType.Value).IsOn = true;
            EngineLoop.RunFrames(60);
            var filters = (CategoryButton[])Field(heatmaps, "categoryButtons");
            foreach (CategoryButton filter in filters)
            {
                Assert.Same(filter, TouchedAt(filter.transform.position)?.GetComponentInParent<CategoryButton>());
                heatmaps.UI_SetCategoryFilter(System.Array.IndexOf(filters, filter));
                Assert.True(((GameObject)Field(filter, "selected")).activeSelf);
            }
            Assert.DoesNotContain("Coroutine couldn't be started", errors.ToString());
            EngineLoop.RunFrames(30);
            var label = (Text)Field(heatmaps, "totalAmountLabelText");
            var total = (Text)Field(heatmaps, "totalAmountValueText");
            var mark = (RectTransform)Field(heatmaps, "questionMark");
            Assert.All(new Component[] { label, total, mark }, c => Assert.True(c.transform.IsChildOf(heatmaps.transform)));
            Assert.Equal(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("view__heatmaps__total_all"), label.text);
            ulong value = ParkManager.currentPark.GetParkEntities().Aggregate(0UL, (sum, e) => sum + e.TotalInstanceValue);
            Assert.True(value > 0);
            Assert.Equal(Evrivik.RCTM.L10N.Localization.Instance.StringFormatParkValue((long)value, false), total.text);
            Assert.False(((GameObject)Field(heatmaps, "loadingOverlay")).activeSelf);
            Assert.True(mark.gameObject.activeSelf);

            StatTooltip tooltip = heatmaps.GetComponentsInChildren<StatTooltip>(true).Single();
            var bubble = (GameObject)Field(tooltip, "bubble");
            Assert.False(bubble.activeSelf);

            heatmaps.UI_ShowHeatmapTooltip(tooltip);
            EngineLoop.RunFrames(2);
            Assert.True(bubble.activeSelf);
            Assert.NotEqual("", ((Text)Field(tooltip, "tooltipName")).text);
        });

        // The rate popup (as the level-up flow opens it): a star tapped, then the rating sent.
        [Fact]
        public void AStarIsTappedInTheRatePopup() => InThePark.Run(nameof(AStarIsTappedInTheRatePopup), () =>
        {
            ViewManager.Instance.AddView(ViewEnum.ModalRateTheApp);
            EngineLoop.RunFrames(3);
            var rate = ViewManager.Instance.GetActiveView<RateTheAppPopupView>(ViewEnum.ModalRateTheApp);
            var stars = (Image[])Field(rate, "stars");
            Assert.Equal(5, stars.Length);

            rate.UI_SelectStar(4);
            Assert.Equal(new[] { false, false, false, false, true }, stars.Select(s => s.gameObject.activeSelf));
            rate.UI_OnRateClicked();
            EngineLoop.RunFrames(3);
            Assert.True(PlayerNotificationPopupManager.Instance.HasDismissedRatePopup);
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ModalRateTheApp));
        });

        // Edit mode starts in the normal tap mode: a first tap by a finger on a bench at the screen's centre, where the edit
        // mode's info text shows, picks it up instead of storing it.
        [Fact]
        public void EditModePicksABuildingUpOnTheFirstTap() => InThePark.Run(nameof(EditModePicksABuildingUpOnTheFirstTap), () =>
        {
            World world = ParkManager.currentParkManager.GetWorld();
            ParkEntity bench = Build("Prop_Bench", world.EntranceBlock.index.x + 1, world.EntranceBlock.index.y + 2);
            ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_CancelButton();   // the editor's view that the build left open
            Object.FindObjectOfType<MainHudBottomIcons>().UI_GoToParkEditorMode();
            EngineLoop.RunFrames(10);
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.EditModeHUDView));
            ViewManager.Instance.GetActiveView<ChristyMessagePopupView>(ViewEnum.CHRISTY_MESSAGE_POPUP).UI_OKPressed();   // the mode's first message
            global::ParkEditor editor = ParkManager.currentParkManager.GetCurrentParkEditor();
            Assert.False(editor.isFastTapOn);

            Vector3 place = bench.gameObject.transform.position;
            Vector2 screen = CentreOn(place);
            Assert.True(Mathf.Abs(screen.x - 960) < 20 && Mathf.Abs(screen.y - 540) < 20, screen.ToString());
            TouchScreen.Tap(screen);
            EngineLoop.RunFrames(3);
            Assert.Contains(bench, ParkManager.currentPark.GetParkEntities());
            Assert.Equal(bench, Field(editor, "currentParkEntity"));
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.ParkEditorView));
        });

        // The terraform screen opens (its tools popping in, meanwhile taking no touch elsewhere) with no errors, a finger
        // reaches each of its tools, a finger's stroke from the screen's centre paints path with the tool it opens on, and in
        // its fence menu a second fence is chosen and drawn.
        [Fact]
        public void ASecondFenceIsChosenFromTheFenceMenuAndDrawn() => InThePark.Run(nameof(ASecondFenceIsChosenFromTheFenceMenuAndDrawn), () =>
        {
            var errors = new System.IO.StringWriter();
            System.Console.SetError(errors);
            CloseTheTutorial();
            Account.Instance.PlayerLevel = 7;   // fences open at level 7
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x + 3, y = world.EntranceBlock.index.y + 3;
            CentreOn(Ground(x - 6, y));   // grass
            Object.FindObjectOfType<MainHudBottomIcons>().UI_TerraformButton();
            var terraform = ViewManager.Instance.GetActiveView<TerraformToolSelectionView>(ViewEnum.TerraformToolSelectionView);
            var tools = (GenericCategoryToggle[])Field(terraform, "toggles");
            for (int frame = 0; frame < 20; frame++)
            {
                EngineLoop.Step();
                GameObject touched = TouchedAt(new Vector2(300, 300));   // away from the tools
                Assert.DoesNotContain(tools, tool => touched != null && touched.transform.IsChildOf(tool.transform));
            }
            EngineLoop.RunFrames(40);
            foreach (GenericCategoryToggle tool in tools)
                Assert.Same(tool, TouchedAt(tool.transform.position)?.GetComponentInParent<GenericCategoryToggle>());
            Assert.DoesNotContain("Coroutine couldn't be started", errors.ToString());
            // With the path tool that the screen opens on, a finger's stroke from the screen's centre to the next tile up paints both.
            Vector2 centre = new Vector2(960, 540), up = Camera.main.WorldToScreenPoint(Ground(x - 6, y + 1));
            WorldBlock[] stroke = { world.GetBlockAtPosition(CameraUtils.ScreenToGround(centre)), world.GetBlockAtPosition(CameraUtils.ScreenToGround(up)) };
            Assert.All(stroke, tile => Assert.True(tile.IsUsingGrassTexture()));
            TouchScreen.Press(centre);
            EngineLoop.Step();
            TouchScreen.MoveTo(up);
            EngineLoop.Step();
            TouchScreen.Release();
            EngineLoop.RunFrames(3);
            Assert.All(stroke, tile => Assert.Equal(ParkConstants.TileTextureType.Path, tile.GetTileTextureType()));
            var menu = (FenceMenu)Field(terraform, "fenceMenu");
            terraform.UI_OpenMenu(menu);
            TerraformFenceButton[] fences = menu.GetComponentsInChildren<TerraformFenceButton>();
            TerraformFenceButton second = fences.First(f => f.FenceButtonID != TerraformToolSelectionView.selectedFenceTypeID);

            terraform.UI_FenceTypeSelected(second);
            Assert.Equal(second.FenceButtonID, TerraformToolSelectionView.selectedFenceTypeID);
            Assert.False(menu.FenceMenuOpened);

            // Drawn along two grass tiles beside the entrance by a press and a drag.
            Vector3 from = Camera.main.WorldToScreenPoint(Ground(x, y)), to = Camera.main.WorldToScreenPoint(Ground(x, y + 1));
            global::ParkEditor editor = ParkManager.currentParkManager.GetCurrentParkEditor();
            Input(editor, "OnScreenInputHandler", new Vector2(from.x, from.y));
            Input(editor, "OnDragHandler", new Vector2(from.x, from.y), new Vector2(to.x, to.y));
            Assert.Equal(second.FenceButtonID, world[x, y].GetFenceID());
            Assert.Equal(second.FenceButtonID, world[x, y + 1].GetFenceID());
        });

        // The HUD's debug button opens the debug controls, whose push-note test schedules a note on the device and says
        // so in a dialog, and whose fix-all-rides repairs a broken ride.
        [Fact]
        public void TheDebugButtonOpensTheDebugControlsWhosePushNoteAndFixAllRidesAct() => InThePark.Run(nameof(TheDebugButtonOpensTheDebugControlsWhosePushNoteAndFixAllRidesAct), () =>
        {
            var hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
            var controls = (GameObject)Field(hud, "extraDevelopmentControls");
            Assert.False(controls.activeSelf);
            hud.UI_DebugButton();
            Assert.True(controls.activeSelf);

            hud.UI_DebugPushNoteButton();
            EngineLoop.RunFrames(3);
            Assert.Contains(localnotifications.evrivik.com.localnotificationsmanager.LocalNotifications.Scheduled.Values, n => n.text == "Here is a push note, enjoy!");
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.GAME_DIALOG));

            World world = ParkManager.currentParkManager.GetWorld();
            Wallet.Instance.AddSoftCurrency(5000);
            BreakableBrick brick = Build("Flat_MerryGoRound", world.EntranceBlock.index.x + 1, world.EntranceBlock.index.y + 1).construction.GetBrick<BreakableBrick>();
            brick.BreakRide(true);
            Assert.True(brick.IsBroken);
            hud.UI_DebugFixAllBrokenRides();
            Assert.False(brick.IsBroken);
        });

        // The HUD's guest count follows the park's guests as they grow by dozens (rides, a restaurant and a shop built beside a path
        // from the entrance): within seconds of the game's clock it shows the park's count.
        [Fact]
        public void TheHudsGuestCountCatchesUpWithTheParksGuests() => InThePark.Run(nameof(TheHudsGuestCountCatchesUpWithTheParksGuests), () =>
        {
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y;
            PaveUpFromTheEntrance();
            var hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
            int before = hud.GetCurrentPeepAmountValue();
            Wallet.Instance.AddSoftCurrency(5000);
            Build("Flat_MerryGoRound", x + 1, y + 1);
            Build("Resto_Burger", x - 2, y + 1);
            Build("Shop_Balloons", x + 1, y + 4);
            Build("Flat_WaterGun", x - 2, y + 4);
            Build("Flat_HammerGame", x + 1, y + 7);
            EngineLoop.RunFrames(300);   // ten seconds of the game's clock
            int guests = ParkManager.currentParkManager.GetCurrentPeepCount();
            Assert.True(guests >= before + 10, $"{before} -> {guests}");
            Assert.Equal(guests, hud.GetCurrentPeepAmountValue());
        });

        static void Input(object editor, string handler, params object[] positions) =>
            typeof(global::ParkEditor).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(editor, positions);
    }
}
