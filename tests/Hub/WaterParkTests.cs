using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Hub
{
    // A player of level 25 opens the water park from the hub's marker; there each ride card that a finger drags
    // from the build menu into the park places its own ride, confirmed, for its fame.
    public class WaterParkTests
    {
        [Fact]
        public void EachCardDraggedInTheWaterParkPlacesItsRide() => InThePark.Run(nameof(EachCardDraggedInTheWaterParkPlacesItsRide), () =>
        {
            CloseTheTutorial();
            LevelUp(16200);
            ParkManager.currentParkManager.GoToParkHub();
            for (int f = 0; f < 3000 && GameStart.ReachedScene != "ParkHub"; f += 30) GameStart.Run(30);
            ((ParkHubWaterParkIconMarker)ParkHubIconMarkersManager.Instance.GetParkHubIconMarker(ParkHubIconMarkersManager.ParkHubMarkers.WaterPark)).OpenMarkerBubble();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<GameDialogView>(ViewEnum.GameDialog).AcceptDialog();
            for (int f = 0; f < 3000 && !(SystemManager.IsPlayingWaterPark() && ParkManager.currentPark?.IsCurrentlyInPark == true); f += 30) GameStart.Run(30);
            Assert.True(SystemManager.IsPlayingWaterPark());

            Wallet.Instance.AddFameCurrency(1300);
            ((MainHudBottomIcons)Field(ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView), "bottomIcons")).UI_BuildButton();
            EngineLoop.RunFrames(60);
            var menu = ViewManager.Instance.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView);
            menu.GetComponentsInChildren<CategoryButton>().First(b => b.buildMenuCategory.subCategory == SubCategoryEnum.Ride).SelectCategoryUI();
            EngineLoop.RunFrames(60);
            foreach (var (ride, fame) in new[] { ("Flat_MerryGoRound", 500UL), ("Flat_WackAMole", 800UL) })
            {
                // The card pressed, dragged up into the park and released there, then confirmed.
                ulong before = Wallet.Instance.FameCurrency;
                DragUp(menu.GetComponentsInChildren<BuildMenuCardUI>().Single(c => c.entity.identificationName == ride).transform.position);
                ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
                EngineLoop.RunFrames(10);
                Assert.Equal(fame, before - Wallet.Instance.FameCurrency);
            }
            Assert.Equal(new[] { "Flat_MerryGoRound", "Flat_WackAMole" }, ParkManager.currentPark.GetParkEntities().Select(e => e.parkEntityData.identificationName).OrderBy(n => n));

            // Its big card upgrades it for fame alone: the one copy the water park gives stays.
            Wallet.Instance.AddFameCurrency(100);
            var merryGoRound = menu.GetComponentsInChildren<BuildMenuCardUI>().Single(c => c.entity.identificationName == "Flat_MerryGoRound");
            merryGoRound.UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView).UI_UpgradeButtonClick();
            EngineLoop.RunFrames(10);
            Assert.Equal((2, 1), (merryGoRound.entity.ownedCard.Level, merryGoRound.entity.ownedCard.amount));
        });
    }
}
