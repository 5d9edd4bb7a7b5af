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
    // The colour screen, in a park entered by the game's own flow: it opens for a placed bench from the park editor's
    // colour button and from the info panel's, closes by its cancel button, and the park takes a tap on the bench after
    // it. A park's entry leaves the game's process-wide state behind it, so the test runs in a process of its own.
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
            SupplyPrefabParts();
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

            // From the info panel that the tap opened.
            views.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView).UI_ColorSelectionButton();
            CancelTheColourScreenAndTap(bench);
        }

        static void CancelTheColourScreenAndTap(ParkEntity bench)
        {
            ViewManager views = ViewManager.Instance;
            EngineLoop.RunFrames(3);
            var colours = views.GetActiveView<ColorSelectionHUDView>(ViewEnum.ColorSelectionHUDView);
            Assert.NotNull(colours);
            Assert.False(views.IsActiveView(ViewEnum.InfoPanelView));
            colours.UI_CancelButton();
            EngineLoop.RunFrames(3);
            Assert.False(views.IsActiveView(ViewEnum.ColorSelectionHUDView));

            Vector3 screen = Camera.main.WorldToScreenPoint(bench.gameObject.transform.position);
            typeof(global::ParkEditor).GetMethod("OnTapHandler", Fields).Invoke(ParkManager.currentParkManager.GetCurrentParkEditor(), new object[] { new Vector2(screen.x, screen.y) });
            EngineLoop.RunFrames(3);
            Assert.True(views.IsActiveView(ViewEnum.InfoPanelView));
        }

        // What the screens' prefabs hold and the blank placeholders don't: the info panel's small panel (its field
        // names the abstract panel type) and its panels hidden until one is shown, the colour screen's three part
        // buttons, and the colour card's cost part pointing at its own card.
        static void SupplyPrefabParts()
        {
            InfoPanelPrefab();
            var colours = Resources.Load<GameObject>("ColorSelectionHUDView").GetComponent<ColorSelectionHUDView>();
            typeof(ColorSelectionHUDView).GetField("categoryButtons", Fields).SetValue(colours,
                Enumerable.Range(0, 3).Select(i => Resources.Load<GameObject>("Views/ColorPartButton" + i).GetComponent<ColorPartButton>()).ToArray());
            var colourCard = (BuildMenuCardUI)typeof(ColorSelectionHUDView).GetField("buildMenuCardUIPrefab", Fields).GetValue(colours);
            typeof(CardCostUI).GetField("cardUI", Fields).SetValue(colourCard.GetComponent<CardCostUI>(), colourCard);
        }
    }
}
