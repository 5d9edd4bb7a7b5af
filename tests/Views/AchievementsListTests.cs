using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Views
{
    // The achievements list is one view under the names its callers give it: the achievement manager opens and
    // refreshes it as AchievementView, its close button removes it as IafView, the program registers it as AchievementsView.
    public class AchievementsListTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "tests-views-ach-" + Guid.NewGuid().ToString("N"));

        // The list without its rows' art and the park steps of its entry; it keeps what it is handed.
        class AchievementsList : AchievementsView
        {
            public readonly List<object> handed = new List<object>();
            public override void TransitionIn(ViewTransitionComplete onInComplete) => onInComplete();
            public override void UpdateView(object data) { handed.Add(data); base.UpdateView(data); }
        }

        public AchievementsListTests()
        {
            EngineLoop.Reset();
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ShippedResources.CopyTo(root);
            File.WriteAllText(Path.Combine(root, "JSONFiles", "Achievement.json"),
                "[{\"isIn\":true,\"assetName\":\"Gather\",\"achievementGoal\":" + (int)AchievementGoalEnum.GatherCoins + ",\"amount\":100,\"ticketReward\":5}]");
            EngineLoop.ResourcesPath = root;
            EngineLoop.PersistentDataPath = Path.Combine(root, "save");
            SystemManager.Instance.CurrentGameStatus = GameStatus.MainPark;
            SaveManager.StartSaveManager();
            SoundManager.Instance.Initialize();
            Shop.LoadShopPackDatabase();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            FieldInfo instance = typeof(AchievementManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            EventSystem.UnregisterFromAll((IEventObserver)instance.GetValue(null));
            instance.SetValue(null, null);
            AchievementManager.Instance.Load();

            var prefab = new GameObject("AchievementsView");
            prefab.AddComponent<AchievementsList>();
            prefab.SetActive(false);
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            registrar.views.Add(new ViewRegistration { id = (int)ViewEnum.AchievementsView, prefab = prefab });
            ViewManager.Instance.RegisterViews(registrar);
        }

        public void Dispose()
        {
            EngineLoop.RunFrames(2);
            AchievementManager.Instance.Dispose();
            Wallet.Instance.Dispose();
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            EngineLoop.ResourcesPath = null;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(root, true);
        }

        [Fact]
        public void TheListOpenedByTheManagerShowsTheClaimedRowAndClosesByItsButton()
        {
            AchievementManager.Instance.OpenOnGoingTrophyAchievementView();
            var list = ViewManager.Instance.GetActiveView<AchievementsList>(ViewEnum.AchievementsView);
            Assert.NotNull(list);

            EventSystem.Dispatch(AchievementEvents.AchievementGoal, new object[] { AchievementGoalEnum.GatherCoins, 100 });
            EventSystem.Dispatch(AchievementEvents.ClaimAchievement, "Gather");

            var shown = (object[])list.handed[list.handed.Count - 1];
            Assert.Equal("Gather", shown[1]);
            Assert.Equal(AchievementState.Closed, ((AchievementProgress)shown[0]).State);   // the row is no longer claimable

            list.UI_CloseView();
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.AchievementView));
        }
    }
}
