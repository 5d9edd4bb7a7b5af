/*
 * Checks the view manager's handling of an overlay popup. The constructor resets the engine loop,
 * clears the view manager singleton and registers the popup prefab as an overlay under a fixed
 * test id; Dispose clears the singleton again. The tests open the popup with contents and close
 * it, and try to open an id that was never registered. They also reopen an open popup with new
 * data and send back presses before and after a main canvas is linked.
 */
using System;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Views
{
    // A popup view opened with its contents and closed again through the view manager, as the game's views are.
    public class ViewFlowTests : IDisposable
    {
        /// <summary>
        /// The id the popup is registered under for these tests; 4242, used below, is left
        /// unregistered.
        /// </summary>
        const int PopupId = 7001;

        public ViewFlowTests()
        {
            EngineLoop.Reset();
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            // Registering with overlay set is what makes IsOverlayOpen report true while the popup
            // is open.
            registrar.views.Add(new ViewRegistration { id = PopupId, prefab = PopupPrefab(), overlay = true });
            ViewManager.Instance.RegisterViews(registrar);
        }

        public void Dispose() => typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        // The popup's prefab as the game ships it (the blank placeholder holding the popup view).
        static GameObject PopupPrefab()
        {
            var prefab = Resources.Load<GameObject>("EmptyPopupView");
            prefab.GetComponent<EmptyPopupView>();
            return prefab;
        }

        [Fact]
        public void PopupOpensWithItsContentsAndClosesThroughTheViewManager()
        {
            // The content is a 300 by 200 RectTransform so the popup frame's size can be checked
            // against it.
            var content = new GameObject("Message", typeof(RectTransform)).GetComponent<RectTransform>();
            content.SetWidth(300f);
            content.SetHeight(200f);
            bool closed = false;

            var popup = (EmptyPopupView)ViewManager.Instance.AddView(PopupId, new EmptyPopupView.EmptyPopupViewContents
            {
                contentTransform = content, popupTitle = "Hello", OnClosedAction = () => closed = true
            });

            Assert.True(ViewManager.Instance.IsActiveView(PopupId));
            Assert.True(ViewManager.Instance.IsOverlayOpen());
            Assert.Equal("Hello", ((Text)Field(popup, "title")).text);
            Assert.Same(Field(popup, "contentParentTransform"), content.parent);
            Assert.True(content.IsChildOf(popup.transform));
            var frame = (RectTransform)Field(popup, "popupRectTransform");
            // With a header height of h, the frame is expected to be 200 + h tall, the content
            // stacked under the header, while its width equals the content's 300.
            Assert.Equal(200f + ((RectTransform)Field(popup, "headerRectTransform")).GetHeight(), frame.GetHeight()); // the content under the header
            Assert.Equal(300f, frame.GetWidth());

            popup.UI_ClosePopup();
            // One step lets the close finish; the popup object is then destroyed, so Unity's
            // overloaded == reports it equal to null.
            EngineLoop.Step();

            Assert.False(ViewManager.Instance.IsActiveView(PopupId));
            Assert.False(ViewManager.Instance.IsOverlayOpen());
            Assert.True(closed);
            Assert.True(popup == null);
        }

        [Fact]
        public void UnregisteredViewIsNotOpened()
        {
            // AddView returns null for an id with no registration and opens nothing.
            Assert.Null(ViewManager.Instance.AddView(4242));
            Assert.False(ViewManager.Instance.IsActiveView(4242));
        }

        [Fact]
        public void OpeningAnOpenViewAgainOnlyHandsItTheNewData()
        {
            var first = ViewManager.Instance.AddView(PopupId);
            var content = new GameObject("Message", typeof(RectTransform)).transform;

            // A second AddView for an open id returns the same instance and only passes it the new
            // contents, so its title becomes "Again".
            var again = ViewManager.Instance.AddView(PopupId, new EmptyPopupView.EmptyPopupViewContents { contentTransform = content, popupTitle = "Again" });

            Assert.Same(first, again);
            Assert.Equal("Again", ((Text)Field(again, "title")).text);
        }

        [Fact]
        public void BackPressIsIgnoredWithoutTheMainCanvasAndClosesThePopupWithIt()
        {
            var popup = (EmptyPopupView)ViewManager.Instance.AddView(PopupId);

            // With no main canvas linked the back press is ignored and the popup stays open; after
            // LinkCanvas the same press closes it.
            popup.OnBackButtonPressedAction();
            Assert.True(ViewManager.Instance.IsActiveView(PopupId));

            ViewManager.Instance.LinkCanvas(new GameObject("Canvas").AddComponent<Canvas>());
            popup.OnBackButtonPressedAction();
            Assert.False(ViewManager.Instance.IsActiveView(PopupId));
        }
    }
}
