/*
 * Shows one title news item. UpdateView stores a TitleNewsItem and sets the title and message
 * texts by passing its Title and Body through localization. Closing stores the item's NewsId in
 * player prefs under the social manager's TitleNewsId key and then removes the view. TransitionOut
 * cleans memory, adds the HUD and activity indicator views again and dispatches the normal game
 * state event.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Social;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class PlayfabNewsPopupView : BaseView
    {

        [SerializeField] private Text titleText;
        [SerializeField] private Text messageText;
        /// <summary>
        /// This stays null until UpdateView receives a TitleNewsItem, and closing before that saves
        /// no id.
        /// </summary>
        private TitleNewsItem itemNews;

        #region Public Methods - Overrides

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            MemoryCleaner.CleanMemory();
            var viewManager = ViewManager.Instance;
            // The HUD and indicator views are added back before NormalGameState is dispatched, so
            // they are already present when listeners react.
            viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD);
            viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_ActivityIndicator);
            viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);
            EventSystem.Dispatch(GameState.GameStateEvent.NormalGameState);

            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            // After the base handling, back runs the same close path as the button, which also
            // records the news id.
            UI_CloseView();
        }

        #endregion



        #region Callbacks
        public void UI_CloseView()
        {
            if(itemNews != null)
            {
                // Saving the id of the item being closed records which news item was shown last.
                Utils.PlayerPrefsX.SetString(Social.SocialPlatformsManager.TitleNewsId, itemNews.NewsId);
            }
            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_PlayfabNews);
        }

        public void UI_Facebook_LikeUs_Button()
        {
            Social.SocialPlatformsManager.Instance.OnFacebookLikeButtonPressed();
        }
        #endregion

        public override void UpdateView(object data)
        {
            if(data is TitleNewsItem)
            {
                TitleNewsItem item = (TitleNewsItem)data;
                if(item != null)
                {
                    itemNews = item;
                    // Title and Body are used as localization keys rather than as display text.
                    titleText.text = L10N.Localization.Instance.GetLocalizedString(itemNews.Title);
                    messageText.text = L10N.Localization.Instance.GetLocalizedString(itemNews.Body);
                }
            }
        }
    }
}
