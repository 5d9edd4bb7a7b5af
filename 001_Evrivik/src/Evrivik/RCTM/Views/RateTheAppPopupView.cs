using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Scenario;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// Controller for in-game dialog to rate the app.
    /// </summary>
    public class RateTheAppPopupView : BaseView
    {
        /// <summary>
        /// Scores at or above this go to the store page; lower ones go to the FAQ.
        /// </summary>
        private const int AdmissibleRateScore = 3;
        private const int DefaultStarCount = 0;

        /// <summary>
        /// App page on the Android market.
        /// </summary>
        private static readonly string AndroidRatePage = "market://details?id=com.example.parkgame";

        /// <summary>
        /// Web base address of the Helpshift.
        /// </summary>
        private static readonly string HelpshiftBaseLink = "https://support.example/a/parkgame/";

        /// <summary>
        /// Parameter link to represent to which the platform the link OpenApp() will lead in Helpshift > Link Options.
        /// </summary>
        private static readonly string HelpshiftPlatformParameterMarker = "p=";

        /// <summary>
        /// Parameter link to represent Generic platform in Helpshift > Link Options.
        /// </summary>
        private static readonly string HelpshiftPlatformAndroidValue = "android";

        /// <summary>
        /// Parameter link represent the start of a new parameter GET.
        /// Ej: ?var=1&var2=2
        /// </summary>
        private static readonly string LinkParameterMarker = "?";

        //Serialized Fields

        [SerializeField]
        private Image[] stars;

        /// <summary>
        /// Overlay shown until a first star is picked; its state is what sets hasRated.
        /// </summary>
        [SerializeField]
        private Image deactivatedRate;

        //Private Fields
        private bool hasRated;

        /// <summary>
        /// Equals the index passed to UI_SelectStar, which is also the number of stars turned on.
        /// </summary>
        private int rateScore;

        //Overrides

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            PlayerNotificationPopupManager.Instance.IsShowingRatePopup = true;

            deactivatedRate.gameObject.SetActive(true);
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            MemoryCleaner.CleanMemory();
            var viewManager = ViewManager.Instance;
            viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD);
            viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_ActivityIndicator);
            viewManager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);

            PlayerNotificationPopupManager.Instance.IsShowingRatePopup = false;

            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            UI_OnLaterClicked();
        }

        //Callbacks

        /// <summary>
        /// On Rate Now button pressed.
        /// </summary>
        public void UI_OnRateClicked()
        {
            if (!hasRated)
            {
                // Rating without stars shows an error toast, only when no toast is already up, and
                // keeps the popup open.
                if (!ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_Toast))
                {
                    ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_Toast, Localization.Instance.GetLocalizedString("popup__rating__error"));
                }
            }
            else
            {
                if (rateScore >= AdmissibleRateScore)
                {
                    // A high score opens the store page only on Android; elsewhere the popup just
                    // closes and reports the answer.
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        Application.OpenURL(AndroidRatePage);
                    }
                }
                else
                {
                    GoToFAQ();
                }

                // Any submitted rating, low or high, marks the popup as dismissed.
                PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = true;

                AnalyticsWrapper.SendEvent(AnalyticsConstants.UserRatesAppEventName,
                new Dictionary<string, object>
                {
                        { "rateAppAnswer", "Yes" },
                        { "rateAppStarCount", rateScore },
                }
                );

                UI_CloseView();
            }
        }

        /// <summary>
        /// On Later button pressed.
        /// </summary>
        public void UI_OnLaterClicked()
        {
            // Later leaves the popup undismissed so it can be offered again, and reports zero
            // stars.
            PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = false;

            AnalyticsWrapper.SendEvent(AnalyticsConstants.UserRatesAppEventName,
                new Dictionary<string, object>
                {
                        { "rateAppAnswer", "Later" },
                        { "rateAppStarCount", DefaultStarCount },
                }
            );

            UI_CloseView();
        }

        /// <summary>
        /// On Close button pressed.
        /// </summary>
        public void UI_OnCloseClicked()
        {
            // Close dismisses the popup for good and reports zero stars, like Later but with "No".
            PlayerNotificationPopupManager.Instance.HasDismissedRatePopup = true;

            AnalyticsWrapper.SendEvent(AnalyticsConstants.UserRatesAppEventName,
                new Dictionary<string, object>
                {
                        { "rateAppAnswer", "No" },
                        { "rateAppStarCount", DefaultStarCount },
                }
            );

            UI_CloseView();
        }
        /// <summary>
        /// Close current view.
        /// </summary>
        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_RateTheAppPopup);
        }

        /// <summary>
        /// Select star rate.
        /// </summary>
        /// <param name="index"></param>
        public void UI_SelectStar(int index)
        {
            // Stars below the picked index are hidden and the rest shown, e.g. index 3 hides stars
            // 0 to 2; the star images are toggled off when picked.
            for (int i = 0; i < stars.Length; i++)
            {
                if (i <= index - 1)
                {
                    stars[i].gameObject.SetActive(false);
                }
                else
                {
                    stars[i].gameObject.SetActive(true);
                }
            }

            // Only the first pick sets hasRated; later picks just change the score.
            if (deactivatedRate.gameObject.activeSelf)
            {
                deactivatedRate.gameObject.SetActive(false);
                hasRated = true;
            }

            rateScore = index;
        }

        //Methods
        /// <summary>
        /// Go to Helphift FAQ
        /// </summary>
        private void GoToFAQ()
        {
            //We need this try catch because on Android, when we open Helphist before the first initialization
            // will return a error
            try
            {
                HelpshiftHelper.Instance.OpenFAQ();
            }
            catch (Exception)
            {
                // The fallback link always targets the Android platform, e.g. base link plus
                // "?p=android".
                string parameters = string.Empty;
                parameters = HelpshiftPlatformParameterMarker + HelpshiftPlatformAndroidValue;

                string link = HelpshiftBaseLink;

                if (parameters.Length > 0)
                {
                    link = link + LinkParameterMarker + parameters;
                }

                Application.OpenURL(link);
            }
        }
    }
}
