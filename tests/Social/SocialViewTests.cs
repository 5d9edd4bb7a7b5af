/*
 * Plays out a friend request between two accounts through the social UI. The constructor resets
 * the engine loop and persistent data folder, and clears the view manager (through Dispose) and
 * the sound singleton. It also drops any friend-code callbacks left from earlier tests and
 * registers the social view and its two dialogs under the ViewEnum values parsed from their class
 * names. LogIn signs a device in through PlayFab and makes it the current player, so one test can
 * switch between accounts. OpenSocialView opens the view, Shown reads the names listed under a
 * filter, and Dispose clears the view manager again after the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Social.FriendCode;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // The social view: a player adds a friend by the friend's code from it; the friend answers the request from the
    // view's request list and then finds the player among the friend-code friends.
    public class SocialViewTests : IDisposable
    {
        public SocialViewTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("social-view-").FullName;
            // Calling Dispose here gives the constructor a fresh view manager, since it nulls the
            // same static field.
            Dispose();
            // The static callbacks are cleared so a handler set by an earlier test cannot fire
            // during this one.
            FriendCodeSystem.OnSuccessCallback = null;
            FriendCodeSystem.OnFailCallback = null;
            typeof(SoundManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            SoundManager.Instance.Initialize();
            // Each view's prefab asked for its class (a blank placeholder takes it then), under its ViewEnum id, as the start program registers them.
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            foreach (Type view in new[] { typeof(SocialView), typeof(AddFriendCodeDialogView), typeof(FriendRequestDialogView) })
            {
                var prefab = Resources.Load<GameObject>(view.Name);
                prefab.GetComponent(view);
                // Enum.Parse throws if a class name has no matching ViewEnum member, so each
                // registered class must share its name with its id.
                registrar.views.Add(new ViewRegistration { id = (int)Enum.Parse<ViewEnum>(view.Name), prefab = prefab });
            }
            ViewManager.Instance.RegisterViews(registrar);
        }

        public void Dispose() => typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>
        /// The login callbacks only run as the engine loop steps, so two frames are run before the
        /// id is read; the error handler does nothing, so on failure null is returned and stored as
        /// the player's id.
        /// </summary>
        static string LogIn(string device)
        {
            string id = null;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = device, CreateAccount = true }, r => id = r.PlayFabId, e => { });
            EngineLoop.RunFrames(2);
            // Storing the id on the player's basic info makes the social calls that follow act as
            // this account.
            SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId = id;
            return id;
        }

        static SocialView OpenSocialView()
        {
            var view = (SocialView)ViewManager.Instance.AddView(ViewEnum.SocialView);
            EngineLoop.RunFrames(2);
            return view;
        }

        /// <summary>
        /// Reads a private Text field by reflection; it throws if the view's type has no field of
        /// that name.
        /// </summary>
        static Text TextField(object view, string name) => (Text)view.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);

        // The names shown in the view's list under the filter.
        static string[] Shown(SocialView view, SocialViewFilters filter)
        {
            view.UI_SelectFilter((int)filter);
            // The filter is applied first, then the names are read from the SocialFriendData
            // entries under listContainer in hierarchy order.
            return view.transform.Find("listContainer").GetComponentsInChildren<SocialFriendData>().Select(e => TextField(e, "nameText").text).ToArray();
        }

        [Fact]
        public void FriendAddedByCodeAnswersTheRequestFromTheSocialView()
        {
            string alice = LogIn("alice-phone");
            string bob = LogIn("bob-phone");
            SocialView social = OpenSocialView();

            social.UI_AddFriendByCodeButton();
            var dialog = ViewManager.Instance.GetActiveView<AddFriendCodeDialogView>(ViewEnum.AddFriendCodeDialogView);
            // The friend's code is entered in its dashed form.
            TextField(dialog, "inputText").text = PlayfabIDTools.PlayfabIDWithDashes(alice);
            dialog.UI_SendFriendRequestButtonTapped();
            // Four frames let the request's callbacks run; the dialog is then expected closed and
            // alice's id listed among the requests.
            EngineLoop.RunFrames(4);

            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.AddFriendCodeDialogView));
            Assert.Equal(new[] { PlayfabIDTools.PlayfabIDWithDashes(alice) }, Shown(social, SocialViewFilters.FriendRequests));
            social.UI_CloseView();

            // Logging in again with the same custom id reaches the same account, which becomes the
            // current player, and the view is reopened for it.
            LogIn("alice-phone");
            social = OpenSocialView();
            Assert.Equal(new[] { PlayfabIDTools.PlayfabIDWithDashes(bob) }, Shown(social, SocialViewFilters.FriendRequests));
            // Tapping the only listed request opens the request dialog, whose accept handler
            // answers it.
            social.transform.Find("listContainer").GetComponentsInChildren<SocialFriendData>()[0].SocialFriendButton.onClick.Invoke();
            ViewManager.Instance.GetActiveView<FriendRequestDialogView>(ViewEnum.FriendRequestDialogView).OnAcceptButton();
            EngineLoop.RunFrames(4);

            Assert.Empty(Shown(social, SocialViewFilters.FriendRequests));
            // After acceptance the request list is empty and bob appears among the friend-code
            // friends.
            Assert.Equal(new[] { PlayfabIDTools.PlayfabIDWithDashes(bob) }, Shown(social, SocialViewFilters.FriendCodeFriends));
        }
    }
}
