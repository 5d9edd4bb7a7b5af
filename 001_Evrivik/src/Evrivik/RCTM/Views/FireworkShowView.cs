/*
 * Shows a popup offering a fireworks show, with the reward amount and either a watch button or a
 * cooldown countdown. On entry it fills in the heart-drop count from the landmark manager's
 * fireworks data and runs the availability check once. While the show is on cooldown, Update
 * repeats that check about once per second, driven by needsUpdate and nextTime. When the cooldown
 * ends the flag clears and the polling stops. Pressing watch opens another view, removes this one
 * and then starts the show, in that order.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social.FriendCode;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Achievements;
using Copper.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;

namespace Evrivik.RCTM.Views
{
    public class FireworkShowView : BaseView
    {
        [SerializeField]
        private Text heartAmountText;
        [SerializeField]
        private GameObject watchButton;
        [SerializeField]
        private Text cooldownText;

        /// <summary>
        /// True only while the last availability check found a cooldown. It gates the polling in
        /// Update, and it stops UpdateAvailabilityUI from toggling the button and text again on
        /// every tick.
        /// </summary>
        private bool needsUpdate = false;
        /// <summary>
        /// Time.time at which the next poll may run. It starts at 0, so the first Update after a
        /// cooldown is found polls at once.
        /// </summary>
        private float nextTime;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            base.TransitionIn(onInComplete);

            var fireworksData = LandmarksManager.Instance.GetFireworksShowData();
            if (fireworksData != null)
            {
                // Without fireworks data the heart text keeps whatever it already shows.
                heartAmountText.text = Localization.Instance.StringFormatGameCurrency((ulong)fireworksData.heartDropCount);
            }

            UpdateAvailabilityUI();

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {			
			base.TransitionOut(onOutComplete);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
        }

        public override void OnBackButtonPressedCallBack()
        {
            UI_CloseView();
        }

        private void UpdateAvailabilityUI()
        {
            if (LandmarksManager.Instance.IsFireworksShowOnCooldown)
            {
                // Only the first check of a cooldown switches visibility; later ticks only rewrite
                // the countdown text.
                if (!needsUpdate)
                {
                    cooldownText.gameObject.SetActive(true);
                    watchButton.SetActive(false);
                }

                var remainingTime = LandmarksManager.Instance.GetFireworksShowCooldownTime();
                if (remainingTime.HasValue)
                {
                    // TotalMinutes is fractional, so any positive remaining time passes. With no
                    // value, or zero or negative time, the text keeps its previous content.
                    if (remainingTime.Value.TotalMinutes > 0)
                    {
                        var localization = Localization.Instance;
                        cooldownText.text = string.Format(localization.GetLocalizedString(view__firework_landmark__cooldown),
                                                          localization.StringFormatSeconds(remainingTime.Value.TotalSeconds));
                    }
                }

                needsUpdate = true;
            }
            else
            {
                cooldownText.gameObject.SetActive(false);
                watchButton.SetActive(true);

                needsUpdate = false;
            }
        }

        public void Update()
        {
            if (needsUpdate && Time.time >= nextTime)
            {
                UpdateAvailabilityUI();

                // For example, a poll at Time.time 10.2 sets nextTime to 11.2, so frames before
                // then skip the check.
                nextTime = Time.time + 1f;
            }
        }

        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView(viewID);
        }

        public void UI_WatchAd()
        {
            ViewManager.Instance.AddView((int)ViewEnum.CloseWithFireworks2);
            UI_CloseView();
            LandmarksManager.Instance.StartFireworksShow();
        }

        public void UI_Cooldown()
        {
        }

        private static readonly string view__firework_landmark__cooldown = "view__firework_landmark__cooldown";
    }
}
