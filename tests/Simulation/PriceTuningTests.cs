using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using EventSystem = Evrivik.RCTM.Events.EventSystem;
using static Game.Tests.InThePark;

namespace Game.Tests.Simulation
{
    // Prices set from the info panel's price buttons and slider, for a ride, two shops of one kind at once and the park's
    // entrance, in a park entered as the start program enters it (in a test process of its own, as a park's entry leaves
    // the game's process-wide state behind it).
    public class PriceTuningTests
    {
        [Fact]
        public void PricesOfARideTwoShopsAndTheEntranceAreSetWithinTheirRangeAndTheSimulationReadsThem()
        {
            InThePark.Run(nameof(PricesOfARideTwoShopsAndTheEntranceAreSetWithinTheirRangeAndTheSimulationReadsThem), Run);
        }

        static void Run()
        {
            CloseTheTutorial();

            // A path up from the entrance; beside it a ride and two shops of one kind, dragged from their cards.
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y;
            global::ParkEditor editor = ParkManager.currentParkManager.GetCurrentParkEditor();
            EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
            for (int j = y + 1; j <= y + 10; j++) { editor.addedPaths.Add(world[x, j]); world.SetBlockTileType(Ground(x, j), ParkConstants.TileTextureType.Path); }
            ViewManager.Instance.GetActiveView<TerraformToolSelectionView>(ViewEnum.TerraformToolSelectionView).UI_CancelButton();
            Wallet.Instance.AddSoftCurrency(5000);
            ParkEntity ride = Build("Flat_MerryGoRound", x + 1, y + 1), shop = Build("Shop_Balloons", x - 2, y + 1), other = Build("Shop_Balloons", x - 2, y + 4);
            EngineLoop.RunFrames(30);
            ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_CancelButton();   // the editor's view that the builds left open

            // A finger held on the ride, where the coins it cost still show over it, takes it into the park editor to
            // move it; the editor's cancel button leaves it where it was. The ride is brought to the screen's centre, where
            // the HUD's mission badge shows, at level 7, with all the HUD's bottom icons shown: none of them takes the touch.
            CloseTheTutorial();
            LevelUp(PlayerLevel.GetPreviousXpNeeded(7));
            CloseTheTutorial();
            Vector3 place = ride.gameObject.transform.position;
            Vector2 screen = CentreOn(place);
            Assert.True(Mathf.Abs(screen.x - 960) < 20 && Mathf.Abs(screen.y - 540) < 20, screen.ToString());
            Assert.True(UnityEngine.Object.FindObjectOfType<MissionButton>().badge.activeInHierarchy);
            TouchScreen.Press(screen);
            EngineLoop.RunFrames(30);
            Assert.Equal(ride, Field(editor, "currentParkEntity"));
            Assert.True((bool)Field(editor, "movingParkEntity"));
            TouchScreen.Release();
            EngineLoop.RunFrames(3);
            ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_CancelButton();
            EngineLoop.RunFrames(5);
            Assert.Equal(place, ride.gameObject.transform.position);

            // The ride tapped there by a finger, once the coins that its pick-up collected have shown over it: its price, in the panel's own price
            // text, goes up three and down two from the panel's buttons, then stops at three times its default.
            EngineLoop.RunFrames(30);
            TouchScreen.Tap(screen);
            EngineLoop.RunFrames(5);
            var large = (InfoPanelCollectableEntities)Field(ViewManager.Instance.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView), "currentActiveInfoPanel");
            var brick = ride.construction.GetBrick<CollectableBrick>();
            int price = brick.CurrentPrice, max = 3 * brick.GetDefaultPrice();
            Assert.True(price > 0 && price + 3 < max);
            large.UI_PriceTuningButtonPressed();
            var priceText = Shown<Text>(large, "currentPriceText");
            Assert.Equal(price.ToString(), priceText.text);
            GameObject plus = ((Button)Field(large, "priceButtonPlus")).gameObject, minus = ((Button)Field(large, "priceButtonMinus")).gameObject;
            for (int k = 0; k < 3; k++) Press(large, plus, large.UI_PriceTuningPlusButtonPressed);
            Assert.Equal((price + 3).ToString(), priceText.text);
            for (int k = 0; k < 2; k++) Press(large, minus, large.UI_PriceTuningMinusButtonPressed);
            Assert.Equal(price, brick.CurrentPrice);
            large.UI_PriceTuningButtonPressed();
            Assert.Equal(price + 1, brick.CurrentPrice);
            var basic = ride.construction.GetBrick<BasicBrick>();
            Assert.Equal(basic.PeepsPerHourPresimulation * (price + 1), basic.CashFlowPresimulation, 3);
            large.UI_PriceTuningButtonPressed();
            for (int k = 0; k < 3 * max; k++) large.UI_PriceTuningPlusButtonPressed();
            large.UI_PriceTuningButtonPressed();
            Assert.Equal(max, brick.CurrentPrice);

            // A shop tapped, "apply to all" checked, the slider moved to its middle: both shops, and one placed after, take the price.
            large = (InfoPanelCollectableEntities)Open(shop);
            var shopBrick = shop.construction.GetBrick<CollectableBrick>();
            int shopMax = 3 * shopBrick.GetDefaultPrice();
            large.UI_PriceTuningCheckBoxPressed();
            large.UI_PriceTuningButtonPressed();
            ((Slider)Field(large, "priceSlider")).normalizedValue = 0.5f;
            large.UI_OnPriceSliderValueChanged();
            large.UI_PriceTuningButtonPressed();
            Assert.Equal(Mathf.RoundToInt(0.5f * shopMax), shopBrick.CurrentPrice);
            Assert.Equal(shopBrick.CurrentPrice, other.construction.GetBrick<CollectableBrick>().CurrentPrice);
            Assert.Equal(shopBrick.CurrentPrice, Build("Shop_Balloons", x - 2, y + 7).construction.GetBrick<CollectableBrick>().CurrentPrice);   // and one placed after

            // The entrance's ticket booth tapped: its price goes down one from the button, then up to the slider's top, three
            // times its default, where the plus button stops; the simulation reads it as too expensive.
            ParkEntrance entrance = ParkManager.currentPark.GetParkEntrance();
            int entrancePrice = entrance.GetCurrentPrice();
            CloseTheTutorial();
            Tap(Ground(32, -3));
            var entrancePanel = (InfoPanelParkEntrance)Field(ViewManager.Instance.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView), "infoPanelParkEntrance");
            Assert.True(entrancePanel.gameObject.activeSelf);
            entrancePanel.UI_PriceTuningButtonPressed();
            entrancePanel.UI_PriceTuningMinusButtonPressed();
            entrancePanel.UI_PriceTuningButtonPressed();
            Assert.Equal(entrancePrice - 1, entrance.GetCurrentPrice());
            int entranceMax = Mathf.FloorToInt(3 * Evrivik.RCTM.AI.SimulationManager.Instance.ParkEntranceDefaultPrice);
            entrancePanel.UI_PriceTuningButtonPressed();
            ((Slider)Field(entrancePanel, "priceSlider")).normalizedValue = 1;
            entrancePanel.UI_OnPriceSliderValueChanged();
            entrancePanel.UI_PriceTuningPlusButtonPressed();
            entrancePanel.UI_PriceTuningButtonPressed();
            Assert.Equal(entranceMax, entrance.GetCurrentPrice());
            Assert.Equal(EntrancePriceBonusTypeEnum.TooExpensive, entrance.GetPriceBonusRatioStatus());

            // At the level that unlocks it, the panel's fireworks button opens the fireworks show.
            Account.Instance.AddXP(PlayerLevel.GetPreviousXpNeeded(MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency));
            entrancePanel.UI_StartFireworkShow();
            EngineLoop.RunFrames(5);
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.FireworkShowView));

            // The park's save holds the prices.
            EngineLoop.RunFrames(5);
            ParkSaveData saved = SaveData<Park, ParkSaveData>.LoadSaveData(false, null);
            Assert.Equal(entranceMax, saved.parkEntranceSaveData.currentPrice);
            Assert.Equal(max, saved.currentPrice[saved.identificationName.IndexOf("Flat_MerryGoRound")]);
            Assert.Equal(new[] { shopBrick.CurrentPrice, shopBrick.CurrentPrice, shopBrick.CurrentPrice }, saved.identificationName.Select((id, i) => (id, i)).Where(e => e.id == "Shop_Balloons").Select(e => saved.currentPrice[e.i]));
        }

        static InfoPanel Open(ParkEntity entity)
        {
            Tap(entity.gameObject.transform.position);
            var view = ViewManager.Instance.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView);
            Assert.NotNull(view);
            return (InfoPanel)Field(view, "currentActiveInfoPanel");
        }
    }
}
