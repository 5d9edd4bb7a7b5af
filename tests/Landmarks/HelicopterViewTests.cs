/*
 * Sends the heliport's helicopter for an unowned bench card and claims it through HelicopterView,
 * either sped up or on normal time. The constructor resets static instances and loads the save,
 * wallet, sound, card and landmark data. It logs in so the server time is known, then loads
 * landmarks and registers the view. Each case checks that a claim one minute early gives nothing,
 * and one minute after gives ten copies.
 */
using System;
using System.IO;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Landmarks
{
    // The heliport's view: a helicopter sent for a card the player doesn't own yet (hearts paid) comes back
    // with the copies its rarity gives (shipped Helicopter row: 10 commons for 2 hearts, 60 minutes, a 30-minute skip
    // for 10 tickets), claimed from the view once the trip is over, sped up or on time.
    public class HelicopterViewTests : IDisposable
    {
        /// <summary>
        /// The root is unique per instance. The save lives under root/save, and Dispose deletes the
        /// whole root.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "tests-heliview-" + Guid.NewGuid().ToString("N"));

        public HelicopterViewTests()
        {
            EngineLoop.Reset();
            // The static view and landmark managers are nulled so each test builds new ones.
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(LandmarksManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            MainHUDView.ceremonyLock = false;
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            ParkDatabase.InitParkDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            SoundManager.Instance.Initialize();
            AchievementDatabase.InitializeAchievementDatabase();
            CardDatabase.InitializeDatabase();
            CardInventory.Instance.Dispose();
            CardInventory.Instance.Load();
            LandmarkDatabase.InitializeDatabase();
            ConnectionManager.checkingDone = true;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "heliview-phone", CreateAccount = true }, r => { }, e => { });
            // Up to 20 steps are allowed for the login to supply a time. If none arrives, the loop
            // ends anyway, and GetDateTime().Value below would throw.
            for (int frame = 0; frame < 20 && TimeManager.Instance.GetDateTime() == null; frame++) EngineLoop.Step();
            // Landmarks are loaded only after the wait for the time.
            LandmarksManager.Instance.Load();
            var prefab = Resources.Load<GameObject>("Views/HelicopterView");
            prefab.GetComponent<HelicopterView>();
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            registrar.views.Add(new ViewRegistration { id = (int)ViewEnum.HelicopterView, prefab = prefab });
            ViewManager.Instance.RegisterViews(registrar);
        }

        public void Dispose()
        {
            EngineLoop.RunFrames(2);
            LandmarksManager.Instance.Dispose();
            Wallet.Instance.Dispose();
            MainHUDView.ceremonyLock = false; // the pack ceremony that would lift it is not played here
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheCopiesOfAnUnownedCardArriveAndAreClaimedFromTheView(bool speedUp)
        {
            var view = (HelicopterView)ViewManager.Instance.AddView(ViewEnum.HelicopterView);
            Heliport heliport = LandmarksManager.Instance.Heliport;
            BaseCardData bench = CardDatabase.GetCardByIdentificationName("Prop_Bench");
            Wallet.Instance.AddHeartCurrency(2, false);

            Assert.True(heliport.SendHelicopter(bench));
            // The send takes both hearts added above, so the balance is 0.
            Assert.Equal(0, Wallet.Instance.HeartCurrency);
            // The trip's clock starts from the time read just after sending.
            DateTime sent = TimeManager.Instance.GetDateTime().Value;
            if (speedUp)
            {
                // Speeding up halves the trip: it is due after 30 minutes instead of 60.
                view.UI_SpeedUp();
                Assert.Equal(0UL, Wallet.Instance.HardCurrency); // the new player's 10 tickets
            }
            // The clock is set one minute before the trip ends (29 or 59 minutes). After 70 frames
            // a claim still gives no card.
            TimeManager.Instance.ForceDateTime(sent.AddMinutes(speedUp ? 29 : 59));
            EngineLoop.RunFrames(70);
            view.UI_ClaimCard();
            Assert.Null(bench.ownedCard);

            // One minute after the end (31 or 61 minutes) the claim gives ten copies, and the
            // heliport's card name is cleared to empty.
            TimeManager.Instance.ForceDateTime(sent.AddMinutes(speedUp ? 31 : 61));
            EngineLoop.RunFrames(70);
            view.UI_ClaimCard();
            EngineLoop.RunFrames(2);
            Assert.Equal(10, bench.ownedCard.amount);
            Assert.Equal("", heliport.CardIdentificationName);
        }
    }
}
