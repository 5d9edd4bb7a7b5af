using System.Collections.Generic;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Social.FriendCode;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Friends
{
    // A friend's park visited by friend code (no Facebook), from the friend's entry in the social view: the friend's
    // uploaded park loads, gifts are placed on its buildings, the camera is bounded to it, the gifts are collected
    // from their markers (the card pack's opens and closes in the friend's park, and sends the friend a gift, which the
    // friend's inventory then holds; visited again, the friend gives no second pack), and the HUD's return brings the
    // player back to their own park.
    public class FriendParkVisitTests
    {
        [Fact]
        public void AFriendsParkIsVisitedAndItsGiftsCollected() => InThePark.Run(nameof(AFriendsParkIsVisitedAndItsGiftsCollected), Visit);

        // A back-end player signed in on this device: the friend by the device's own login, the player by another.
        static string LogIn(string device)
        {
            if (device == null) PlayFabClientAPI.LoginWithAndroidDeviceID(new LoginWithAndroidDeviceIDRequest { AndroidDeviceId = SocialPlatformsManager.Instance.GetDeviceID() }, r => SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId = r.PlayFabId, e => { });
            else PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = device, CreateAccount = true }, r => SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId = r.PlayFabId, e => { });
            GameStart.Run(2);
            return SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
        }

        static SocialView OpenSocialView()
        {
            ViewManager.Instance.RemoveView(ViewEnum.SocialView);
            var view = (SocialView)ViewManager.Instance.AddView(ViewEnum.SocialView);
            GameStart.Run(4);
            return view;
        }

        static SocialFriendData[] Entries(SocialView view, SocialViewFilters filter)
        {
            view.UI_SelectFilter((int)filter);
            return view.transform.Find("listContainer").GetComponentsInChildren<SocialFriendData>();
        }

        static void Until(System.Func<bool> done) { for (int f = 0; f < 3000 && !done(); f += 30) GameStart.Run(30); }

        static bool InPark(bool visiting) => SystemManager.IsVisitingFriendPark() == visiting && ParkManager.currentPark?.IsCurrentlyInPark == true;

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

            // The player, another back-end player on this device, sends the friend a request by code from the social
            // view; the friend accepts it from theirs. The player has a third building in their own park.
            LogIn("player-phone");
            Build("Shop_Balloons", x - 1, y + 2);
            OpenSocialView().UI_AddFriendByCodeButton();
            var dialog = ViewManager.Instance.GetActiveView<AddFriendCodeDialogView>(ViewEnum.AddFriendCodeDialogView);
            ((Text)Field(dialog, "inputText")).text = PlayfabIDTools.PlayfabIDWithDashes(friend);   // typed by the player
            dialog.UI_SendFriendRequestButtonTapped();
            GameStart.Run(4);
            LogIn(null);
            Entries(OpenSocialView(), SocialViewFilters.FriendRequests)[0].SocialFriendButton.onClick.Invoke();
            ViewManager.Instance.GetActiveView<FriendRequestDialogView>(ViewEnum.FriendRequestDialogView).OnAcceptButton();
            GameStart.Run(4);

            // The player taps the friend's entry.
            LogIn("player-phone");
            Entries(OpenSocialView(), SocialViewFilters.FriendCodeFriends).Single().SocialFriendButton.onClick.Invoke();
            Until(() => InPark(true));

            Assert.Equal(new[] { "Flat_MerryGoRound", "Resto_Burger" }, ParkManager.currentPark.GetParkEntities().Select(e => e.parkEntityData.identificationName).OrderBy(n => n));
            Assert.Equal(ParkManager.currentParkManager.GetWorld().GetWorldBounds(), Field(Object.FindObjectOfType<ParkCamera>(), "bb2d"));
            // The card pack is among the gifts by chance (half the time on a first visit): the player leaves and
            // visits again until it is.
            for (int visit = 0; visit < 20 && Field(VisitingGiftManager.Instance, "cardGiver") == null; visit++)
            {
                Object.FindObjectOfType<FriendsHUDView>().ReturnToPark();
                Until(() => InPark(false));
                Entries(OpenSocialView(), SocialViewFilters.FriendCodeFriends).Single().SocialFriendButton.onClick.Invoke();
                Until(() => InPark(true));
            }
            var gifts = ParkManager.currentPark.GetParkEntities().Select(ParkEntitiesIconMarkerManager.Instance.GetIconMarker).Where(m => m.currentMarker == ParkEntityIconMarker.Marker.Gift).ToList();
            Assert.Equal(2, gifts.Count);
            ulong coins = Wallet.Instance.SoftCurrency + Wallet.Instance.HardCurrency;
            gifts.ForEach(m => m.UI_IconMarkerButtonPressed());   // one is the card pack, the other currency
            Assert.True(Wallet.Instance.SoftCurrency + Wallet.Instance.HardCurrency > coins);
            // The pack opens in its ceremony in the friend's park, and is skipped through and closed there.
            CardOpening ceremony = null;
            for (int k = 0; k < 60 && (ceremony = Object.FindObjectOfType<CardOpening>()) == null; k++) EngineLoop.RunFrames(5);
            ceremony.UI_Skip();
            EngineLoop.RunFrames(60);
            ceremony.UI_Close();
            EngineLoop.RunFrames(60);
            Assert.Null(Object.FindObjectOfType<CardOpening>());
            Assert.True(InPark(true));

            // Visited again, the friend's gifts are currency only: the pack was given (40% a visit otherwise).
            for (int visit = 0; visit < 8; visit++)
            {
                Object.FindObjectOfType<FriendsHUDView>().ReturnToPark();
                Until(() => InPark(false));
                Entries(OpenSocialView(), SocialViewFilters.FriendCodeFriends).Single().SocialFriendButton.onClick.Invoke();
                Until(() => InPark(true));
                Assert.Equal(2, ((System.Collections.IDictionary)Field(VisitingGiftManager.Instance, "gifts")).Count);
            }

            Object.FindObjectOfType<FriendsHUDView>().ReturnToPark();
            Until(() => InPark(false));
            Assert.True(SystemManager.IsPlayingMainPark());
            Assert.Equal(3, ParkManager.currentPark.GetParkEntities().Count);

            // The friend finds the gift in their inventory.
            LogIn(null);
            List<ItemInstance> inventory = null;
            SocialInventoryManager.Instance.GetUserInventory(items => inventory = items);
            GameStart.Run(2);
            Assert.Contains(inventory, item => item.ItemId == "GiftCardPack");
        }
    }
}
