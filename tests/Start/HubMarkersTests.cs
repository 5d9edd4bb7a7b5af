using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Start
{
    // The hub that the start program reaches: its water park and scenario park markers are the markers whose taps open
    // those parks (the shipped marker prefabs hold their classes).
    public class HubMarkersTests
    {
        [Fact]
        public void TheHubsParkMarkersAreTheOnesThatOpenTheParks()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;
            SoundManager.Instance.Initialize();
            foreach (var type in new[] { ParkHubIconMarkersManager.ParkHubMarkers.WaterPark, ParkHubIconMarkersManager.ParkHubMarkers.ScenarioPark })
                new GameObject("ParkHubMarker_" + type).AddComponent<ParkHubMarker>().markerType = type;

            ParkHubIconMarkersManager.Instance.Initialize(new GameObject("ParkHubView"));

            Assert.IsType<ParkHubWaterParkIconMarker>(ParkHubIconMarkersManager.Instance.GetParkHubIconMarker(ParkHubIconMarkersManager.ParkHubMarkers.WaterPark));
            Assert.IsType<ParkHubScenarioIconMarker>(ParkHubIconMarkersManager.Instance.GetParkHubIconMarker(ParkHubIconMarkersManager.ParkHubMarkers.ScenarioPark));
        }
    }
}
