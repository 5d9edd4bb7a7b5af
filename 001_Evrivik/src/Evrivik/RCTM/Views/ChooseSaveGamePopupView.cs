/*
 * Shows a popup that lets the player choose between a server-side save and the local save after
 * linking either Facebook or a gaming network. UpdateView receives a bool that sets
 * IsGamingNetworkPopup and picks the platform wording. TransitionIn builds one data summary for
 * each save from SocialPlatformsManager, Account and Wallet. Start pushes those summaries into the
 * card widgets and asks PlayFab for the last save time. Picking a card opens a confirm panel, and
 * confirming calls the matching SocialPlatformsManager take-save method. Closing asks for
 * confirmation, cancels the connection and restores the park views.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.L10N;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Player;
using UnityEngine.Purchasing;
using System;
using PlayFab;
using PlayFab.ClientModels;
using Evrivik.RCTM.DeLorean;
using System.Collections.Generic;
using Evrivik.RCTM.MemoryManagement;

namespace Evrivik.RCTM.Views
{
	public class ChooseSaveGamePopupView : BaseView
    {
        #region Constants

        /// <summary>
        /// Localization keys, each resolved through Localization.GetLocalizedString before display.
        /// </summary>
        static readonly string ChooseFacebookMessage                                = "popup__choose__save_game__message_Facebook";
        static readonly string ChooseGameCenterMessage                              = "popup__choose__save_game__message_GameCenter";
        static readonly string ChooseGooglePlayMessage                              = "popup__choose__save_game__message_GooglePlay";
        static readonly string FacebookTitle                                        = "popup__choose__save_game__facebook_save";
        static readonly string GameCenterTitle                                      = "popup__choose__save_game__gc_save";
        static readonly string GooglePlayTitle                                      = "popup__choose__save_game__gp_save";
        static readonly string LastPlayedMessage                                    = "popup__choose__save_game__last_played";
        static readonly string ConfirmationServerGameMessage                        = "popup__choose__save_game__confirmation__online";
        static readonly string ConfirmationLocalGameMessage                         = "popup__choose__save_game__confirmation__local";
        static readonly string InformationPopupTitle                                = "popup__choose__save_game__message_title";
        static readonly string InformationPopupMessage                              = "popup__choose__save_game__message_body";
        static readonly string ClosePopupTitle                                      = "view__park_editor__enter_popup__title";
        static readonly string ClosePopupMessage                                    = "popup__choose__save_game__confirmation__cancel";
        /// <summary>
        /// Platform variants of the cancel and dismiss keys: on RuntimePlatform.IPhonePlayer the
        /// _gm key is picked, on every other platform the _gp key.
        /// </summary>
        static readonly string popup__choose__save_game__confirmation__cancel_gp    = "popup__choose__save_game__confirmation__cancel_gp";
        static readonly string popup__choose__save_game__confirmation__cancel_gm    = "popup__choose__save_game__confirmation__cancel_gm";
        static readonly string popup__choose__save_game__dismiss                    = "popup__choose__save_game__dismiss";
        static readonly string popup__choose__save_game__dismiss_gp                 = "popup__choose__save_game__dismiss_gp";
        static readonly string popup__choose__save_game__dismiss_gm                 = "popup__choose__save_game__dismiss_gm";

        #endregion

        /// <summary>
        /// onlineSavegame and localSavegame are the two selectable cards; the confirm panel has its
        /// own pair of widgets that mirror them.
        /// </summary>
        [Header("Choose Save")]
        [SerializeField]
        ChooseSaveGameUIFeedback onlineSavegame;

        [SerializeField]
        ChooseSaveGameUIFeedback localSavegame;

        [SerializeField]
        GameObject CloseButton;

        [SerializeField]
        Text DismissMessage;

        /// <summary>
        /// Set only in UpdateView, as the negation of the bool it receives. False selects the
        /// Facebook keys and calls, true selects the gaming network keys and calls.
        /// </summary>
        bool IsGamingNetworkPopup = false;

        [SerializeField]
        Text Message;

        /// <summary>
        /// Underlying values are 0 for Online and 1 for Local, matching the index
        /// UI_SelectSaveChoice receives from the UI.
        /// </summary>
        enum SaveGameType
        {
            Online, Local
        }

        [Header("Confirm Choice")]
        [SerializeField]
        GameObject confirmChoicePanel;

        [SerializeField]
        ChooseSaveGameUIFeedback confirmOnlineSavegame;

        [SerializeField]
        ChooseSaveGameUIFeedback confirmLocalSavegame;

        [SerializeField]
        GameObject confirmOnlineSavegameButton;

        [SerializeField]
        GameObject confirmLocalSavegameButton;

        [SerializeField]
        Text messageConfirmText;

        /// <summary>
        /// Both summaries are filled in TransitionIn and read in Start.
        /// </summary>
        ChooseSaveGameData onlineData;
        ChooseSaveGameData localData;

        /// <summary>
        /// Reads onlineData and localData, so it relies on TransitionIn having filled them first;
        /// otherwise the cards get unset data.
        /// </summary>
        void Start()
        {
            onlineSavegame.SetTextFeedback(onlineData);
            confirmOnlineSavegame.SetTextFeedback(onlineData);
            localSavegame.SetTextFeedback(localData);
            confirmLocalSavegame.SetTextFeedback(localData);
            GetLastPlayedSession();
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            base.TransitionIn(onInComplete);

            MemoryCleaner.CleanMemory();

            ViewManager viewManager = ViewManager.Instance;
            // Removes the loading box and the main HUD while this popup is up; BackToPark adds
            // HUD_MAIN back.
            viewManager.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.LOADING_BOX, null);
            viewManager.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.HUD_MAIN, null);

            // Online data
            ulong parkValue = SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.ParkValue;
            // A park value of exactly 1 is displayed as 0; every other value is shown unchanged.
            if(parkValue == 1)
            {
                parkValue = 0;
            }
            Localization localizationManager = Localization.Instance;
            // Online tickets are shown with plain ToString, while the local summary runs its
            // tickets through StringFormatGameCurrency.
            onlineData = new ChooseSaveGameData
            {
                savegameLevelText = SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.Level.ToString(),
                savegameParkValueText = localizationManager.StringFormatParkValue((long)parkValue, false),
                savegameCoinsText = localizationManager.StringFormatGameCurrency(SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.Coins, false),
                savegameTicketsText = SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.Tickets.ToString(),
                savegamePlayfabID = SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.PlayfabId,
            };

            // Local data
            parkValue = SocialPlatformsManager.Instance.PlayerBasicInfo.ParkValue;
            // Same display rule as for the online park value: 1 shows as 0.
            if (parkValue == 1)
            {
                parkValue = 0;
            }

            Wallet wallet = Wallet.Instance;
            // The local level comes from Account; coins and tickets are the wallet's soft and hard
            // currency.
            localData = new ChooseSaveGameData
            {
                savegameLevelText = Account.Instance.PlayerLevel.ToString(),
                savegameParkValueText = localizationManager.StringFormatParkValue((long)parkValue, false),
                savegameCoinsText = localizationManager.StringFormatGameCurrency(wallet.SoftCurrency, false),
                savegameTicketsText = localizationManager.StringFormatGameCurrency(wallet.HardCurrency, false),
                savegamePlayfabID = SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId,
            };
        }

		/// <summary>
		/// Left empty, so the back button does nothing here and the popup can only be left through
		/// a save choice or UI_CloseView.
		/// </summary>
		public override void OnBackButtonPressedCallBack()
        {
            
        }

        public void UI_SelectSaveChoice(int choiceIndex) 
        {
            // Any index other than 0 counts as Local for the toggles below, because each check
            // compares only against Online. Index 1 shows the local widgets, and so would 5.
            SaveGameType saveGameType = (SaveGameType)choiceIndex;
            confirmOnlineSavegame.gameObject.SetActive(saveGameType == SaveGameType.Online);
            confirmLocalSavegame.gameObject.SetActive(saveGameType != SaveGameType.Online);

            confirmOnlineSavegameButton.SetActive(saveGameType == SaveGameType.Online);
            confirmLocalSavegameButton.SetActive(saveGameType != SaveGameType.Online);

            messageConfirmText.text = Localization.Instance.GetLocalizedString(saveGameType == SaveGameType.Online? ConfirmationServerGameMessage : ConfirmationLocalGameMessage);

            // Opens the confirmation step; UI_GoBackToChoose hides it again without changing any
            // state.
            confirmChoicePanel.SetActive(true);
        }

        public void UI_ShowInformationPopup()
        {
            // Opens a plain information dialog; its close button runs CloseInformationPopup, which
            // removes that dialog.
            GameDialog gameDialogData = new GameDialog(Localization.Instance.GetLocalizedString(InformationPopupMessage));
            gameDialogData.title = Localization.Instance.GetLocalizedString(InformationPopupTitle); ;
            gameDialogData.closeButtonCallback = CloseInformationPopup;
            Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.POPUP_GAME_DIALOG, gameDialogData);
        }

        void CloseInformationPopup(object data) 
        {
            Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.POPUP_GAME_DIALOG ,null);
        }

        /// <summary>
        /// Takes the server save through the Facebook or gaming network path. It then removes only
        /// this popup and does not re-add the park views as the local path does.
        /// </summary>
        public void UI_TakeOnlineSave() 
        {
            MemoryCleaner.CleanMemory();
            if (IsGamingNetworkPopup)
            {
                SocialPlatformsManager.Instance.TakeServerSaveGameOnGamingNetworkConnected();
            }
            else
            {
                SocialPlatformsManager.Instance.TakeServerSaveGameOnFacebookConnected();
            }

            Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.POPUP_SAVEGAME_STRATEGIE, null);
        }

        /// <summary>
        /// Keeps the local save through the path matching IsGamingNetworkPopup, then BackToPark
        /// removes this popup and restores the park screens.
        /// </summary>
        public void UI_TakeLocalSave()
        {
            if(IsGamingNetworkPopup)
            {
                SocialPlatformsManager.Instance.TakeLocalSaveGameOnGamingNetworkConnected();
            }
            else
            {
                SocialPlatformsManager.Instance.TakeLocalSaveGameOnFacebookConnected();
            }

            BackToPark();
        }

        public void UI_CloseView()
        {
            Localization localeManager = Localization.Instance;
            // Facebook uses ClosePopupMessage; a gaming network uses the _gm key on iPhone and the
            // _gp key elsewhere.
            string bodyKey = !IsGamingNetworkPopup ? ClosePopupMessage : 
                                                        (Application.platform == RuntimePlatform.IPhonePlayer ? popup__choose__save_game__confirmation__cancel_gm : popup__choose__save_game__confirmation__cancel_gp);
            GameDialog gameDialogData = new GameDialog(localeManager.GetLocalizedString(bodyKey));
            gameDialogData.title = localeManager.GetLocalizedString(ClosePopupTitle);
            gameDialogData.acceptButtonString = localeManager.GetLocalizedString(ParkConstants.LocalizationKeyOk);
            // The close button is disabled, so accepting is the only way out of this dialog, and
            // accepting runs OnPopupDismissed.
            gameDialogData.acceptButtonCallback = OnPopupDismissed;
            gameDialogData.closeButtonEnabled = false;
            Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.POPUP_GAME_DIALOG, gameDialogData);
        }

        public void UI_GoBackToChoose()
        {
            confirmChoicePanel.SetActive(false);
        }

        /// <summary>
        /// Cancels the connection that matches IsGamingNetworkPopup and returns to the park. It
        /// then removes the confirmation dialog opened by UI_CloseView.
        /// </summary>
        void OnPopupDismissed(object data)
        {
            if (IsGamingNetworkPopup)
            {
                SocialPlatformsManager.Instance.CancelGamingNetworkConnection();
            }
            else
            {
                SocialPlatformsManager.Instance.CancelFacebookConnection();
            }
            BackToPark();

            Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.POPUP_GAME_DIALOG, null);
        }

        /// <summary>
        /// Asks PlayFab only for the save timestamp key of the online player and, on success,
        /// writes a "last played" text into both online widgets.
        /// </summary>
        void GetLastPlayedSession() 
        {
            GetUserDataRequest request = new GetUserDataRequest
            {
                PlayFabId = SocialPlatformsManager.Instance.OnlinePlayerBasicInfo.PlayfabId,
                Keys = new List<string>
                {
                    SocialPlatformsManager.PLAYER_SAVE_GAME_TIMESTAMP_KEY
                }
            };
            // Exceptions thrown while starting the request are swallowed. The error callback is
            // empty too, so any failure leaves the last-played text as it was.
            try
            {
                PlayFabClientAPI.GetUserData(request, (result) =>
                {
                    // If the key is absent from the returned data, nothing is shown.
                    if (result.Data.TryGetValue(SocialPlatformsManager.PLAYER_SAVE_GAME_TIMESTAMP_KEY, out UserDataRecord lastPlayedTimestamp))
                    {
                        string dateTime = lastPlayedTimestamp.Value;
                        // A null parse result or a missing current time from TimeManager also
                        // skips the text.
                        DateTime? lastSessionTimeStamp = JsonUtilityX.String2DateTime(dateTime);
                        DateTime? nowTimestamp = TimeManager.Instance.GetDateTime();
                        if (nowTimestamp.HasValue)
                        {
                            TimeSpan? lastSessionTimeSpan = null;
                            if (lastSessionTimeStamp.HasValue)
                            {
                                DateTime value;
                                value = nowTimestamp.Value;
                                lastSessionTimeSpan = value.Subtract(lastSessionTimeStamp.Value);
                            }

                            if (lastSessionTimeSpan.HasValue)
                            {
                                // Format arguments are whole days, then the hour and minute
                                // components. Example: a gap of 2 days, 5 hours and 30 minutes
                                // gives TotalDays 2.23, cast to 2, with Hours 5 and Minutes 30.
                                // Hours stays in 0..23 because days are counted separately.
                                string localizedLastPlayed = string.Format(Localization.Instance.GetLocalizedString(LastPlayedMessage), (int)lastSessionTimeSpan.Value.TotalDays, lastSessionTimeSpan.Value.Hours, lastSessionTimeSpan.Value.Minutes);
                                onlineSavegame.SetLastPlayedText(localizedLastPlayed);
                                confirmOnlineSavegame.SetLastPlayedText(localizedLastPlayed);
                            }
                        }
                    }
                }, (error) => 
                {
                    
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes this popup, then adds the main background, the main HUD and the park stats bar.
        /// </summary>
        void BackToPark()
        {
            MemoryCleaner.CleanMemory();
            Copper.Module.ViewManagerSystem.ViewManager manager = Copper.Module.ViewManagerSystem.ViewManager.Instance;
            manager.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.POPUP_SAVEGAME_STRATEGIE, null);
            manager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MAIN_SCREEN_BG, null);
            manager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.HUD_MAIN, null);
            manager.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.PARK_STATS_BAR, null);
        }

        /// <summary>
        /// Only a bool is handled; data of any other type leaves the view unchanged. Passing true
        /// sets IsGamingNetworkPopup to false and selects the Facebook wording, while false selects
        /// Game Center wording on iPhone and Google Play wording elsewhere.
        /// </summary>
        public override void UpdateView(object data)
        {
            if (data is bool) 
            {
                IsGamingNetworkPopup = !((bool)data);
                // While SocialPlatformsManager reports a loading screen, both the close button and
                // the dismiss message are hidden; otherwise both are shown.
                bool showLoadingField = !SocialPlatformsManager.Instance.IsInLoadingScreen;
                Localization localeManager = Localization.Instance;
                string messageKey = !IsGamingNetworkPopup ? ChooseFacebookMessage : 
                                                                (Application.platform == RuntimePlatform.IPhonePlayer ? ChooseGameCenterMessage : ChooseGooglePlayMessage);
                // The localized message receives the player's name as its first format argument.
                Message.text = string.Format(localeManager.GetLocalizedString(messageKey), SocialPlatformsManager.Instance.GetPlayerName());

                // The same title key goes to the online card and its confirm widget so the two
                // match.
                messageKey = !IsGamingNetworkPopup ? FacebookTitle :
                                                        (Application.platform == RuntimePlatform.IPhonePlayer ? GameCenterTitle : GooglePlayTitle);
                onlineSavegame.SetTitleText(localeManager.GetLocalizedString(messageKey));
                confirmOnlineSavegame.SetTitleText(localeManager.GetLocalizedString(messageKey));

                CloseButton.SetActive(!SocialPlatformsManager.Instance.IsInLoadingScreen);

                DismissMessage.gameObject.SetActive(showLoadingField);
                messageKey = !IsGamingNetworkPopup ? popup__choose__save_game__dismiss :
                                                        (Application.platform == RuntimePlatform.IPhonePlayer ? popup__choose__save_game__dismiss_gm : popup__choose__save_game__dismiss_gp);
                DismissMessage.text = localeManager.GetLocalizedString(messageKey);
            }
        }
    }
}
