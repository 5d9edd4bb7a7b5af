using System.Linq;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.ParkEditor;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Hub
{
    // Leaving the start's park for the hub (the HUD's hub button): the park's systems are disposed, its guests stop,
    // the world saved just before leaving is written, and the hub's scene loads without the park's landmark markers.
    public class LeaveParkTests
    {
        [Fact]
        public void LeavingForTheHubStopsTheParkAndWritesItsWorld() => InThePark.Run(nameof(LeavingForTheHubStopsTheParkAndWritesItsWorld), () =>
        {
            for (int f = 0; f < 3000 && Object.FindObjectsOfType<GuestPeepComponent>().Length == 0; f += 30) GameStart.Run(30);
            GuestPeepComponent[] guests = Object.FindObjectsOfType<GuestPeepComponent>();
            Assert.NotEmpty(guests);
            // A path painted beside the entrance, then the terraform screen closed (the world is saved).
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y + 1;
            string saved = SaveData<World, WorldSaveData>.LoadSaveData()?.worldBlockInfo;   // none yet in a new park
            EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
            ParkManager.currentParkManager.GetCurrentParkEditor().addedPaths.Add(world[x, y]);
            world.SetBlockTileType(Ground(x, y), ParkConstants.TileTextureType.Path);
            EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed);
            EventSystem.Dispatch(TerraformEditorEvent.WorldChanged);

            ParkHubViewTests.ToTheHub();
            Assert.Equal(GameStatus.ParkHub, SystemManager.Instance.CurrentGameStatus);
            Assert.False(LandmarksIconMarkerManager.IsActive());
            Assert.All(guests, guest => Assert.False(guest != null && guest.isActiveAndEnabled));
            Assert.NotEqual(saved, SaveData<World, WorldSaveData>.LoadSaveData().worldBlockInfo);
        });
    }
}
