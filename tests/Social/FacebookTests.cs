using System;
using System.IO;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // Facebook from the start's flow, on players of this machine: each player is a data folder of its own, all share
    // one back end, and each start of a player runs in a test process of its own (InThePark.Starts).
    public class FacebookTests
    {
        static void Until(Func<bool> done, int frames = 3000)
        {
            for (int f = 0; f < frames && !done(); f += 30) GameStart.Run(30);
            Assert.True(done());
        }

        static SocialPlatformsManager Social => SocialPlatformsManager.Instance;

        static void ConnectFromThePopup()
        {
            var popup = (ConnectToFacebookPopupView)ViewManager.Instance.AddView(ViewEnum.FBConnect);
            popup.UI_ConnectToFacebook();
            Until(() => Social.IsFacebookConnected() && Social.CanManageFacebookConnection && !ViewManager.Instance.IsActiveView(ViewEnum.SocialBlocker));
        }

        // The settings view, opened from the main HUD's top bar.
        static SettingsView OpenSettings()
        {
            var topBar = new GameObject("TopBar");
            topBar.SetActive(false);
            topBar.AddComponent<MainHudTopUIBars>().UI_OpenSettings();
            return ViewManager.Instance.GetActiveView<SettingsView>(ViewEnum.SettingsViewKey);
        }

        // The Facebook user linked to the session's player, as the back end answers it.
        static string LinkedFacebookId()
        {
            string id = null;
            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), r => id = r.AccountInfo.FacebookInfo?.FacebookId, e => { });
            EngineLoop.RunFrames(2);
            return id;
        }

        // The player connects Facebook from the connect popup; the account is linked; on another device, the same
        // Facebook user connecting takes the player's online save, and the game reloads as that player; the next start
        // signs in with Facebook and finds the same player, who then disconnects from the settings.
        [Fact]
        public void FacebookLinkedFromThePopupFindsTheSamePlayerOnTheNextStartUntilDisconnected() =>
            InThePark.Starts(nameof(FacebookLinkedFromThePopupFindsTheSamePlayerOnTheNextStartUntilDisconnected), Link, ("a", "connect"), ("b", "other device"), ("a", "next start"));

        static void Link(string step)
        {
            if (step == "other device")
            {
                // Signed in to the first player's Facebook user on this device (a new player's), as the user signs in.
                string first = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "a");
                File.Copy(Path.Combine(first, "facebook.json"), Path.Combine(Application.persistentDataPath, "facebook.json"));
                var errors = new StringWriter();
                Console.SetError(errors);
                ((ConnectToFacebookPopupView)ViewManager.Instance.AddView(ViewEnum.FBConnect)).UI_ConnectToFacebook();
                Until(() => ViewManager.Instance.IsActiveView(ViewEnum.ChooseSaveGamePopupView));
                ViewManager.Instance.GetActiveView<ChooseSaveGamePopupView>(ViewEnum.ChooseSaveGamePopupView).UI_TakeOnlineSave();
                Until(() => Social.PlayerBasicInfo.PlayfabId == File.ReadAllText(Path.Combine(first, "player")) && ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark);
                GameStart.Run(150);   // past the park's inventory check, 3 s after its entry
                Assert.DoesNotContain("[Unity exception]", errors.ToString());
                return;
            }
            if (step == "connect")
            {
                Assert.False(Social.IsFacebookConnected());
                ConnectFromThePopup();
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "player"), Social.PlayerBasicInfo.PlayfabId);
            }
            else
            {
                Assert.True(Social.IsFacebookConnected());
                Assert.Equal(File.ReadAllText(Path.Combine(Application.persistentDataPath, "player")), Social.PlayerBasicInfo.PlayfabId);
            }
            Assert.Equal(SPFacebook.Instance.UserId, LinkedFacebookId());
            Assert.Equal(SPFacebook.Instance.userInfo.FirstName, Social.GetPlayerName());
            if (step == "connect") return;

            // Turned off in the settings, and confirmed: the account is unlinked.
            OpenSettings().UI_FacebookToggle(false);
            ViewManager.Instance.GetActiveView<GameDialogView>(ViewEnum.CommonDialog).AcceptDialog();
            Until(() => !Social.IsFacebookConnected() && Social.CanManageFacebookConnection);
            Assert.Null(LinkedFacebookId());
        }

        // A player past the leaderboards' unlock level (the statistics of a lower level are dropped).
        static void ReachLeaderboardLevel()
        {
            while (Account.Instance.PlayerLevel < LeaderboardsManager.UnlockLeaderboardLevel)
                Account.Instance.AddXP(PlayerLevel.GetXpNeeded(Account.Instance.PlayerLevel));
        }

        // A building of the player's park, beside its entrance (its placing cost adds to the park value).
        static void BuildBesideTheEntrance(string id)
        {
            var entrance = ParkManager.currentParkManager.GetWorld().EntranceBlock.index;
            Wallet.Instance.AddSoftCurrency(5000);
            InThePark.Build(id, entrance.x + 1, entrance.y + 2);
            EngineLoop.RunFrames(60);
        }

        // The game's save to the back end (as its periodic save), finished.
        static void Upload()
        {
            bool uploaded = false;
            Social.DoServerSave(() => uploaded = true);
            Until(() => uploaded);
        }

        // The first player: a park worth 1 500 (a drop tower) and a path painted from the entrance (a world to visit),
        // connected from the popup and uploaded.
        static void FirstPlayer()
        {
            ReachLeaderboardLevel();
            World world = ParkManager.currentParkManager.GetWorld();
            var entrance = world.EntranceBlock.index;
            EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
            ParkManager.currentParkManager.GetCurrentParkEditor().addedPaths.Add(world[entrance.x, entrance.y + 1]);
            world.SetBlockTileType(InThePark.Ground(entrance.x, entrance.y + 1), ParkConstants.TileTextureType.Path);
            EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed);   // as the terraform view's close
            EventSystem.Dispatch(TerraformEditorEvent.WorldChanged);
            BuildBesideTheEntrance("Flat_DropTower");
            ConnectFromThePopup();
            Upload();
        }

        // The second player: a park worth 3 000 (a food court), connected from the settings view and uploaded.
        static void SecondPlayer()
        {
            ReachLeaderboardLevel();
            BuildBesideTheEntrance("Resto_Foodgod_Foodcourt");
            OpenSettings().UI_FacebookToggle(true);
            Until(() => Social.IsFacebookConnected() && Social.CanManageFacebookConnection && !ViewManager.Instance.IsActiveView(ViewEnum.SocialBlocker));
            Upload();
        }

        // The rows that the social view lists under the filter, once its list has come: (rank, name).
        static (string rank, string name)[] Listed(SocialViewFilters filter, int count)
        {
            var social = ViewManager.Instance.GetActiveView<SocialView>(ViewEnum.SocialView) ?? (SocialView)ViewManager.Instance.AddView(ViewEnum.SocialView);
            social.UI_SelectFilter((int)filter);
            Func<SocialFriendData[]> rows = () => social.transform.Find("listContainer").GetComponentsInChildren<SocialFriendData>();
            Until(() => rows().Length == count, 300);
            return rows().Select(r => (((Text)InThePark.Field(r, "rankText")).text, ((Text)InThePark.Field(r, "nameText")).text)).ToArray();
        }

        // Two players of this machine connect Facebook (one from the popup, one from the settings); both park
        // values reach the statistics, and the social view's global leaderboard lists both, the larger park first;
        // its Facebook friends filter lists the other player.
        [Fact]
        public void TwoFacebookPlayersAreRankedOnTheLeaderboard() =>
            InThePark.Starts(nameof(TwoFacebookPlayersAreRankedOnTheLeaderboard), Rank, ("a", "first"), ("b", "second"));

        static void Rank(string step)
        {
            if (step == "first")
            {
                FirstPlayer();
                return;
            }
            SecondPlayer();
            var stats = new System.Collections.Generic.List<StatisticValue>();
            PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(), r => stats = r.Statistics, e => { });
            EngineLoop.RunFrames(2);
            Assert.Equal(3, stats.Single(s => s.StatisticName == LeaderboardsManager.ParkValueStatistic).Value);   // park value / 1000

            string friend = Social.GetFriendsList().Single().Name;
            Assert.NotEqual(Social.GetPlayerName(), friend);
            Assert.Equal(new[] { ("1", Social.GetPlayerName()), ("2", friend) }, Listed(SocialViewFilters.GlobalLeaderboard, 2));
            Assert.Equal(new[] { friend }, Listed(SocialViewFilters.FacebookFriends, 1).Select(r => r.name));
        }

        // The second player visits the park of a Facebook friend, the first player, taken from the friends list.
        [Fact]
        public void AFacebookFriendsParkIsVisited() =>
            InThePark.Starts(nameof(AFacebookFriendsParkIsVisited), Visit, ("a", "first"), ("b", "second"));

        static void Visit(string step)
        {
            if (step == "first")
            {
                FirstPlayer();
                // A merry-go-round beside the path too (the drop tower, off the path, gives no gift).
                var entrance = ParkManager.currentParkManager.GetWorld().EntranceBlock.index;
                Wallet.Instance.AddSoftCurrency(5000);
                InThePark.Build("Flat_MerryGoRound", entrance.x - 1, entrance.y + 1);
                Upload();
                return;
            }
            SecondPlayer();
            var friend = Social.GetFriendsList().Single();
            Assert.True(SystemManager.Instance.RequestFriendParkVisit(friend.PlayfabInfo.FriendPlayFabId, SocialViewFilters.FacebookFriends));
            Until(() => SystemManager.IsVisitingFriendPark() && ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark);
            Assert.Equal(friend.Name, ((Text)InThePark.Field(UnityEngine.Object.FindObjectOfType<FriendsHUDView>(), "friendName")).text);   // the friends HUD
            Assert.Contains("Flat_DropTower", ParkManager.currentPark.GetParkEntities().Select(e => e.parkEntityData.identificationName));
            Assert.DoesNotContain("Resto_Foodgod_Foodcourt", ParkManager.currentPark.GetParkEntities().Select(e => e.parkEntityData.identificationName));

            // The friend's gifts of the day (5), tapped on their markers as they come: each tapped one comes back on the
            // merry-go-round 2 s later until all are given, though the drop tower gives none (a card pack, the one gift
            // outside the currency gifts, opens its ceremony, tapped through).
            int given = 0;
            for (int k = 0; k < 8; k++)
            {
                foreach (ParkEntity entity in ParkManager.currentPark.GetParkEntities().ToList())
                {
                    ParkEntityIconMarker marker = ParkEntitiesIconMarkerManager.Instance.GetIconMarker(entity);
                    GameObject button = ((Button)InThePark.Field(marker, "iconMarkerButton")).gameObject;
                    if (marker.currentMarker != ParkEntityIconMarker.Marker.Gift || !button.activeInHierarchy) continue;
                    bool pack = !((System.Collections.IDictionary)InThePark.Field(VisitingGiftManager.Instance, "gifts")).Contains(entity);
                    InThePark.Press(ViewManager.Instance.GetActiveView<VisitGiftingMarkerView>(ViewEnum.VisitGiftingMarkerView), button, marker.UI_IconMarkerButtonPressed);
                    given++;
                    if (pack) InThePark.TapThroughTheCeremony().UI_Close();
                }
                GameStart.Run(90);
            }
            Assert.Equal(5, given);
        }
    }
}
