using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Hub
{
    // Leaving the start's park for the hub (the HUD's hub button): the park's systems are disposed, its guests stop,
    // the world saved just before leaving is written, and the hub's scene loads without the park's landmark markers.
    // Back in the park, its entry offers the player (past the onboarding, the tutorial closed) the VIP subscription
    // in its announcement, with its own motivation and price.
    public class LeaveParkTests
    {
        [Fact]
        public void LeavingForTheHubStopsTheParkAndWritesItsWorldAndTheWayBackOffersVip() => InThePark.Run(nameof(LeavingForTheHubStopsTheParkAndWritesItsWorldAndTheWayBackOffersVip), () =>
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

            CloseTheTutorial();
            ParkHubViewTests.ToTheHub(1);   // a level where no title news comes before the announcements
            Assert.Equal(GameStatus.ParkHub, SystemManager.Instance.CurrentGameStatus);
            Assert.False(LandmarksIconMarkerManager.IsActive());
            Assert.All(guests, guest => Assert.False(guest != null && guest.isActiveAndEnabled));
            Assert.NotEqual(saved, SaveData<World, WorldSaveData>.LoadSaveData().worldBlockInfo);

            ParkHubManager.Instance.OpenMainPark(null);
            for (int f = 0; f < 3000 && !ViewManager.Instance.IsActiveView(ViewEnum.AnnouncementView); f += 30) GameStart.Run(30);
            var announcements = ViewManager.Instance.GetActiveView<AnnouncementView>(ViewEnum.AnnouncementView);
            var vip = (Announcement)Field(announcements, "currentAnnouncement");
            Text motivation = (Text)Field(vip, "motivation"), price = (Text)Field(vip, "price");
            Assert.Equal(("VIP", "Become a VIP to get more from the season!", "$5.99 a month"), (vip.GetAnnouncementType(), motivation.text, price.text));
            Assert.All(new[] { motivation, price }, text => Assert.True(text.transform.IsChildOf(announcements.transform) && text.gameObject.activeInHierarchy));
        });
    }
}
