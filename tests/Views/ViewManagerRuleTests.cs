/*
 * Exercises view manager rules the game's views depend on. Data reaches a view only after its
 * transition in, a view that is closing can still be reached until it is gone, and a view
 * destroyed with its canvas counts as closed. The constructor resets the engine loop, clears the
 * view manager singleton, initializes sound and creates a registrar shared by the test. Register
 * adds game view classes to that registrar, and Dispose clears the singleton after each test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Views
{
    // The view manager's rules that the game's views are written for.
    public class ViewManagerRuleTests : IDisposable
    {
        readonly ViewRegistrar registrar;

        public ViewManagerRuleTests()
        {
            EngineLoop.Reset();
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            SoundManager.Instance.Initialize();
            registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
        }

        public void Dispose() => typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        // Registers the game's view classes as the program does: under the id of their class name, as prefabs that aren't here.
        void Register(params Type[] views)
        {
            foreach (Type view in views)
            {
                GameObject prefab = Resources.Load<GameObject>("Views/" + view.Name);
                prefab.GetComponent(view);
                // Only MainHUDView is registered as stay-alive, which is what lets the tests fetch
                // it with GetStayAliveView.
                registrar.views.Add(new ViewRegistration { id = (int)Enum.Parse<ViewEnum>(view.Name), prefab = prefab, stayAlive = view == typeof(MainHUDView) });
            }
            ViewManager.Instance.RegisterViews(registrar);
        }

        /// <summary>
        /// Records the order in which the manager calls TransitionIn and UpdateView; TransitionIn
        /// still runs the base implementation with the completion callback it was given.
        /// </summary>
        class OrderedView : BaseView
        {
            public readonly List<string> calls = new List<string>();
            public override void TransitionIn(ViewTransitionComplete onInComplete) { calls.Add("TransitionIn"); base.TransitionIn(onInComplete); }
            public override void UpdateView(object data) => calls.Add("UpdateView");
        }

        [Fact]
        public void AViewIsHandedItsDataAfterItsTransitionIn()
        {
            var prefab = new GameObject("Ordered");
            prefab.AddComponent<OrderedView>();
            registrar.views.Add(new ViewRegistration { id = 7002, prefab = prefab });
            ViewManager.Instance.RegisterViews(registrar);

            // Opening with data must call TransitionIn before UpdateView, giving the list asserted
            // below.
            var view = (OrderedView)ViewManager.Instance.AddView(7002, "data");

            Assert.Equal(new[] { "TransitionIn", "UpdateView" }, view.calls);
        }

        [Fact]
        public void AClosingViewIsReachedUntilItIsGone()
        {
            Register(typeof(MainHUDView), typeof(CoasterCustomizeView), typeof(BlueprintsSelectionView));
            ViewManager.Instance.AddView(ViewEnum.MainHUDView);
            var customize = (CoasterCustomizeView)ViewManager.Instance.AddView(ViewEnum.RideCustomization, null);

            // Removes the HUD, then opens the blueprints, which take the focus from the HUD that is closing.
            customize.UI_GoToBlueprintView();

            // Right after the call, before any frame has run, the blueprints are already active
            // and the customize view is not.
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.BlueprintsSelectionView));
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.CoasterCustomizeView));
            EngineLoop.Step();
            Assert.NotNull(ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView));   // the HUD added again, not the one gone
        }

        [Fact]
        public void AViewDestroyedWithItsCanvasIsNoLongerOpen()
        {
            Register(typeof(MainHUDView));
            var canvas = new GameObject("ViewCanvas").AddComponent<Canvas>();
            ViewManager.Instance.LinkCanvas(canvas);
            ViewManager.Instance.AddView(ViewEnum.MainHUDView);

            UnityEngine.Object.Destroy(canvas.gameObject);   // as a scene load does
            // One step lets the destruction take effect; the HUD must then count as closed and be
            // addable again, yielding a live stay-alive instance.
            EngineLoop.Step();

            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.MainHUDView));
            Assert.NotNull(ViewManager.Instance.AddView(ViewEnum.MainHUDView));
            Assert.NotNull(ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView));
        }
    }
}
