/*
 * Each test gets a fresh game state: the engine loop is reset, the view manager's singleton is
 * cleared, saves go under a unique temporary root, and the databases, account and card inventory
 * are loaded. The test then signs in to the back end and stores a one-item custom gift as
 * publisher data, and registers the gift view's prefab. EnterPark replays a start of the main park
 * by re-creating the custom gift and the announcements and dispatching park entry, and returns the
 * gift view if one opened. Private members are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // The back end's custom gift (publisher data "CustomGift": cards and amounts): on entering the park the
    // gift view lists it (the gift contents are read from the catalog, fetched first), claiming it gives
    // its cards, and it is used up so that the next start has no gift left.
    public class CustomGiftTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own root, and Dispose
        /// deletes it recursively.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "tests-customgift-" + Guid.NewGuid().ToString("N"));

        public CustomGiftTests()
        {
            EngineLoop.Reset();
            // Sets ViewManager's private static instance field to null by reflection before this
            // test registers its own views.
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            AnnouncementManager.Instance.Dispose();
            // Set before StartSaveManager and the loads below, so they use this test's folder.
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            Account.Instance.LoadAccount();
            AchievementDatabase.InitializeAchievementDatabase();
            CardDatabase.InitializeDatabase();
            CardInventory.Instance.Dispose();
            CardInventory.Instance.Load();
            // The PlayFab id from the login is stored as the player's id; login errors are
            // ignored.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "gift-phone", CreateAccount = true },
                r => SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId = r.PlayFabId, e => { });
            // One item of four Prop_Lamp cards at level 1; the claim test expects exactly 4 owned
            // afterwards.
            var gift = new CustomGiftSaveData { items = new[] { new CustomGiftItem { cardId = "Prop_Lamp", cardLevel = 1, cardAmount = 4 } } };
            // Stored under the key "CustomGift" as JSON compressed by the save-file compression.
            PlayFabClientAPI.UpdateUserPublisherData(new UpdateUserDataRequest { Data = new Dictionary<string, string> {
                { "CustomGift", SaveFileUtils.CompressSaveFileString(JsonUtility.ToJson(gift)) } } }, r => { }, e => { });
            EngineLoop.RunFrames(3);
            var prefab = Resources.Load<GameObject>("Views/SocialGiftView");
            prefab.GetComponent<SocialGiftView>();
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            // Maps the SocialGiftView id to the loaded prefab, so AddView and GetActiveView can
            // show it.
            registrar.views.Add(new ViewRegistration { id = (int)ViewEnum.SocialGiftView, prefab = prefab });
            ViewManager.Instance.RegisterViews(registrar);
        }

        public void Dispose()
        {
            CustomGift.Instance.Dispose();
            AnnouncementManager.Instance.Dispose();
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        // A start of the main park: the custom gift and the inventory loaded, then the park entered.
        static SocialGiftView EnterPark()
        {
            // Disposing first makes each call re-read the gift from the back end, as a new start
            // would.
            CustomGift.Instance.Dispose();
            CoroutineRunner.RunCoroutine(CustomGift.Instance.Initialize());
            AnnouncementManager.Instance.Dispose();
            AnnouncementManager.Instance.Initialize();
            EngineLoop.RunFrames(5);
            AnnouncementManager.Instance.HandleEvent(GameStateEvent.ParkEntered, null);
            // Returns null when park entry opened no gift view, which the second entry at 212
            // relies on.
            return ViewManager.Instance.GetActiveView<SocialGiftView>(ViewEnum.SocialGiftView);
        }

        [Fact]
        public void TheCustomGiftIsListedGrantedAndGivenOnce()
        {
            SocialGiftView view = EnterPark();
            // Takes the first entry of the view's private gift list, which here is the one custom
            // gift.
            var gift = ((List<GiftFriendData>)typeof(SocialGiftView).GetField("gifts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view))[0];

            typeof(SocialGiftView).GetMethod("ClaimGift", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { gift });
            EngineLoop.RunFrames(3);

            Assert.Equal(4, CardDatabase.GetCardByIdentificationName("Prop_Lamp").ownedCard.amount);
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.SocialGiftView));
            // The second start must find the gift used up, so no gift view opens.
            Assert.Null(EnterPark());
            Assert.Empty(CustomGift.Instance.Items);
        }

        // A season's announcement checked (past the onboarding, level 3, no season popup shown yet) before the clock
        // has the back end's time: it waits for the clock instead of failing.
        [Fact]
        public void TheSeasonAnnouncementWaitsForTheClock()
        {
            // The level is saved so the finally block can restore it for later tests.
            int level = Account.Instance.PlayerLevel;
            TitleDataManager.Instance.SeasonalValue = "Hlwn";
            Account.Instance.PlayerLevel = 3;
            TutorialManager.Instance.finishedTutorialSeq.Add(Evrivik.RCTM.ScenarioSystem.TutorialSfsVariableId.CUTSCENE_1B_firstOnboarding);
            try
            {
                // A null time means the clock does not yet have the back end's time.
                Assert.Null(TimeManager.Instance.GetDateTime());
                Assert.False(AnnouncementManager.Instance.ShowAnnouncement("Hlwn"));
            }
            finally
            {
                // Restores the seasonal value and the level and disposes the seasonal and tutorial
                // singletons, so later tests don't inherit this state.
                TitleDataManager.Instance.SeasonalValue = string.Empty;
                Account.Instance.PlayerLevel = level;
                SeasonalManager.Instance.Dispose();
                TutorialManager.Instance.Dispose();
            }
        }
    }
}
