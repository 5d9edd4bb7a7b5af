/*
 * Shows a guest's stats popup. TransitionIn takes focus from the main HUD, clears the park's
 * current selection and dispatches the close event for marketing campaign feedback. TransitionOut
 * gives the HUD its focus back. UpdateView accepts only PeepViewData: it stores the guest
 * component and fills the need values, profile texts and satisfaction gauge from it. Closing
 * removes the view and tells the thoughts display manager that the bubbles view was tapped.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class PeepView : BaseView
    {
        #region Implementing BaseView
        
        public class PeepViewData
        {
            public GuestPeepComponent peepComponent;
        }

        public enum DataType
        {
            configInfo, 
            peepProfileInfo, 
            peepNeedsInfo,            
        }
        #endregion

        #region Private Fields - Serialized

        [SerializeField]
        private PeepHappinessIcon peepHappinessIcon;

        [SerializeField]
        private Slider satisfactionSlider;

        [SerializeField]
        private Image satisfactionGauge;

        [SerializeField]
        private Text funValueText;

        [SerializeField]
        private Text satietyValueText;

        [SerializeField]
        private Text hygieneValueText;

        [SerializeField]
        private RectTransform detailedStats;

        [SerializeField]
        private Text ageValueText;

        [SerializeField]
        private Text favoriteFoodValueText;

        [SerializeField]
        private Text favoriteIntensityText;

        [SerializeField]
        private Sprite[] gaugeColor;

        #endregion Private Fields - Serialized


        #region Private Fields

        /// <summary>
        /// This is set only by UpdateView, and the field updaters read it, so they run only after
        /// data has arrived.
        /// </summary>
        protected GuestPeepComponent peepComponent = null;

        #endregion //Private Fields


        #region Public Methods - Overrides

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            var viewManager = ViewManager.Instance;
            viewManager.GetStayAliveView<MainHUDView>((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD).ViewLostFocus();
            ParkManager.currentParkManager.UnselectCurrentParkEntity();

            EventSystem.Dispatch(CampaignBoostEvents.OnCloseMarketingCampaignFeedBack);
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            ViewManager.Instance.GetStayAliveView<MainHUDView>((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD).ViewGainedFocus();

            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            // After the base handling, back closes the popup the same way the close callback does.
            CloseView();
        }

        public override void UpdateView(object data)
        {
            if (data is PeepViewData)
            {
                var info = (PeepViewData)data;
                peepComponent = info.peepComponent;
                UpdatePeepViewInfoFields();
            }
        }

        #endregion //Public Methods - Overrides


        #region Private Methods - GUI Element Updates
        private void UpdatePeepViewInfoFields()
        {
            // Needs are shown floored and clamped at zero, so -3.7 shows 0 and 42.9 shows 42.
            funValueText.text = FloorAboveZero(peepComponent.Fun).ToString();
            satietyValueText.text = FloorAboveZero(peepComponent.Satiety).ToString();
            hygieneValueText.text = FloorAboveZero(peepComponent.Hygiene).ToString();
            ageValueText.text = L10N.EnumToStringConverter.GetStringForPeepAgeType(peepComponent.PeepProfileType);
            favoriteFoodValueText.text = L10N.EnumToStringConverter.GetStringForFoodType(peepComponent.FoodPreference);
            // Favorite intensity comes from the profile type, the same source as the age text, and
            // not from a separate value.
            favoriteIntensityText.text = L10N.EnumToStringConverter.GetStringForPeepFavoriteIntensity(peepComponent.PeepProfileType);

            UpdateSatisfactionSliderAndIcon();
        }

        private void UpdateSatisfactionSliderAndIcon()
        {
            // Satisfaction is scaled by 100 into 0–1, so 75 becomes 0.75, and that one value
            // drives both the icon and the slider.
            float normalizedValue = peepComponent.GetPeepSatisfaction() / 100.0f;
            int index = peepHappinessIcon.SetHappinessIcon(normalizedValue);
            satisfactionSlider.normalizedValue = normalizedValue;

            // The icon's returned index picks the gauge sprite. An index outside gaugeColor leaves
            // the previous sprite in place.
            if (index >= 0 && index < gaugeColor.Length)
            {
                satisfactionGauge.sprite = gaugeColor[index];
            }
        }

        /// <summary>
        /// FloorToInt rounds toward negative infinity, so any negative input ends up at 0.
        /// </summary>
        private int FloorAboveZero(float floatValue)
        {
            int retVal = Mathf.FloorToInt(floatValue);

            if (retVal < 0)
            {
                retVal = 0;
            }

            return retVal;
        }
        #endregion //Private Methods - GUI Element Updates


        #region Callbacks

        public void UI_InfoButtonPressed()
        {
            // Each press flips the detailed stats panel between shown and hidden.
            detailedStats.gameObject.SetActive(!detailedStats.gameObject.activeSelf);
        }

        void CloseView()
        {
            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_PeepView);
            // The view is removed first, and then the thoughts manager is notified as if its
            // bubbles view had been tapped.
            PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
        }

        #endregion
    }

}
