using System.IO;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Landmarks
{
    // The billboard's video for tickets: the screen is blocked while the ad loads, and an ad that the network says is
    // there but that fails to show (the ads stand-in has none to show) lifts the block again.
    public class BillboardVideoTests
    {
        [Fact]
        public void AFailedVideoLeavesNoBlockerOverThePark()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("billboard-").FullName;
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var blocker = Resources.Load<GameObject>("Views/Blocker");
            blocker.GetComponent<EmptyPopupView>();
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            registrar.views.Add(new ViewRegistration { id = (int)ViewEnum.LoadingCircle, prefab = blocker, overlay = true });
            registrar.views.Add(new ViewRegistration { id = (int)ViewEnum.ScreenBlockerView, prefab = blocker, overlay = true });
            ViewManager.Instance.RegisterViews(registrar);
            RewardVideosManager.Instance.Initialize();
            EngineLoop.RunFrames(2);
            // The ad network says that an ad is there.
            InThePark.Ad("onRewardedVideoAvailabilityChangedEvent", true);

            Resources.Load<GameObject>("Billboard").GetComponent<BillboardIconMarker>().UI_OnWatchVideo();
            Assert.True(ViewManager.Instance.IsOverlayOpen());
            EngineLoop.RunFrames(3);

            Assert.False(ViewManager.Instance.IsOverlayOpen());
        }
    }
}
