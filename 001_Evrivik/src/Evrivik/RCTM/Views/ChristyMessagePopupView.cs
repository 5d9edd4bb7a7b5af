/*
 * A popup shows a localized title, message and optional OK-button label, plus up to four reward
 * counts, all taken from a MessageConfig passed to UpdateView. Opening plays a sound and, if the
 * edit-mode HUD is active, tells that HUD it lost focus. Closing removes the view, cleans memory
 * and gives focus back to the same HUD. The OK path closes first and then runs the stored callback
 * at most once, and the back button acts as OK when the close button is hidden and as close
 * otherwise.
 */
using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class ChristyMessagePopupView : BaseView
    {
        /// <summary>
        /// Settings read by UpdateView; titleId and messageId are always localized, while
        /// okButtonId is used only when it is non-null and non-empty.
        /// </summary>
        public struct MessageConfig
        {
            public Action   OnOkPressedAction;
            /// <summary>
            /// Takes effect only when OnOkPressedAction is non-null, since UpdateView hides the
            /// close button whenever there is no OK action.
            /// </summary>
            public bool     showCloseButton;
            public string   titleId;
            public string   messageId;
            public string   okButtonId;
            public bool     showReward;
            /// <summary>
            /// Each amount is read only when showReward is true, and an amount of zero or below
            /// hides that reward's icon.
            /// </summary>
            public int      rewardTicketAmount;
            public int      rewardHeartAmount;
            public int      rewardPackAmount;
            public int      rewardSkinAmount;
        }

        #region Serialized fields
        [SerializeField] private Text               messageTitle;
        [SerializeField] private Text               messageText;
        [SerializeField] private Text               okButtonText;
        [SerializeField] private GameObject        rewardsParent;
        [SerializeField] private GameObject         rewardTicket;
        [SerializeField] private Text               rewardTicketAmountText;
        [SerializeField] private GameObject         rewardHeart;
        [SerializeField] private Text               rewardHeartAmountText;
        [SerializeField] private GameObject         rewardPack;
        [SerializeField] private Text               rewardPackAmountText;
        [SerializeField] private GameObject         rewardSkin;
        [SerializeField] private Text               rewardSkinAmountText;
        [SerializeField] private GameObject         closeButton;
        #endregion

        #region Internal fields
        private Action  OnOkPressedAction;
        /// <summary>
        /// Set before the callback runs and never reset, so one instance invokes its OK action at
        /// most once, even if OK and back are both pressed.
        /// </summary>
        private bool    okActionExecuted    = false;
        /// <summary>
        /// Defaults to true, so the back button closes the popup unless a MessageConfig turns the
        /// close button off.
        /// </summary>
        private bool    showCloseButton     = true;

        /// <summary>
        /// Cached when the popup opens so UI_CloseView can hand focus back to the same HUD
        /// instance.
        /// </summary>
        private EditModeHUDView editModeHudView;
        #endregion
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
    
            // The HUD is looked up only when it is active, and the null check still guards against
            // GetActiveView returning nothing.
            if (ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.EditModeHUDView))
            {
                editModeHudView = ViewManager.Instance.GetActiveView<EditModeHUDView>(
                    (int)Evrivik.RCTM.GeneratedEnums.ViewEnum.EditModeHUDView);
    
                if (editModeHudView != null)
                {
                    editModeHudView.ViewLostFocus();
                }
            }
    
            base.TransitionIn(onInComplete);
        }
    
        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            // Memory is cleaned before the base transition starts, with the close sound playing
            // alongside.
            MemoryCleaner.CleanMemory();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
            base.TransitionOut(onOutComplete);
        }
    
        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            // Without a close button, back is treated as OK so the stored callback still runs.
            if (!showCloseButton)
            {
                UI_OKPressed();
            } else
            {
                UI_CloseView();
            }
        }
        
        #region ViewManager callbacks
        public override void UpdateView(System.Object data)
        {
            // Any other data goes to the base view and leaves the stored action and flags as they
            // were, so the close-button rule below uses the previous state.
            if (data is MessageConfig)
            {
                var localization = Localization.Instance;
                var messageConfig   = (MessageConfig)data;
                OnOkPressedAction   = messageConfig.OnOkPressedAction;
    
                messageTitle.text   = localization.GetLocalizedString(messageConfig.titleId);
                messageText.text    = localization.GetLocalizedString(messageConfig.messageId);
    
                showCloseButton     = messageConfig.showCloseButton;
    
                // With a null or empty id the label keeps the text it already had.
                if (messageConfig.okButtonId != null && messageConfig.okButtonId.Length > 0)
                {
                    okButtonText.text = localization.GetLocalizedString(messageConfig.okButtonId);
                }
    
                // Each reward is toggled separately; for example, tickets 3 and hearts 0 shows the
                // ticket icon with "3" and hides the heart.
                if (messageConfig.showReward)
                {
                    rewardsParent.SetActive(true);
                    if (messageConfig.rewardTicketAmount > 0)
                    {
                        this.rewardTicketAmountText.text = messageConfig.rewardTicketAmount.ToString();
                        this.rewardTicket.SetActive(true);
                    }
                    else
                    {
                        this.rewardTicket.SetActive(false);
                    }
    
                    if (messageConfig.rewardHeartAmount > 0)
                    {
                        this.rewardHeartAmountText.text = messageConfig.rewardHeartAmount.ToString();
                        this.rewardHeart.SetActive(true);
                    }
                    else
                    {
                        this.rewardHeart.SetActive(false);
                    }
    
                    if (messageConfig.rewardPackAmount > 0)
                    {
                        this.rewardPackAmountText.text = messageConfig.rewardPackAmount.ToString();
                        this.rewardPack.SetActive(true);
                    }
                    else
                    {
                        this.rewardPack.SetActive(false);
                    }
                    if (messageConfig.rewardSkinAmount > 0)
                    {
                        this.rewardSkinAmountText.text = messageConfig.rewardSkinAmount.ToString();
                        this.rewardSkin.SetActive(true);
                    }
                    else
                    {
                        this.rewardSkin.SetActive(false);
                    }
                }
                else
                {
                    rewardsParent.SetActive(false);
                }
            }
            else
            {
                base.UpdateView(data);
            }
     
            // If the message does not have an "Ok" action associated with the pressing of the "Ok" button,
            // then the "Close" button shall never be active .
            if(OnOkPressedAction == null || !showCloseButton)
            {
                // Nothing here turns the close button back on, so once hidden it stays hidden for
                // this instance.
                closeButton.SetActive(false);
            }
        }
        #endregion

        #region UI callbacks
        public void UI_CloseView()
        {
            // Removes this view with no completion callback and without recreating it.
            ViewManager.Instance.RemoveView(
                viewID:         viewID,
                onOutComplete:  (Action)null,
                recreateView:   false);

            MemoryCleaner.CleanMemory();

            // The HUD is checked again because it may have closed while the popup was open.
            if (ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.EditModeHUDView)
                && editModeHudView != null)
            {
                editModeHudView.ViewGainedFocus();
            }
        }

        public void UI_OKPressed()
        {
            UI_CloseView();

            if (OnOkPressedAction != null && !okActionExecuted)
            {
                // The flag is set before the call, so a re-entrant OK press from inside the
                // callback cannot run it a second time.
                okActionExecuted = true;
                // This callback might cause the opening of another Christy dialog, so this
                // method's execution should ideally be the last one during this dialog life cycle.
                OnOkPressedAction();
            }
        }
        #endregion
    }
}
