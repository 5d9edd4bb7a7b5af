/*
 * Shows caller-supplied content inside a titled popup and sizes the popup to fit it. UpdateView
 * reparents the content and stores a close callback. Closing from the UI button or the back button
 * removes the view through the view manager, then runs that callback.
 */
using Copper.Module.ViewManagerSystem;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class EmptyPopupView : BaseView
    {
        [SerializeField] private Text            title;
        [SerializeField] private Transform       contentParentTransform;
        [SerializeField] private RectTransform   popupRectTransform;
        [SerializeField] private RectTransform   headerRectTransform;
        
        /// <summary>
        /// Set only by UpdateView. It stays null if no contents were passed.
        /// </summary>
        private System.Action OnClosedAction;

        public void UI_ClosePopup()
        {
            // Removal is requested before the callback runs.
            ViewManager.Instance.RemoveView(viewID, null, false);
            if (OnClosedAction != null)
                OnClosedAction();
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            base.TransitionIn(onInComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            UI_ClosePopup();
        }
        
        public override void UpdateView(object data)
        {
            // Any other data type is ignored, so nothing on the popup changes.
            if (data is EmptyPopupViewContents)
            {
                EmptyPopupViewContents viewData = (EmptyPopupViewContents)data;
                title.text = viewData.popupTitle;
                viewData.contentTransform.transform.position = Vector3.zero;
                // With false, the content keeps its local transform values relative to the new
                // container.
                viewData.contentTransform.transform.SetParent(contentParentTransform, false);
                OnClosedAction = viewData.OnClosedAction;
                RectTransform contentRectTransform = viewData.contentTransform.GetComponent<RectTransform>();
                
                // Content without a RectTransform is still shown, but the popup keeps its current
                // size.
                if (contentRectTransform != null)
                {
                    popupRectTransform.SetWidth(contentRectTransform.GetWidth());
                    // For example, content 300 tall with a 60-tall header gives a popup 360 tall.
                    popupRectTransform.SetHeight(contentRectTransform.GetHeight() + headerRectTransform.GetHeight());
                }
            }
        }
        
        public struct EmptyPopupViewContents
        {
            public UnityEngine.Transform contentTransform;
            public string popupTitle;
            public Action OnClosedAction;
        }
    }
}
