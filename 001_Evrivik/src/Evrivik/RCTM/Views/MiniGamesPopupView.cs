/*
 * Shows a popup for the mini game that MiniGamesManager currently has selected, and lets the
 * player act on it. Each time a game is shown, InitializeMiniGame sorts it into a building state:
 * level locked, card not owned, placed in the park, waiting in a box, or owned but needing
 * placement. It then shows or hides the popup's panels to match. That state and the park entity it
 * finds stay in fields, and UI_PlayMiniGame reads them to decide whether to open the shop, start
 * the game, show a toast, or open the entity info view. The arrow buttons step through
 * MiniGameUIOrder and rebuild the panel. While a paid game is placed, Update refreshes the cost
 * reset countdown, and UpdateView starts a reward ceremony one frame after it gets a reward
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;
using EventSystem = Evrivik.RCTM.Events.EventSystem;

namespace Evrivik.RCTM.Views
{
    public class MiniGamesPopupView : BaseView
    {

        /// <summary>
        /// Localization keys passed to Localization.GetLocalizedString. The reset time, unlock
        /// error and error message keys are used as string.Format patterns.
        /// </summary>
        static readonly string view__minigame__entrance_panel_reset_time = "view__minigame__entrance_panel_reset_time";
        static readonly string view__park_entity_selection__find_the_card = "view__park_entity_selection__find_the_card";
        static readonly string view__leaderboard__unlock_error = "view__leaderboard__unlock_error";
        static readonly string view__minigame__entrance_panel__rules_title = "view__minigame__entrance_panel__rules_title";
        static readonly string view__minigame__entrance_panel__rules_text = "view__minigame__entrance_panel__rules_text";
        static readonly string view__minigame__entrance_panel__not_placed = "view__minigame__entrance_panel__not_placed";
        static readonly string view__minigame__entrance_panel__error_message = "view__minigame__entrance_panel__error_message";

        /// <summary>
        /// InitializeMiniGame tests these states in a fixed order: Locked first, then NotOwned,
        /// Placed, OwnedInBox, and OwnedToBuy as the fallback.
        /// </summary>
        enum MiniGameBuildingState
        {
            Locked = 0,
            NotOwned,
            OwnedInBox,
            OwnedToBuy,
            Placed
        }

        //Same order as the enum MiniGamesManager.MiniGameType
        static readonly string[] descriptions = new string[] { "view__minigame__entrance_panel_whack_a_mole_description", "view__minigame__entrance_panel_hammer_game_description", "view__minigame__entrance_panel_arcade_description", "view__minigame__entrance_panel_fortune_teller_description", "view__minigame__entrance_panel_water_gun_description" };

        #region Inspector References
        [SerializeField]
        Text gameTitle;
        [SerializeField]
        Text gameDescription;
        [SerializeField]
        Image gameBuilding;
        [SerializeField]
        Text lockedMessage;

        [Space]
        [SerializeField]
        Image buttonImage;
        //Playing Group
        [SerializeField]
        GameObject playGroup;
        [SerializeField]
        Text gameCost;
        [SerializeField]
        Text freeLabel;
        [SerializeField]
        Text placeLabel;
        //Boxed Group
        [SerializeField]
        GameObject boxedGroup;
        [SerializeField]
        Text numberBoxed;
        //Buy Group
        [SerializeField]
        Text shopLabel;

        [Space]
        [SerializeField]
        GameObject content;
        /// <summary>
        /// Indexed by the integer value of CurrentMiniGame in InitializeMiniGame, while
        /// UI_OnArrowPressed uses this array's Length as the wrap bound for MiniGameUIOrder.
        /// </summary>
        [Tooltip("Same order as the enum MiniGamesManager.MiniGameType")]
        [SerializeField]
        GameObject[] gamePreviews;

        [SerializeField]
        GameObject emptyContent;

        [Space]
        [SerializeField]
        Text timer;

        [SerializeField]
        Material desaturateMat;

        [Header("MiniGame Cost")]
        [SerializeField]
        CurrencyImageSwapper currencyImageSwapper;
        #endregion

        #region Variables
        MiniGamesManager miniGamesManager;
        /// <summary>
        /// Written only by InitializeMiniGame and read by UI_PlayMiniGame, so the play button
        /// always acts on the state last shown.
        /// </summary>
        MiniGameBuildingState currentBuildingState;
        /// <summary>
        /// Reset to null and then filled by the out parameter of IsMiniGameInPark. UI_PlayMiniGame
        /// dereferences it in the Placed state.
        /// </summary>
        ParkEntity entity;
        /// <summary>
        /// Becomes true only after PlayMiniGame succeeds, and never resets in this class, so a
        /// later UI_CloseView on this instance skips the NormalGameState dispatch.
        /// </summary>
        bool isPlaying = false;
        /// <summary>
        /// Time.time before which Update skips the timer refresh. It starts at 0, so the first
        /// Update with the timer visible refreshes at once.
        /// </summary>
        float nextTime;
        #endregion

        #region BaseClass
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The manager is cached before InitializeMiniGame, because InitializeMiniGame and
            // every callback read it.
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUD).ViewLostFocus();

            Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PopupOpen, 1.0f);

            miniGamesManager = MiniGamesManager.Instance;

            InitializeMiniGame((int)miniGamesManager.CurrentMiniGame);

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PopupClose, 1.0f);

            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();

            UI_CloseView();
        }

        public override void UpdateView(object data)
        {
            // A null data casts to null and skips the ceremony. A non-null object of another type
            // makes the cast throw.
            Dictionary<CurrencyTypeEnum, int> rewardDict = (Dictionary<CurrencyTypeEnum, int>)data;

            if (rewardDict != null)
            {
                CoroutineRunner.RunCoroutine(DelayRewardCeremony(rewardDict));
            }
        }

        /// <summary>
        /// The ceremony uses the building image's position as the point the rewards fly from, and
        /// this view's transform.
        /// </summary>
        IEnumerator DelayRewardCeremony(Dictionary<CurrencyTypeEnum, int> rewardDict)
        {
            //Wait a frame to put the minigame under the buttons
            yield return null;

            //show a reward earned view with a specified location to fly the
            //rewards and coins from
            miniGamesManager.StartRewardCeremony(rewardDict, gameBuilding.transform.position, transform);
        }
        #endregion

        #region Controller
        void Update()
        {
            // The timer is active only for a placed game that is not free, so this is the only
            // case where the countdown is polled.
            if (timer.gameObject.activeSelf && Time.time >= nextTime)
            {
                var resetTime = miniGamesManager.GetCostRefreshIn();
                if (resetTime != null)
                {
                    var loc = Localization.Instance;
                    var reset = resetTime.Value;

                    // A refresh time already in the past shows as zero instead of a negative
                    // duration.
                    if (reset < TimeSpan.Zero)
                    {
                        reset = TimeSpan.Zero;
                    }

                    var displayString = loc.StringFormatSeconds(reset.TotalSeconds);

                    timer.text = string.Format(loc.GetLocalizedString(view__minigame__entrance_panel_reset_time), displayString);

                    float waitingTime = 0.5f;

                    // Days and Hours are components of the span. For example, 2h10m gives Hours 2
                    // and a 30 second wait, while 45 minutes gives 0.5 seconds so the seconds keep
                    // ticking.
                    var t = TimeSpan.FromSeconds(reset.TotalSeconds);

                    // We can wait more before checking the time again
                    if (t.Days > 0 || t.Hours > 0)
                    {
                        waitingTime = 30;
                    }

                    nextTime = Time.time + waitingTime;
                }
                else
                {
                    // With no refresh time available, the text is left as it is and polled again
                    // after half a second.
                    nextTime = Time.time + 0.5f;
                }

            }
        }

        void InitializeMiniGame(int miniGameIndex)
        {
            var data = miniGamesManager.GetMiniGameBaseCardData();
            var loc = Localization.Instance;

            entity = null;

            var isCurrentMiniGamePlaced = miniGamesManager.IsMiniGameInPark(miniGamesManager.CurrentMiniGame, out entity);
            var isFree = false;

            // Example: levelUnlock 10 with player level 8 gives Locked, and the unlock error is
            // formatted with 10.
            if(data.levelUnlock > Account.Instance.PlayerLevel)
            {
                currentBuildingState = MiniGameBuildingState.Locked;
                lockedMessage.text = string.Format(loc.GetLocalizedString(view__leaderboard__unlock_error), data.levelUnlock);
            }
            else if (!data.IsCardOwned())
            {
                currentBuildingState = MiniGameBuildingState.NotOwned;
                lockedMessage.text = loc.GetLocalizedString(view__park_entity_selection__find_the_card);
            }
            else if (isCurrentMiniGamePlaced)
            {
                currentBuildingState = MiniGameBuildingState.Placed;

                for (int i = 0, iMax = gamePreviews.Length; i < iMax; ++i)
                {
                    gamePreviews[i].SetActive(i == miniGameIndex);
                }

                // The cost is refreshed before it is read. A cost of zero or less counts as free,
                // which hides the timer and play group and shows the free label. The cost text and
                // currency icon are only updated for a paid game.
                miniGamesManager.RefreshMiniGameCost();

                isFree = miniGamesManager.CurrentMiniGameCost <= 0;

                if (!isFree)
                {
                    gameCost.text = loc.StringFormatParkValue(miniGamesManager.CurrentMiniGameCost);
                    currencyImageSwapper.Initialize(miniGamesManager.CurrentMiniGameCurrency);
                }
            }
            else if (CardInventory.Instance.GetParkEntityAmountAvailableFromBox(data.identificationName) > 0)
            {
                currentBuildingState = MiniGameBuildingState.OwnedInBox;
                numberBoxed.text = "x" + CardInventory.Instance.GetParkEntityAmountAvailableFromBox(data.identificationName).ToString();
            }
            else
            {
                currentBuildingState = MiniGameBuildingState.OwnedToBuy;
            }

            // A preview is visible only in the Placed state, and then only the one matching
            // miniGameIndex.
            if (currentBuildingState != MiniGameBuildingState.Placed)
            {
                for (int i = 0, iMax = gamePreviews.Length; i < iMax; ++i)
                {
                    gamePreviews[i].SetActive(false);
                }
            }

            gameTitle.text = loc.GetLocalizedString(data.locNameId);
            // The descriptions array is indexed the same way as gamePreviews, by the enum value.
            // Any state other than Placed shows the generic not-placed text.
            gameDescription.text = currentBuildingState == MiniGameBuildingState.Placed ? loc.GetLocalizedString(descriptions[miniGameIndex]) : loc.GetLocalizedString(view__minigame__entrance_panel__not_placed);

            lockedMessage.gameObject.SetActive(currentBuildingState == MiniGameBuildingState.Locked || currentBuildingState == MiniGameBuildingState.NotOwned);

            // NotOwned swaps the main content for emptyContent and shows the shop label.
            content.SetActive(currentBuildingState != MiniGameBuildingState.NotOwned);
            emptyContent.SetActive(currentBuildingState == MiniGameBuildingState.NotOwned);

            timer.gameObject.SetActive(currentBuildingState == MiniGameBuildingState.Placed && !isFree);

            playGroup.SetActive(currentBuildingState == MiniGameBuildingState.Placed && !isFree);
            freeLabel.gameObject.SetActive(currentBuildingState == MiniGameBuildingState.Placed && isFree);
            placeLabel.gameObject.SetActive(currentBuildingState == MiniGameBuildingState.OwnedToBuy);

            boxedGroup.SetActive(currentBuildingState == MiniGameBuildingState.OwnedInBox);

            shopLabel.gameObject.SetActive(currentBuildingState == MiniGameBuildingState.NotOwned);

            buttonImage.gameObject.SetActive(currentBuildingState != MiniGameBuildingState.Locked);

            // The button is desaturated only when a park entity exists and is not connected to the
            // entrance. A null entity leaves the default material.
            buttonImage.material = entity == null ? null : entity.ConnectedToEntrance ?  null : desaturateMat;

            gameBuilding.sprite = miniGamesManager.GetMiniGameBuildingSprite();
            // The building is drawn in colour only when the game is placed in the park.
            gameBuilding.material = currentBuildingState == MiniGameBuildingState.Placed ? null : desaturateMat;
        }

        #region UI_Callbacks
        public void UI_PlayMiniGame()
        {
            var data = miniGamesManager.GetMiniGameBaseCardData();

            if (currentBuildingState == MiniGameBuildingState.NotOwned)
            {
                // The shop opens on the cards pack category with this game's card data.
                Wallet.Instance.GotoShopView(new object[] { ShopCategoryEnum.CardsPack, data });
            }
            else if (currentBuildingState == MiniGameBuildingState.Placed)
            {
                // A placed game starts only when its entity is connected to the entrance.
                // Otherwise a toast names the entity, unless a toast is already showing, so toasts
                // don't stack.
                if (entity.ConnectedToEntrance)
                {
                    if (miniGamesManager.PlayMiniGame())
                    {
                        // The view is removed only when PlayMiniGame reports success. On failure
                        // the popup stays open.
                        isPlaying = true;
                        ViewManager.Instance.RemoveView(ViewEnum.MiniGames);
                    }
                }
                else if (!ViewManager.Instance.IsActiveView(ViewEnum.Toast))
                {
                    ViewManager.Instance.AddView(ViewEnum.Toast, string.Format(Localization.Instance.GetLocalizedString(view__minigame__entrance_panel__error_message), Localization.Instance.GetLocalizedString(entity.parkEntityData.locNameId)));
                }
            }
            else
            {
                // Locked, OwnedInBox and OwnedToBuy all open the entity info view for this card,
                // flagged to reopen this popup when that view closes.
                ParkEntityInfoView.ParkEntityDataInitializeInfo info = new ParkEntityInfoView.ParkEntityDataInitializeInfo()
                {
                    cardData = data,
                    reopenMiniGameOnClose = true
                };

                ViewManager.Instance.AddView(ViewEnum.ParkEntityInfo, info);
            }
        }

        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView(ViewEnum.MiniGames);

            if (!isPlaying)
            {
                // Closing without starting a game returns the game to its normal state.
                EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState, null);
            }
        }

        public void UI_OnArrowPressed(bool isNext)
        {
            if (gamePreviews != null && gamePreviews.Length > 0)
            {
                // The position comes from MiniGameUIOrder, not from the enum value. If the current
                // game is missing, IndexOf returns -1: next gives 0, and previous gives -2, which
                // wraps to the last entry.
                var index = Array.IndexOf(miniGamesManager.MiniGameUIOrder, miniGamesManager.CurrentMiniGame);

                if (isNext)
                {
                    // Wrap example with 5 previews: index 4 moves to 0 going next, and index 0
                    // moves to 4 going back.
                    index++;

                    if (index >= gamePreviews.Length)
                    {
                        index = 0;
                    }
                }
                else
                {
                    index--;

                    if (index < 0)
                    {
                        index = gamePreviews.Length - 1;
                    }
                }

                miniGamesManager.CurrentMiniGame = miniGamesManager.MiniGameUIOrder[index];

                // InitializeMiniGame receives the enum value of the chosen game, not its UI
                // position.
                InitializeMiniGame((int)miniGamesManager.CurrentMiniGame);
            }
        }

        public void UI_OnQuestionMarkPressed()
        {
            // The rules open through the Doodle view, with the title and body localized and the
            // text anchored to the upper left.
            GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString(view__minigame__entrance_panel__rules_text));
            gameDialog.title = Localization.Instance.GetLocalizedString(view__minigame__entrance_panel__rules_title);
            gameDialog.alignement = TextAnchor.UpperLeft;
            ViewManager.Instance.AddView(ViewEnum.Doodle, gameDialog);
        }
        #endregion
        #endregion
    }
}
