using System.Collections.Generic;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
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
    // uploaded park loads, gifts are placed on its buildings, the camera is bounded to it, the gifts are tapped by a
    // finger on their markers, shown on the gift view (the card pack's opens and closes in the friend's park, and sends
    // the friend a gift, which the friend's inventory then holds; visited again, also after the game's next start, the
    // friend gives no second pack), and the HUD's return brings the player back to their own park.
    public class FriendParkVisitTests
    {
        [Fact]
        public void AFriendsParkIsVisitedAndItsGiftsCollected() =>
            InThePark.Starts(nameof(AFriendsParkIsVisitedAndItsGiftsCollected), step => { if (step == "start") Visit(); else VisitAgain(); }, ("player", "start"), ("player", "next start"));

        // A back-end player signed in on this device: the player by the device's own login (whose save the next start
        // keeps), the friend by another.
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
            string friend = LogIn("friend-phone");
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y;
            EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
            for (int j = y + 1; j <= y + 4; j++) { ParkManager.currentParkManager.GetCurrentParkEditor().addedPaths.Add(world[x, j]); world.SetBlockTileType(Ground(x, j), ParkConstants.TileTextureType.Path); }
            EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed);   // as the terraform view's close
            EventSystem.Dispatch(TerraformEditorEvent.WorldChanged);
            Wallet.Instance.AddSoftCurrency(5000);
            Build("Flat_MerryGoRound", x + 1, y + 1);
            Build("Resto_Burger", x + 1, y + 4);
            string[] friendInfo = { Account.Instance.PlayerLevel.ToString(), Localization.Instance.StringFormatParkValue((long)SimulationManager.Instance.ParkValue) };
            bool uploaded = false;
            SocialPlatformsManager.Instance.DoServerSave(() => uploaded = true);
            for (int f = 0; f < 600 && !uploaded; f++) EngineLoop.Step();

            // The player sends the friend a request by code from the social view; the friend accepts it from theirs. The
            // player has a third building in their own park.
            LogIn(null);
            Build("Shop_Balloons", x - 1, y + 2);
            OpenSocialView().UI_AddFriendByCodeButton();
            var dialog = ViewManager.Instance.GetActiveView<AddFriendCodeDialogView>(ViewEnum.AddFriendCodeDialogView);
            ((Text)Field(dialog, "inputText")).text = PlayfabIDTools.PlayfabIDWithDashes(friend);   // typed by the player
            dialog.UI_SendFriendRequestButtonTapped();
            GameStart.Run(4);
            LogIn("friend-phone");
            Entries(OpenSocialView(), SocialViewFilters.FriendRequests)[0].SocialFriendButton.onClick.Invoke();
            GameStart.Run(4);
            // The request's dialog shows its accept and reject where a finger touches them; the friend accepts.
            var request = ViewManager.Instance.GetActiveView<FriendRequestDialogView>(ViewEnum.FriendRequestDialogView);
            var reject = Shown<Button>(request, "rejectButton");
            Assert.Same(reject.gameObject, TouchedAt(reject.transform.position));
            Press(request, Shown<Button>(request, "acceptButton").gameObject, request.OnAcceptButton);
            GameStart.Run(4);

            // The two are friends: the player finds the friend among the friend-code friends, and taps the entry.
            LogIn(null);
            Entries(OpenSocialView(), SocialViewFilters.FriendCodeFriends).Single().SocialFriendButton.onClick.Invoke();
            Until(() => InPark(true));

            Assert.Equal(new[] { "Flat_MerryGoRound", "Resto_Burger" }, ParkManager.currentPark.GetParkEntities().Select(e => e.parkEntityData.identificationName).OrderBy(n => n));
            Assert.Equal(ParkManager.currentParkManager.GetWorld().GetWorldBounds(), Field(Object.FindObjectOfType<ParkCamera>(), "bb2d"));
            // The friends HUD shows the friend's level and park value (as uploaded; a friend by code has no name).
            var hud = Object.FindObjectOfType<FriendsHUDView>();
            Assert.Equal(friendInfo, new[] { ((Text)Field(hud, "friendLevelText")).text, ((Text)Field(hud, "parkValueText")).text });
            // The card pack is among the gifts by chance (half the time on a first visit): the player leaves and
            // visits again until it is.
            for (int visit = 0; visit < 20 && Field(VisitingGiftManager.Instance, "cardGiver") == null; visit++)
            {
                Object.FindObjectOfType<FriendsHUDView>().ReturnToPark();
                Until(() => InPark(false));
                Entries(OpenSocialView(), SocialViewFilters.FriendCodeFriends).Single().SocialFriendButton.onClick.Invoke();
                Until(() => InPark(true));
            }
            // Of the two gifts, the player taps the card pack's (the currency is left for the next start). The pack
            // opens in its ceremony in the friend's park, and is tapped through and closed there.
            Assert.Equal(2, Gifts().Count);
            TapTheGift(ParkEntitiesIconMarkerManager.Instance.GetIconMarker((ParkEntity)Field(VisitingGiftManager.Instance, "cardGiver")));
            TapThroughTheCeremony().UI_Close();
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
        }

        // The gift markers shown on the friend's buildings.
        static List<ParkEntityIconMarker> Gifts() => ParkManager.currentPark.GetParkEntities().Select(ParkEntitiesIconMarkerManager.Instance.GetIconMarker)
            .Where(m => m.currentMarker == ParkEntityIconMarker.Marker.Gift && ((Button)Field(m, "iconMarkerButton")).gameObject.activeInHierarchy).ToList();

        // A gift's marker, shown on the friend's park's gift view, tapped by a finger at its place.
        static void TapTheGift(ParkEntityIconMarker marker) =>
            Press(ViewManager.Instance.GetActiveView<VisitGiftingMarkerView>(ViewEnum.VisitGiftingMarkerView), ((Button)Field(marker, "iconMarkerButton")).gameObject, marker.UI_IconMarkerButtonPressed);

        static void VisitAgain()
        {
            // After the game's next start, the player visits the friend again and taps the gifts as they come (a tap
            // puts another gift on its building 2 s later while the friend has gifts left for the day): currency
            // only, the pack was given.
            Entries(OpenSocialView(), SocialViewFilters.FriendCodeFriends).Single().SocialFriendButton.onClick.Invoke();
            Until(() => InPark(true));
            ulong coins = Wallet.Instance.SoftCurrency + Wallet.Instance.HardCurrency;
            for (int k = 0; k < 6 && Gifts().Count > 0; k++)
            {
                Gifts().ForEach(TapTheGift);
                GameStart.Run(90);
                Assert.Null(Field(VisitingGiftManager.Instance, "cardGiver"));
            }
            Assert.True(Wallet.Instance.SoftCurrency + Wallet.Instance.HardCurrency > coins);
            Object.FindObjectOfType<FriendsHUDView>().ReturnToPark();
            Until(() => InPark(false));

            // The friend finds the gift in their inventory.
            LogIn("friend-phone");
            List<ItemInstance> inventory = null;
            SocialInventoryManager.Instance.GetUserInventory(items => inventory = items);
            GameStart.Run(2);
            Assert.Contains(inventory, item => item.ItemId == "GiftCardPack");
        }
    }
}
