using System;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Views
{
    // A popup view opened with its contents and closed again through the view manager, as the game's views are.
    public class ViewFlowTests : IDisposable
    {
        const int PopupId = 7001;

        public ViewFlowTests()
        {
            EngineLoop.Reset();
            typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            registrar.views.Add(new ViewRegistration { id = PopupId, prefab = PopupPrefab(), overlay = true });
            ViewManager.Instance.RegisterViews(registrar);
        }

        public void Dispose() => typeof(ViewManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        // The popup prefab as the editor wires it: a title text, a content holder, the popup frame and its 80-high header.
        static GameObject PopupPrefab()
        {
            var prefab = new GameObject("EmptyPopup", typeof(RectTransform));
            var view = prefab.AddComponent<EmptyPopupView>();
            object Child(string name, Type type)
            {
                var child = new GameObject(name, typeof(RectTransform));
                child.transform.SetParent(prefab.transform, false);
                return type == typeof(Text) ? child.AddComponent<Text>() : (object)child.GetComponent<RectTransform>();
            }
            var header = (RectTransform)Child("Header", typeof(RectTransform));
            header.SetHeight(80f);
            foreach (var (field, value) in new[] { ("title", Child("Title", typeof(Text))), ("contentParentTransform", Child("Content", typeof(RectTransform))),
                                                   ("popupRectTransform", prefab.GetComponent<RectTransform>()), ("headerRectTransform", header) })
                typeof(EmptyPopupView).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, value);
            prefab.SetActive(false);
            return prefab;
        }

        [Fact]
        public void PopupOpensWithItsContentsAndClosesThroughTheViewManager()
        {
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
            Assert.Equal("Hello", popup.GetComponentInChildren<Text>().text);
            Assert.Equal("Content", content.parent.name);
            Assert.Same(popup.transform, content.parent.parent);
            Assert.Equal(280f, popup.GetComponent<RectTransform>().GetHeight()); // content 200 under the 80 header
            Assert.Equal(300f, popup.GetComponent<RectTransform>().GetWidth());

            popup.UI_ClosePopup();
            EngineLoop.Step();

            Assert.False(ViewManager.Instance.IsActiveView(PopupId));
            Assert.False(ViewManager.Instance.IsOverlayOpen());
            Assert.True(closed);
            Assert.True(popup == null);
        }

        [Fact]
        public void UnregisteredViewIsNotOpened()
        {
            Assert.Null(ViewManager.Instance.AddView(4242));
            Assert.False(ViewManager.Instance.IsActiveView(4242));
        }

        [Fact]
        public void OpeningAnOpenViewAgainOnlyHandsItTheNewData()
        {
            var first = ViewManager.Instance.AddView(PopupId);
            var content = new GameObject("Message", typeof(RectTransform)).transform;

            var again = ViewManager.Instance.AddView(PopupId, new EmptyPopupView.EmptyPopupViewContents { contentTransform = content, popupTitle = "Again" });

            Assert.Same(first, again);
            Assert.Equal("Again", ((EmptyPopupView)again).GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void BackPressIsIgnoredWithoutTheMainCanvasAndClosesThePopupWithIt()
        {
            var popup = (EmptyPopupView)ViewManager.Instance.AddView(PopupId);

            popup.OnBackButtonPressedAction();
            Assert.True(ViewManager.Instance.IsActiveView(PopupId));

            ViewManager.Instance.LinkCanvas(new GameObject("Canvas").AddComponent<Canvas>());
            popup.OnBackButtonPressedAction();
            Assert.False(ViewManager.Instance.IsActiveView(PopupId));
        }
    }
}
