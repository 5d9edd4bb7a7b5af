using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Simulation
{
    // The park's running screens on the shipped data, in a park entered as the start program enters it (in a test
    // process of its own, as a park's entry leaves the game's process-wide state behind it).
    public class RunningScreensTests
    {
        [Fact]
        public void GuestsAndStaffWalkBubblesPayAndOpenTheGuestAndTheFinanceButtonOpensTheHeatmaps()
        {
            InThePark.Run(nameof(GuestsAndStaffWalkBubblesPayAndOpenTheGuestAndTheFinanceButtonOpensTheHeatmaps), Run);
        }

        static void Run()
        {
            ViewManager views = ViewManager.Instance;
            Assert.True(views.IsActiveView(ViewEnum.ParkEntitiesIconMarkersView) && views.IsActiveView(ViewEnum.ThoughtBubblesView));

            // A path up from the entrance and, beside it, a ride, a restaurant, a janitor and an entertainer, dragged from
            // their cards as the build menu drags them.
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y;
            PaveUpFromTheEntrance();
            Wallet.Instance.AddSoftCurrency(5000);
            ParkEntity ride = Build("Flat_MerryGoRound", x + 1, y + 1), janitor = Build("Utilities_Janitor", x + 1, y + 4);
            Build("Resto_Burger", x - 2, y + 1);
            ParkEntity entertainer = Build("Utilities_Entertainer_Panda", x - 1, y + 4);
            Assert.True(views.IsActiveView(ViewEnum.ParkEntitiesIconMarkersView) && views.IsActiveView(ViewEnum.ThoughtBubblesView));
            StaffPeepComponent[] staff = { janitor.construction.GetBrick<StaffBrick>().staff, entertainer.construction.GetBrick<StaffBrick>().staff };
            Vector3[] staffStart = staff.Select(s => s.transform.position).ToArray();

            // Guests come (ParkTablesTests follows them through the park), thought bubbles show, the staff walk (from the
            // entrance, to which their walks also lead back).
            bool thought = false;
            bool[] walked = new bool[2];
            for (int frame = 0; frame < 6000; frame++)
            {
                EngineLoop.Step();
                thought |= frame % 30 == 0 && UnityEngine.Object.FindObjectOfType<PeepThoughtBubbleComponent>() != null;
                for (int i = 0; i < 2; i++) walked[i] |= staff[i].transform.position != staffStart[i];
            }
            Assert.True(thought);
            Assert.All(walked, Assert.True);

            // The ride's income is in the scale of the simulation's own comment: a guest stays 60 seconds in a ride, so a
            // place in it serves 60 guests an hour, and the ride no more than 60 an hour for each guest in the park.
            var basic = ride.construction.GetBrick<BasicBrick>();
            Assert.Equal(60 * basic.LoadPresimulation, basic.PeepsPerHourPresimulation, 2);
            Assert.InRange(basic.PeepsPerHourPresimulation, 1, 60 * Evrivik.RCTM.AI.SimulationManager.Instance.GetPeepsInThePark());

            // The ride's collect bubble, once its cash passes the collect mark, pays its cash on a tap. The cash comes in on
            // the game's clock (real time), so the wait is in seconds, as a player's.
            ParkEntityIconMarker marker = ParkEntitiesIconMarkerManager.Instance.GetIconMarker(ride);
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 120 && marker.currentMarker == ParkEntityIconMarker.Marker.None;) EngineLoop.Step();
            Assert.Contains(marker.currentMarker, new[] { ParkEntityIconMarker.Marker.Collect, ParkEntityIconMarker.Marker.CollectFull });
            ulong coins = Wallet.Instance.SoftCurrency;
            ulong cash = (ulong)ride.construction.GetBrick<CollectableBrick>().Cash;
            marker.UI_IconMarkerButtonPressed();
            Assert.Equal(coins + cash, Wallet.Instance.SoftCurrency);
            // The coins' feedback over the ride hides at the end of its clip: a tap on the ride then reaches it and opens
            // its info panel.
            // A guest's thought bubble that passes over the ride takes a tap there, so the tap waits for none to be there.
            EngineLoop.RunFrames(60);
            Vector3 at = Camera.main.WorldToScreenPoint(ride.gameObject.transform.position);
            for (int frame = 0; frame < 600 && TouchedAt(at)?.GetComponentInParent<PeepThoughtBubbleComponent>() != null; frame++) EngineLoop.Step();
            TouchScreen.Tap(at);
            EngineLoop.RunFrames(5);
            Assert.True(views.IsActiveView(ViewEnum.InfoPanelView));

            // A collector booth beside the buildings offers to collect them all, and pays on a tap.
            ParkEntity booth = Build("Utilities_Collector", x + 1, y + 7);
            ParkEntityIconMarker boothMarker = ParkEntitiesIconMarkerManager.Instance.GetIconMarker(booth);
            for (int frame = 0; frame < 3000 && boothMarker.currentMarker != ParkEntityIconMarker.Marker.CollectAll; frame++) EngineLoop.Step();
            coins = Wallet.Instance.SoftCurrency;
            boothMarker.UI_IconMarkerButtonPressed();
            Assert.True(Wallet.Instance.SoftCurrency > coins);

            // A guest's thought bubble opens the guest's view.
            PeepThoughtBubbleComponent bubble = null;
            for (int frame = 0; frame < 6000 && (bubble = UnityEngine.Object.FindObjectOfType<PeepThoughtBubbleComponent>()) == null; frame++) EngineLoop.Step();
            bubble.OnIconTapped();
            Assert.True(views.IsActiveView(ViewEnum.PeepView));
            // The thought and the guest's age and favourite food are shown in words, not as text ids.
            var peepView = views.GetActiveView<Evrivik.RCTM.Views.PeepView>(ViewEnum.PeepView);
            Assert.Contains(((UnityEngine.UI.Text)Field(peepView, "ageValueText")).text, new[] { "Kid", "Teen", "Adult" });
            Assert.DoesNotContain("__", ((UnityEngine.UI.Text)Field(peepView, "favoriteFoodValueText")).text);
            string thoughtText = ((UnityEngine.UI.Text)Field(bubble, "messageTxt")).text;
            Assert.True(thoughtText.Length > 0 && !thoughtText.Contains("__") && !thoughtText.Contains("{"), thoughtText);

            // The finance button opens the heatmaps over the icon markers (their text markers show the values), the
            // thought bubbles closed; closing the heatmaps brings the bubbles back.
            UnityEngine.Object.FindObjectOfType<MainHudBottomIcons>().UI_FinanceButton();
            EngineLoop.RunFrames(30);
            Assert.True(views.IsActiveView(ViewEnum.HeatmapsView) && views.IsActiveView(ViewEnum.ParkEntitiesIconMarkersView));
            Assert.False(views.IsActiveView(ViewEnum.ThoughtBubblesView));
            views.GetActiveView<HeatmapsView>(ViewEnum.HeatmapsView).UI_CloseButton();
            EngineLoop.RunFrames(30);
            Assert.True(views.IsActiveView(ViewEnum.ThoughtBubblesView) && !views.IsActiveView(ViewEnum.HeatmapsView));
        }
    }
}
