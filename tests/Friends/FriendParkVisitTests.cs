using System.Linq;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Friends
{
    // A friend's park visited by friend code (no Facebook): the friend's uploaded park loads, gifts are placed on its
    // buildings, the camera is bounded to it, the gifts are collected from their markers, and the HUD's return
    // brings the player back to their own park.
    public class FriendParkVisitTests
    {
        [Fact]
        public void AFriendsParkIsVisitedAndItsGiftsCollected() => InThePark.Run(nameof(AFriendsParkIsVisitedAndItsGiftsCollected), Visit);

        static void Visit()
        {
            // The friend paints a path from the entrance, builds two buildings beside it and uploads the save.
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y;
            EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
            for (int j = y + 1; j <= y + 4; j++) { ParkManager.currentParkManager.GetCurrentParkEditor().addedPaths.Add(world[x, j]); world.SetBlockTileType(Ground(x, j), ParkConstants.TileTextureType.Path); }
            EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed);   // as the terraform view's close
            EventSystem.Dispatch(TerraformEditorEvent.WorldChanged);
            Wallet.Instance.AddSoftCurrency(5000);
            Build("Flat_MerryGoRound", x + 1, y + 1);
            Build("Resto_Burger", x + 1, y + 4);
            string friend = SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
            bool uploaded = false;
            SocialPlatformsManager.Instance.DoServerSave(() => uploaded = true);
            for (int f = 0; f < 600 && !uploaded; f++) EngineLoop.Step();

            // The player, another back-end player on this device, has a third building in their own park.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "player-phone", CreateAccount = true }, r => SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId = r.PlayFabId, e => { });
            Build("Shop_Balloons", x - 1, y + 2);
            Assert.True(SystemManager.Instance.RequestFriendParkVisit(friend, SocialViewFilters.FriendCodeFriends));
            for (int f = 0; f < 3000 && !(SystemManager.IsVisitingFriendPark() && ParkManager.currentPark.IsCurrentlyInPark); f += 30) GameStart.Run(30);

            Assert.Equal(new[] { "Flat_MerryGoRound", "Resto_Burger" }, ParkManager.currentPark.GetParkEntities().Select(e => e.parkEntityData.identificationName).OrderBy(n => n));
            Assert.Equal(ParkManager.currentParkManager.GetWorld().GetWorldBounds(), Field(Object.FindObjectOfType<ParkCamera>(), "bb2d"));
            var gifts = ParkManager.currentPark.GetParkEntities().Select(ParkEntitiesIconMarkerManager.Instance.GetIconMarker).Where(m => m.currentMarker == ParkEntityIconMarker.Marker.Gift).ToList();
            Assert.Equal(2, gifts.Count);
            ulong coins = Wallet.Instance.SoftCurrency + Wallet.Instance.HardCurrency;
            gifts.ForEach(m => m.UI_IconMarkerButtonPressed());   // one may be the card pack; the other is currency
            Assert.True(Wallet.Instance.SoftCurrency + Wallet.Instance.HardCurrency > coins);

            Object.FindObjectOfType<FriendsHUDView>().ReturnToPark();
            for (int f = 0; f < 3000 && !(SystemManager.IsPlayingMainPark() && ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark); f += 30) GameStart.Run(30);
            Assert.True(SystemManager.IsPlayingMainPark() && ParkManager.currentPark.IsCurrentlyInPark);
            Assert.Equal(3, ParkManager.currentPark.GetParkEntities().Count);
        }
    }
}
