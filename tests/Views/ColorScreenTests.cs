using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;
using EventSystem = Evrivik.RCTM.Events.EventSystem;
using static Game.Tests.InThePark;

namespace Game.Tests.Views
{
    // A placed bench's colour screen and info panel, in a park entered by the game's own flow: the colour
    // screen opens from the park editor's colour button and from the info panel's, recolours the bench with an owned
    // card that a finger picks from its list, closes by its cancel button, and the park takes a tap on the bench after
    // it; the info panel's path button paves under the bench, its move button moves it, and its back button closes it. A
    // park's entry leaves the game's process-wide state behind it, so the test runs in a process of its own.
    public class ColorScreenTests
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic;

        [Fact]
        public void TheColourScreenOpensFromTheEditorAndTheInfoPanelClosesAndTheParkTakesTapsAfter()
        {
            InThePark.Run(nameof(TheColourScreenOpensFromTheEditorAndTheInfoPanelClosesAndTheParkTakesTapsAfter), Run);
        }

        static void Run()
        {
            ViewManager views = ViewManager.Instance;

            // A bench dragged from its card beside the entrance and confirmed.
            World world = ParkManager.currentParkManager.GetWorld();
            var card = (BaseParkEntityData)CardDatabase.GetCardByIdentificationName("Prop_Bench");
            CardInventory.Instance.AddCard(new OwnedCard(card, 1));
            Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3((world.EntranceBlock.index.x - 30) * 10 + 5, 0, (world.EntranceBlock.index.y - 29) * 10 + 5));
            EventSystem.Dispatch(GameStateEvent.EntityBuildingState);
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity, new DragBuildingNewParkEntityCommandStruct { parkEntityData = card, pos = new Vector2(screen.x, screen.y) });
            EngineLoop.RunFrames(10);
            views.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
            EngineLoop.RunFrames(10);
            ParkEntity bench = ParkManager.currentPark.GetParkEntities().Single(e => e.parkEntityData.identificationName == "Prop_Bench");

            // From the park editor: the bench moved, then its colour button.
            EventSystem.Dispatch(ParkEditorEvent.BeginConstructionOnParkEntity, new ParkEntityConstructionEventParamter { parkEntityUnderConstruction = bench });
            EngineLoop.RunFrames(3);
            views.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ColorSelectionButton();
            CancelTheColourScreenAndTap(bench);

            // From the info panel that the tap opened, with a red card owned: the red card dragged up recolours the bench.
            CardInventory.Instance.AddCard(new OwnedCard(CardDatabase.GetCardByIdentificationName("Color_Red"), 1));
            views.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView).UI_ColorSelectionButton();
            CancelTheColourScreenAndTap(bench, "Color_Red");

            // The props panel's own path button paves under the bench, and its on mark shows.
            var panel = views.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView);
            var props = (InfoPanelProps)Field(panel, "infoPanelProps");
            Assert.True(props.gameObject.activeSelf);
            bool paved = bench.hasPathTextureBase;
            Press(props, (GameObject)Field(props, "pathToggleButton"), props.UI_OnPathToggleButtonPressed);
            EngineLoop.RunFrames(3);
            Assert.NotEqual(paved, bench.hasPathTextureBase);
            Assert.Equal(bench.hasPathTextureBase, ((GameObject)Field(props, "pathOn")).activeInHierarchy);
            Assert.NotEqual(bench.hasPathTextureBase, ((GameObject)Field(props, "pathOff")).activeInHierarchy);

            // Its move button takes the bench into the park editor, whose cancel button ends the move.
            panel.UI_MoveButtonPressed();
            EngineLoop.RunFrames(3);
            Assert.False(views.IsActiveView(ViewEnum.InfoPanelView));
            views.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_CancelButton();
            EngineLoop.RunFrames(5);
            Assert.Equal(global::ParkEditor.ParkState.RegularMode, global::ParkEditor.GetCurrentParkState());

            // Tapped again, the panel opens and its back button closes it.
            Tap(bench.gameObject.transform.position);
            views.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView).OnBackButtonPressedCallBack();
            EngineLoop.RunFrames(3);
            Assert.False(views.IsActiveView(ViewEnum.InfoPanelView));
        }

        static void CancelTheColourScreenAndTap(ParkEntity bench, string colour = null)
        {
            ViewManager views = ViewManager.Instance;
            EngineLoop.RunFrames(3);
            var colours = views.GetActiveView<ColorSelectionHUDView>(ViewEnum.ColorSelectionHUDView);
            Assert.NotNull(colours);
            Assert.False(views.IsActiveView(ViewEnum.InfoPanelView));
            if (colour == null)
            {
                // Its three part buttons are its own, one a part, and each one's part, selected, shows as selected.
                var parts = (ColorPartButton[])Field(colours, "categoryButtons");
                var buttons = parts.Select(p => (UnityEngine.UI.Button)Field(p, "button")).ToArray();
                Assert.Equal(3, buttons.Distinct().Count());
                for (int i = parts.Length - 1; i >= 0; i--)
                {
                    Assert.True(buttons[i].transform.IsChildOf(parts[i].transform) && buttons[i].transform.IsChildOf(colours.transform));
                    colours.UI_SelectColorPart(i);
                    EngineLoop.RunFrames(10);
                    Assert.Equal((EntityColorParts)i, Field(colours, "currentSelectedPart"));
                    Assert.Equal(parts.Select((p, k) => k == i), parts.Select(p => ((RectTransform)Field(p, "selected")).gameObject.activeSelf));
                }
            }
            else
            {
                // The new player's tutorial closed first, by taps, as its panels hold back the touches from the screens.
                CloseTheTutorial();
                // The card pressed by a finger where it shows in the screen's list, and dragged up.
                BuildMenuCardUI card = colours.GetComponentsInChildren<BuildMenuCardUI>().Single(c => c.entity.identificationName == colour);
                Vector2 at = new Vector2(card.transform.position.x, card.transform.position.y);
                TouchScreen.Press(at);
                EngineLoop.Step();
                TouchScreen.MoveTo(at + new Vector2(0, 200));
                EngineLoop.Step();
                TouchScreen.Release();
                EngineLoop.Step();
                var component = (ParkEntityComponent)Field(colours, "currentParkEntityComponent");
                var part = (EntityColorParts)Field(colours, "currentSelectedPart");
                var filter = (CoasterColorPartFilters)Field(colours, "currentFilter");
                Assert.Equal(colour, component.GetCustomColorId(part, filter));
                Assert.False(component.IsDefaultColor(part, filter));
            }
            colours.UI_CancelButton();
            EngineLoop.RunFrames(3);
            Assert.False(views.IsActiveView(ViewEnum.ColorSelectionHUDView));

            Vector3 screen = Camera.main.WorldToScreenPoint(bench.gameObject.transform.position);
            typeof(global::ParkEditor).GetMethod("OnTapHandler", Fields).Invoke(ParkManager.currentParkManager.GetCurrentParkEditor(), new object[] { new Vector2(screen.x, screen.y) });
            EngineLoop.RunFrames(3);
            Assert.True(views.IsActiveView(ViewEnum.InfoPanelView));
        }
    }
}
