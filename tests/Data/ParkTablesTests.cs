/*
 * Runs two park scenarios through InThePark.Run, which takes each test's name and body; Ground and
 * PaveUpFromTheEntrance come from the statically imported InThePark. BuildAndVisit places six
 * kinds of entity by sending the editor's build-state, drag and confirm events. It checks each
 * charge, then checks that every entity is present and connected to the entrance. It then steps
 * the engine for 6000 frames, sampling guests to collect what they visited and to catch one
 * leaving. BuyAPlot presses the first expansion's marker button and checks the plot unlocks at its
 * price. Both bodies share the wallet, card inventory and park manager singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Data
{
    // The park's shipped tables: a new player, started as the start program starts, enters the main park, builds each
    // kind of building from the build menu, guests come, ride, eat and leave, and a plot is bought.
    public class ParkTablesTests
    {
        [Fact]
        public void EachKindIsBuiltFromTheBuildMenuAndGuestsRideEatAndLeave() => InThePark.Run(nameof(EachKindIsBuiltFromTheBuildMenuAndGuestsRideEatAndLeave), BuildAndVisit);

        [Fact]
        public void APlotIsBoughtFromItsMarker() => InThePark.Run(nameof(APlotIsBoughtFromItsMarker), BuyAPlot);

        static void BuildAndVisit()
        {
            // Every placement below is offset from the entrance block's grid index.
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y;
            // Paving is done before any placement, because the ConnectedToEntrance check at the
            // end needs each entity to sit beside these tiles above the entrance.
            PaveUpFromTheEntrance();

            // The placed entities are compared with these names after sorting, so the park must
            // end up with exactly these six and nothing else.
            string[] ids = { "Flat_MerryGoRound", "Resto_Burger", "Shop_Balloons", "Utilities_Bathroom", "Prop_Bench", "Utilities_Janitor" };
            // The 5000 coins go on top of the start balance, so all six placing costs can be paid.
            Wallet.Instance.AddSoftCurrency(5000);
            for (int k = 0; k < ids.Length; k++)
            {
                // The cast throws if a name resolves to a card that is not a BaseParkEntityData.
                // Its width and placingCost are used below.
                var card = (BaseParkEntityData)CardDatabase.GetCardByIdentificationName(ids[k]);
                CardInventory.Instance.AddCard(new OwnedCard(card, 1));
                // The balance is taken just before this placement, so the check after confirm
                // isolates this one card's cost.
                ulong coins = Wallet.Instance.SoftCurrency;
                // Dragged from its card to the tile beside the path, then confirmed.
                Vector3 screen = Camera.main.WorldToScreenPoint(Ground(k % 2 == 0 ? x + 1 : x - card.width, y + 1 + 3 * (k / 2)));
                // Each placement enters the building state, drags the card to the screen point,
                // lets ten frames pass, confirms, and waits ten more frames before the wallet is
                // read.
                EventSystem.Dispatch(GameStateEvent.EntityBuildingState);
                EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity, new DragBuildingNewParkEntityCommandStruct { parkEntityData = card, pos = new Vector2(screen.x, screen.y) });
                EngineLoop.RunFrames(10);
                EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
                EngineLoop.RunFrames(10);
                Assert.Equal(coins - card.placingCost, Wallet.Instance.SoftCurrency);
            }
            List<ParkEntity> placed = ParkManager.currentPark.GetParkEntities();
            // Sorting both sides makes the placement order irrelevant while still requiring
            // matching counts.
            Assert.Equal(ids.OrderBy(id => id), placed.Select(e => e.parkEntityData.identificationName).OrderBy(id => id));
            // The identification name is the failure message, so a disconnected entity is named in
            // the result.
            Assert.All(placed, e => Assert.True(e.ConnectedToEntrance, e.parkEntityData.identificationName));

            // The private instance field "actor" is read by reflection. GetField returns null if
            // that name does not exist, and the GetValue below would then throw.
            FieldInfo actorField = typeof(PeepComponent).GetField("actor", BindingFlags.Instance | BindingFlags.NonPublic);
            var visited = new HashSet<string>();
            var seen = new HashSet<PeepComponent>();
            // Guests are sampled on frames 0, 30, …, 5970, which is 200 samples over 6000 steps.
            for (int frame = 0; frame < 6000; frame++)
            {
                EngineLoop.Step();
                if (frame % 30 != 0) continue;
                foreach (PeepComponent peep in ParkManager.currentPark.PeepSpawner.PeepContainer.GetComponentsInChildren<PeepComponent>())
                {
                    // seen keeps every peep ever sampled, so a guest destroyed later stays in the
                    // set for the final check.
                    seen.Add(peep);
                    // The visited ids of all guests are merged, so one visit by any guest
                    // satisfies the checks below.
                    visited.UnionWith(((Evrivik.RCTM.AI.Actor)actorField.GetValue(peep)).visitedEntitiesId);
                }
            }
            Assert.Contains("Flat_MerryGoRound", visited);
            Assert.Contains("Resto_Burger", visited);
            // Unity's equality reports a destroyed component as null, so this passes once any
            // sampled guest has been destroyed.
            Assert.Contains(seen, peep => peep == null);   // gone: left the park
        }

        static void BuyAPlot()
        {
            // Index 0 throws if the park has no expansions.
            ParkExpansion plot = ParkManager.currentParkManager.GetParkExpansions()[0];
            ulong coins = Wallet.Instance.SoftCurrency;

            // The purchase goes through the marker found by the plot's ID, the same path a
            // player's tap on its button takes.
            ParkExpansionIconMarkerManager.Instance.GetIconMarkerFromID(plot.ParkExpansionID).UI_BuyButton();

            Assert.False(plot.IsLocked());
            Assert.Equal(coins - plot.CostToPurchase, Wallet.Instance.SoftCurrency);
        }
    }
}
