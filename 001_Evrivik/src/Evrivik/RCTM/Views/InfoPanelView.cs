/*
 * Shows the popup that describes a selected park entity, using one of four child panels plus a row
 * of locator arrows. Callers drive it through UpdateView with a command struct. Start registers
 * for game-state and UI events, and some of those events close the view. Closing runs through
 * RemoveThisView, which tidies the active panel, unregisters and disposes the children, then asks
 * ViewManager to remove the view. currentActiveInfoPanel is the state shared by refresh and the
 * button callbacks, so those calls need an INITIALIZE or SHOW_PARK_ENTRANCE command to have run
 * first.
 */
using Copper.Module.ViewManagerSystem;
using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using UnityEngine.UI;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Views
{
    public class InfoPanelView : BaseView, IEventObserver
    {
        #region Private Variables
        /// <summary>
        /// Panel that refresh and the button callbacks forward to. It stays null until INITIALIZE
        /// or SHOW_PARK_ENTRANCE sets it.
        /// </summary>
        InfoPanel currentActiveInfoPanel;
        /// <summary>
        /// Set just before the view is removed so TransitionOut leaves the main HUD unfocused, as
        /// do the two flags below.
        /// </summary>
        bool isMovingEntity;
        protected bool isColoringEntity;
        protected bool isEnteringMiniGame;
        /// <summary>
        /// Layout values for locatorArrows: the Big pair goes with the large panel, the Small pair
        /// with the small and props panels, and bathroom utilities mix small spacing with big
        /// bottom padding.
        /// </summary>
        const int ArrowsSpaceBigPanel = 745;
        const int ArrowsBottomBigPanel = 100;
        const int ArrowsSpaceSmallPanel = 625;
        const int ArrowsBottomSmallPanel = 55;

        /// <summary>
        /// The same array is passed to Register in Start and to Unregister in Dispose, so every
        /// subscription is removed again.
        /// </summary>
        readonly Type[] eventsToListen = new Type[] {
            typeof(GameStateEvent),
            typeof(UIEvent)
        };
        #endregion

        #region SerializeFields
        [SerializeField] InfoPanel infoPanelSmall;
        [SerializeField] InfoPanelCollectableEntities infoPanelLarge;
        [SerializeField] InfoPanelParkEntrance infoPanelParkEntrance;
        [SerializeField] InfoPanelProps infoPanelProps;
        [SerializeField] HorizontalLayoutGroup locatorArrows;
        #endregion

        #region Region MonoBehaviors
        protected void Start()
        {
            EventSystem.Register(this, eventsToListen);
            // Sent each time this view starts, before any panel content is set.
            EventSystem.Dispatch(CampaignBoostEvents.OnCloseMarketingCampaignFeedBack);
        }
        #endregion

        #region HandleEvents
        /// <summary>
        /// Only TerraformEditorState and the five listed UI events act here, and they all close the
        /// view; every other event is ignored, and data is never read.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, System.Object data)
        {
            if (gameEvent is GameStateEvent)
            {
                GameStateEvent evt = (GameStateEvent)gameEvent;
                switch (evt)
                {
                    case GameStateEvent.TerraformEditorState:
                        RemoveThisView();
                        break;
                }
            }
            else if (gameEvent is UIEvent)
            {
                switch ((UIEvent)gameEvent)
                {
                    case UIEvent.BuildButtonPressed:
                    case UIEvent.OpenPackPressed:
                    case UIEvent.PurchaseRecapStarted:
                    case UIEvent.GiftRecapStarted:
                    case UIEvent.CardUpgradePressed:
                        RemoveThisView();
                        break;
                }
            }
        }
        #endregion

        #region Region ClosePanel Logic
        private void RemoveThisView()
        {
            // Only collectable panels have a price panel, which is closed before the children are
            // disposed.
            if (currentActiveInfoPanel is InfoPanelCollectable)
            {
                InfoPanelCollectable infoPanel = (InfoPanelCollectable)currentActiveInfoPanel;
                infoPanel.ClosePricePanel();
            }
            // Unregistering and disposing come before RemoveView, so the event system no longer
            // calls this view while it is being removed.
            Dispose();
            ViewManager.Instance.RemoveView(viewID);
        }
        #endregion

        #region Region Base View Logic
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {

            // The HUD loses focus while the popup is up; TransitionOut gives it back.
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView).ViewLostFocus();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            // When any of the three flags is set, the HUD is left without focus for the flow the
            // pressed button started.
            if (!isMovingEntity && !isColoringEntity && !isEnteringMiniGame)
            {
                ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView).ViewGainedFocus();
            }
            CloseAllInfoPanels();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1.0f);
            Dispose();
            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            RemoveThisView();
        }

        private void Dispose()
        {
            EventSystem.Unregister(this, eventsToListen);
            infoPanelSmall.Dispose();
            infoPanelLarge.Dispose();
            infoPanelParkEntrance.Dispose();
            infoPanelProps.Dispose();
        }

        /// <summary>
        /// Null data, or data that is not a command struct, reaches only the base implementation.
        /// </summary>
        public override void UpdateView(System.Object data)
        {
            base.UpdateView(data);
            if (data == null)
            {
                return;
            }
            if (data is InfoPanelViewCommandStruct)
            {
                InfoPanelViewCommandStruct currentCommand = (InfoPanelViewCommandStruct)data;
                switch (currentCommand.command)
                {
                    case INFO_PANEL_VIEW_COMMAND.INITIALIZE:
                        {
                            // parkEntity and showLocatorArrows are read only for this command.
                            ShowInfoPanelForParkEntity(currentCommand.parkEntity, currentCommand.showLocatorArrows);
                        }
                        break;

                    case INFO_PANEL_VIEW_COMMAND.REFRESH_VIEW:
                        {
                            RefreshInfoPanel();
                        }
                        break;

                    case INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW:
                        {
                            RemoveThisView();
                        }
                        break;
                    // The park entrance panel needs no entity, and the arrows are always hidden
                    // for it.
                    case INFO_PANEL_VIEW_COMMAND.SHOW_PARK_ENTRANCE:
                        {
                            CloseAllInfoPanels();
                            infoPanelParkEntrance.gameObject.SetActive(true);
                            currentActiveInfoPanel = infoPanelParkEntrance;
                            locatorArrows.gameObject.SetActive(false);
                        }
                        break;

                }

            }
        }

        /// <summary>
        /// Example: a Prop with PropData opens the props panel with spacing 625 and bottom 55. A
        /// bathroom utility opens the small panel with spacing 625 and bottom 100. A Shop opens the
        /// large panel with spacing 745 and bottom 100. A card type outside these cases activates
        /// no panel and leaves the arrow layout unchanged, but still applies the arrow flag and
        /// plays the sound.
        /// </summary>
        private void ShowInfoPanelForParkEntity(ParkEntity parkEntity, bool showLocatorArrows)
        {
            CloseAllInfoPanels();

            switch (parkEntity.parkEntityData.cardType)
            {
                case CardTypeEnum.Prop:
                    {
                        // Props whose data is not PropData fall back to the small panel.
                        if(parkEntity.parkEntityData is PropData)
                        {
                            infoPanelProps.SetParkEntity(parkEntity);
                            infoPanelProps.gameObject.SetActive(true);
                            currentActiveInfoPanel = infoPanelProps;
                        }
                        else
                        {
                            infoPanelSmall.SetParkEntity(parkEntity);
                            infoPanelSmall.gameObject.SetActive(true);
                            currentActiveInfoPanel = infoPanelSmall;
                        }
                        locatorArrows.spacing = ArrowsSpaceSmallPanel;
                        locatorArrows.padding.bottom = ArrowsBottomSmallPanel;
                        break;
                    }

                case CardTypeEnum.Utilities:
                    {
                        // Photo booths reuse the props panel; other utilities use the small one.
                        if(parkEntity.parkEntityData is PhotoBoothData)
                        {
                            infoPanelProps.SetParkEntity(parkEntity);
                            infoPanelProps.gameObject.SetActive(true);
                            currentActiveInfoPanel = infoPanelProps;
                        }
                        else
                        {
                            infoPanelSmall.SetParkEntity(parkEntity);
                            infoPanelSmall.gameObject.SetActive(true);
                            currentActiveInfoPanel = infoPanelSmall;
                        }
                        locatorArrows.spacing = ArrowsSpaceSmallPanel;
                        // Bathrooms keep small spacing but get the big-panel bottom padding.
                        locatorArrows.padding.bottom = parkEntity.parkEntityData is BathroomData ? ArrowsBottomBigPanel : ArrowsBottomSmallPanel;
                        break;
                    }

                case CardTypeEnum.Shop:
                case CardTypeEnum.Station:
                case CardTypeEnum.Resto:
                case CardTypeEnum.FlatRide:
                case CardTypeEnum.BYO:
                    {
                        infoPanelLarge.SetParkEntity(parkEntity);
                        infoPanelLarge.gameObject.SetActive(true);
                        currentActiveInfoPanel = infoPanelLarge;
                        locatorArrows.spacing = ArrowsSpaceBigPanel;
                        locatorArrows.padding.bottom = ArrowsBottomBigPanel;
                        if(parkEntity.parkEntityData is RideData)
                        {
                            // The string names the tutorial step that listens for a ride panel
                            // opening.
                            EventSystem.Dispatch(TutorialEvent.Tutorial, "OpenRideInfoPanel");
                        }
                    }
                    break;
            }

            // Whatever panel was chosen, the caller's flag alone decides whether the arrows show.
            locatorArrows.gameObject.SetActive(showLocatorArrows);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1.0f);
        }

        private void RefreshInfoPanel()
        {
            // Delegates to whichever panel was shown last.
            currentActiveInfoPanel.RefreshInfoPanel();
        }

        /// <summary>
        /// Checks the small, large, entrance and props panels in that order and closes only the
        /// first active one it finds. The show paths call this before activating a single panel.
        /// </summary>
        private void CloseAllInfoPanels()
        {
            if (infoPanelSmall.gameObject.activeSelf)
            {
                infoPanelSmall.CloseInfoPanel();
            }
            else if (infoPanelLarge.gameObject.activeSelf)
            {
                infoPanelLarge.CloseInfoPanel();
            }
            else if (infoPanelParkEntrance.gameObject.activeSelf)
            {
                infoPanelParkEntrance.CloseInfoPanel();
            }
            else if(infoPanelProps.gameObject.activeSelf)
            {
                infoPanelProps.CloseInfoPanel();
            }
        }

        /// <summary>
        /// Commands read by UpdateView; each one maps to a single case there.
        /// </summary>
        public enum INFO_PANEL_VIEW_COMMAND
        {
            INITIALIZE,
            REFRESH_VIEW,
            SHOW_PARK_ENTRANCE,
            CLOSE_VIEW,
        }

        /// <summary>
        /// Payload passed to UpdateView; only INITIALIZE uses parkEntity and showLocatorArrows.
        /// </summary>
        public struct InfoPanelViewCommandStruct
        {
            public INFO_PANEL_VIEW_COMMAND command;
            public ParkEntity parkEntity;
            public bool showLocatorArrows;
        }
        #endregion

        #region UI Button Callbacks
        /// <summary>
        /// The flag is set before RemoveThisView so that, when TransitionOut runs, the HUD is not
        /// refocused over the move flow.
        /// </summary>
        public void UI_MoveButtonPressed()
        {
            isMovingEntity = true;
            currentActiveInfoPanel.MoveEntityButtonPressed();
            RemoveThisView();
        }

        public void UI_ColorSelectionButton()
        {
            // Same pattern as the move button: flag first, then forward to the panel, then remove
            // the view.
            isColoringEntity = true;
            currentActiveInfoPanel.ColorSelectionButtonPressed();
            RemoveThisView();
        }

        public void UI_MiniGameButton()
        {
            // Same pattern again, keeping the HUD unfocused while the mini-game starts.
            isEnteringMiniGame = true;
            currentActiveInfoPanel.MiniGameButtonPressed();
            RemoveThisView();
        }

        public void UI_LocatorArrowPressed(Boolean isNext)
        {
            // Only forwards the direction; this view does not change the selected entity itself.
            EventSystem.Dispatch(UIEvent.ItemsLocatorArrowPressed, isNext);
        }
        #endregion
    }
}
