/*
 * Drives the main in-game heads-up display by turning game-state, wallet, UI and localization
 * events into one of the UpdateViewCommand layouts. SetMainHUDViewType applies the layout by
 * toggling the top bars, the center and bottom icons and the icon buttons, and it records the
 * choice in lastCommand. Entering a park, or starting inside the park hub, runs Initialize, which
 * picks the first layout and plays an entry animation. The static notInPark flag is shared by
 * every instance and gates both SetMainHUDViewType and the once-per-second Update refresh. That
 * Update also uses the static updateRedBadge flag and the pack queue to recount new cards or start
 * the next pack ceremony. Currency animations, VFX target positions, shop, quit and debug buttons
 * mostly forward to the top bar or to managers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Diagnostics;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social.FriendCode;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Scenario;
using Copper.Module.ViewManagerSystem;
using System.Collections.Generic;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Views
{
    public class MainHUDView : BaseView, IEventObserver
    {
        /// <summary>
        /// Localization keys, not display text; ConfirmQuitGame resolves them through Localization
        /// at the moment the dialog is built.
        /// </summary>
        private static readonly string quit_game__confirm_message = "quit_game__confirm_message";
        private static readonly string quit_game__title = "quit_game__title";

        /// <summary>
        /// Card packs waiting for an opening ceremony; Update starts the ceremony for the head of
        /// this queue when no overlay, level-up, tutorial sequence, inventory lock or level lerp is
        /// in progress.
        /// </summary>
        public static Queue<CardPack> triggerOpenPackCeremony = new Queue<CardPack>();
        public static bool triggerOpenPackCeremonyLock = false;
        public static bool ceremonyLock = false;

        /// <summary>
        /// Set by RefreshRedBadge and cleared by ComputeRedBadge; Update checks it on its
        /// one-second tick, so a request is served at most once per tick however many times it was
        /// raised.
        /// </summary>
        public static bool updateRedBadge = true;

        /// <summary>
        /// Static, so it is shared by every MainHUDView: false from ParkEntered until ParkExited.
        /// While it is true, Update does nothing and SetMainHUDViewType returns before changing any
        /// layout.
        /// </summary>
        private static bool notInPark = true;
        /// <summary>
        /// Badge count given to the settings button when an UpdateRedBadgeSettings payload is a
        /// string that does not parse as an int.
        /// </summary>
        private const int InvalidBadgeCount = 0;

        /// <summary>
        /// Layouts the HUD can switch to; UpdateUI means re-apply lastCommand. None and
        /// ViewTypeCount have no case in SetMainHUDViewType, so passing them only resets icon
        /// visibility and refreshes values.
        /// </summary>
        public enum UpdateViewCommand
        {
            None,
            UpdateUI,
            ChangeToFullView,
            ChangeToOnlyInfoUIView,
            ChangeToOnlyInfoUIWithoutShopButtonsView,
            ChangeToOnlyLevelAndMoneyView,
            ChangeToOnlyLevelInfoView,
            ChangeToEmptyView,
            ChangeToScenarioEndedView,
            ViewTypeCount
        }

        public static bool NotInPark
        {
            get { return notInPark; }
        }

        /// <summary>
        /// The layout SetMainHUDViewType last applied; UpdateUI and the first-heart refresh
        /// re-apply it.
        /// </summary>
        public UpdateViewCommand LastCommand
        {
            get { return lastCommand; }
        }

        #region Variables
        [SerializeField]
        private GameObject iconButtons = null;
        [SerializeField]
        private Text mainRedBadge = null;
        [SerializeField]
        private GameObject socialButtonRedBadge = null;
        [SerializeField]
        private Text socialButtonRedBadgeText = null;

        [Space]
        [SerializeField]
        private MainHudTopUIBars topUIBars = null;
        [SerializeField]
        private MainHudBottomIcons bottomIcons = null;
        [SerializeField]
        private MainHudCenterIcons centerIcons = null;

        // The HUD parts that the heart tutorial clears (TutorialView.ClearScreenForHeartTuto); unset where a HUD has none.
        public ScreenButtonController scrBtnCtrl = null;
        /// <summary>
        /// Part of the set of HUD parts the heart tutorial clears, described in the comment above;
        /// ButtonsView gives this one a Hide method.
        /// </summary>
        public ButtonsView _topButtonsView = null;
        public Component _getCardsButtonView = null, _squad3Helper = null, _wishListButtonView = null, _mailButtonView = null, _recenterButtonView = null, _settingsButtonView = null;

        /// <summary>
        /// Minimal component whose Hide deactivates its own GameObject, so a caller can hide the
        /// group without touching children one by one.
        /// </summary>
        public class ButtonsView : MonoBehaviour
        {
            public void Hide()
            {
                gameObject.SetActive(false);
            }
        }

        [Space]
        [SerializeField]
        private EntryAnim mainParkEntryAnim = null;
        [SerializeField]
        private EntryAnim scenarioParkEntryAnim = null;
        [SerializeField]
        private EntryAnim waterParkEntryAnim = null;

        [Space]
        [SerializeField]
        private Transform topLeftAlignmentGroup = null;
        [SerializeField]
        private Transform topRightAlignmentGroup = null;

        [Space]
        [SerializeField]
        private GameObject[] developmentControls = null;
        [SerializeField]
        private GameObject extraDevelopmentControls = null;

        /// <summary>
        /// Time.time at which Update may next refresh; each refresh pushes it one second ahead, for
        /// example a refresh at 10.3 allows the next at 11.3.
        /// </summary>
        private float nextTime = 0f;
        /// <summary>
        /// Starts as the full view, so Initialize shows the full HUD unless a completed scenario
        /// switches it to the ended view first.
        /// </summary>
        private UpdateViewCommand lastCommand = UpdateViewCommand.ChangeToFullView;
        /// <summary>
        /// Static cache of Account.HasReceivedFirstHeart; HeartsAdded re-reads it only while it is
        /// false and re-applies the layout once it changes.
        /// </summary>
        public static bool hasReceivedFirstHeart = false;
        /// <summary>
        /// Set while the park editor mode is active; SetMainHUDViewType then accepts only
        /// ChangeToEmptyView and ignores every other layout.
        /// </summary>
        private bool shouldHideMainHud = false;

        /// <summary>
        /// Event types registered in Awake and unregistered in OnDestroy with the same array, so
        /// both calls cover the same types.
        /// </summary>
        private readonly Type[] eventsToListen = new Type[] {
            typeof(GameStateEvent),
            typeof(WalletEvents),
            typeof(UIEvent),
            typeof(CampaignBoostEvents),
            typeof(LocalizationEvent),
        };

        #endregion
        #region Standard_Methods
        /// <summary>
        /// Coroutine responsible for calculating the red badge
        /// </summary>
        IEnumerator computeRedBadgeCoroutine = null;
        /// <summary>
        /// Drops the orientation listener before the base transition so a hidden HUD stops moving
        /// its alignment groups.
        /// </summary>
        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            UILayoutUtils.OnOrientationChange -= OnOrientationChange;
            base.TransitionOut(onOutComplete);
        }

        /// <summary>
        /// Subscribes to orientation changes and hides every development control each time the view
        /// comes in, so UI_DebugButton always starts from a closed panel. OnOrientationChange is
        /// then called once to align to the current screen before the base transition runs.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            UILayoutUtils.OnOrientationChange += OnOrientationChange;
            if (developmentControls != null)
            {
                for (int i = 0, count = developmentControls.Length; i < count; i++)
                {
                    developmentControls[i].SetActive(false);
                }
            }

            if (extraDevelopmentControls != null)
            {
                extraDevelopmentControls.SetActive(false);
            }

            OnOrientationChange();

            base.TransitionIn(onInComplete);
        }

        private void UpdateSocialButton(FriendCodeEvents friendCodeEvent, string friendId)
        {
            if (FriendCodeEvents.GetFriendRequestSuccess == friendCodeEvent)
            {
            }
        }

        /// <summary>
        /// Responsible for updating the red badge of within the social button that shows how many unreaded requests requests the player have. 
        /// </summary>
        [Conditional("RCTM_DEV")]
        private void RefreshSocialButtonRedBadge()
        {
            socialButtonRedBadgeText.text = FriendCodeSystem.ReceivedRequests.Requests.Count.ToString();
            if (socialButtonRedBadge != null)
            {
                socialButtonRedBadge.SetActive(FriendCodeSystem.ReceivedRequests.Requests.Count > 0);
            }
        }

        /// <summary>
        /// Back-button order matters: a friend park visit ignores the button entirely, the base
        /// handler runs next, and an open overlay stops here so the press only closes that overlay.
        /// Only then does the hub state decide the action: the hub root asks to quit, scenario
        /// selection returns to the hub, and an active park hub view closes its scenario details.
        /// Outside the hub the press acts like the park hub button.
        /// </summary>
        public override void OnBackButtonPressedCallBack()
        {
            if (SystemManager.IsVisitingFriendPark())
            {
                return;
            }

            base.OnBackButtonPressedCallBack();

            if (ViewManager.Instance.IsOverlayOpen())
            {
                return;
            }

            if (SystemManager.IsInParkHub())
            {
                ParkHubManager parkHubManager = ParkHubManager.Instance;

                if (ParkHubManager.ParkHubState.ParkHub == parkHubManager.currentState)
                {
                    ConfirmQuitGame();
                }
                else if (ParkHubManager.ParkHubState.ScenarioSelection == parkHubManager.currentState)
                {
                    parkHubManager.GoBackToParkHUB();
                }
                else if (ViewManager.Instance.IsActiveView(ViewEnum.PARK_HUB_VIEW))
                {
                    ViewManager.Instance.GetActiveView<ParkHubView>(ViewEnum.PARK_HUB_VIEW).ScenarioDetails.UI_CloseView();
                }
            }
            else
            {
                bottomIcons.UI_ParkHubButton();
            }
        }
        #endregion

        #region Awake
        // Called when the game starts and when creating a prefab during runtime
        public void Awake()
        {
            // Registering in Awake rather than OnEnable keeps events arriving while the object is
            // inactive; the mission button starts disabled until a layout or tutorial step changes
            // it.
            EventSystem.Register(this, eventsToListen);
            centerIcons.DisableMissionButton();
        }

        // Called before the first update only if the game object is enabled
        private void Start()
        {
            // In the park hub there is no ParkEntered event for this HUD, so Initialize runs
            // directly; its hub path skips SetMainHUDViewType, whose notInPark guard would
            // otherwise stop it.
            if (SystemManager.IsInParkHub())
            {
                Initialize();
            }
            // The park's editor makes this HUD from its own ParkEntered handler, and a listener
            // registered during an event first hears the next one, so the entry is taken here.
            else if (notInPark && ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark)
            {
                HandleEvent(GameStateEvent.ParkEntered, null);
            }
        }

        private void OnEnable()
        {
            // Only flags the recount; Update performs it on its next tick once a park is entered.
            RefreshRedBadge();
        }


        #endregion

        #region Update
        // Called onece per frame
        public void Update()
        {
            // Outside a park the top bar is not refreshed and neither the badge recount nor the
            // pack ceremony can start.
            if (notInPark)
            {
                return;
            }

            // Throttled to once per second through nextTime, so the bar texts are polled rather
            // than updated on every frame.
            if ((ParkManager.currentPark != null) && (Time.time >= nextTime))
            {
                topUIBars.UpdateSoftCashValueText();
                topUIBars.UpdateHardCashValueText();
                topUIBars.UpdateHeartCashValueText();
                topUIBars.UpdateFameCashValueText();

                // Peep satisfaction, peep count and park value need the park's peep spawner, so
                // they are skipped until it exists while the currency texts still update.
                if ((ParkManager.currentPark != null) && (ParkManager.currentPark.PeepSpawner != null))
                {
                    topUIBars.UpdatePeepSatisfaction(false);
                    topUIBars.UpdatePeepAmountText(false);
                    topUIBars.UpdateParkValueText();
                }
                // A pending red-badge recount takes the whole tick; a queued pack ceremony waits
                // at least until the next tick after it.
                if (updateRedBadge)
                {
                    ComputeRedBadge();
                }
                else if (!ViewManager.Instance.IsOverlayOpen() && triggerOpenPackCeremony.Count > 0 && !CelebrationManager.levelUpCeremonyOngoing && !TutorialManager.Instance.IsInSequence && !CardInventory.ceremonyLock && !PlayerLevel.isRefreshLerp)
                {
                    // Peek leaves the pack at the head of the queue; this class never removes it.
                    CardInventory.Instance.StartOpenPackCeremony(triggerOpenPackCeremony.Peek(), true);
                }
                nextTime = Time.time + 1f;
            }
        }

        // Called when the game object is destroyed
        public void OnDestroy()
        {
            EventSystem.Unregister(this, eventsToListen);
        }

        /// <summary>
        /// Initialize the layout of all the UI elements.
        /// </summary>
        private void Initialize()
        {
            // Initialize can run before the object is active, for example from a ParkEntered
            // event; activating it first lets StartCoroutine and the entry animation work.
            if (!isActiveAndEnabled)
            {
                gameObject.SetActive(true);
            }
            hasReceivedFirstHeart = Account.Instance.HasReceivedFirstHeart;

            topUIBars.Initialize();

            if (!SystemManager.IsInParkHub())
            {
                // A scenario that is already completed when the HUD initializes goes straight to
                // the ended layout: the build, terraform and mission bubble views are removed and
                // the main HUD view is added again.
                if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.IsCurrentScenarioCompleted())
                {
                    lastCommand = UpdateViewCommand.ChangeToScenarioEndedView;

                    ViewManager viewManagerInstance = ViewManager.Instance;
                    viewManagerInstance.RemoveView(ViewEnum.BUILD_MENU_UI, null, false);
                    viewManagerInstance.RemoveView(ViewEnum.TERRAFORM_MENU_UI, null, false);
                    viewManagerInstance.RemoveView(ViewEnum.MISSION_BUBBLE_VIEW, null, false);
                    ViewManager.Instance.AddView(ViewEnum.MAIN_HUD_UI);
                }

                // Always forces final peep and level values here, so the first frame in the park
                // shows the real numbers instead of a lerp from old ones.
                SetMainHUDViewType(lastCommand, true);

                // At most one entry animation plays, chosen in the order main park, scenario,
                // water park; any other mode plays none.
                if (SystemManager.IsPlayingMainPark())
                {
                    mainParkEntryAnim.PlayEntryAnimation();
                }
                else if (SystemManager.IsPlayingScenario())
                {
                    scenarioParkEntryAnim.PlayEntryAnimation();
                }
                else if (SystemManager.IsPlayingWaterPark())
                {
                    waterParkEntryAnim.PlayEntryAnimation();
                }
            }
            else
            {
                RefreshParkHubState();
            }
        }

        /// <summary>
        /// Park hub layout: player level and resource bars plus the settings button, with the
        /// in-park icon buttons hidden and values forced to their final state. It is used both at
        /// start and after AddLevelEvent in the hub.
        /// </summary>
        private void RefreshParkHubState()
        {
            topUIBars.EnablePlayerLevel(true, true);
            topUIBars.ShowOnlyResourcesInfoBars(true);
            topUIBars.SettingsButton.gameObject.SetActive(true);

            iconButtons.SetActive(false);
            RefreshView(true);
        }

        #endregion

        #region Event
        /// <summary>
        /// Manages events
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            // Dispatches by the runtime type of the event; GameStateEvent, WalletEvents, UIEvent
            // and LocalizationEvent are handled below, and any other type falls through with no
            // effect.
            if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent)gameEvent)
                {
                    case GameStateEvent.ParkEntered:
                        // Cleared before Initialize so that its SetMainHUDViewType call passes the
                        // notInPark guard. In a friend's park only the empty layout is applied and
                        // no entry animation plays.
                        notInPark = false;
                        if (!SystemManager.IsVisitingFriendPark())
                        {
                            Initialize();
                        }
                        else
                        {
                            SetMainHUDViewType(UpdateViewCommand.ChangeToEmptyView);
                        }
                        break;
                    case GameStateEvent.ParkExited:
                        // Setting the flag stops Update and blocks later layout changes until the
                        // next ParkEntered.
                        notInPark = true;
                        ParkEntitySelectionView.Dispose();
                        break;
                    case GameStateEvent.NormalGameState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.EntityBuildingState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    case GameStateEvent.CoasterBuildingState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToEmptyView);
                        break;
                    case GameStateEvent.QuitCoasterBuildingState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.HeatmapsState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    case GameStateEvent.QuitHeatmapsState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.OpenParkEntityEditorHUDView:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    case GameStateEvent.ParkEditorModeState:
                        // Only records the flag; the current layout stays until the next
                        // SetMainHUDViewType call, which is then limited to the empty view.
                        shouldHideMainHud = true;
                        break;
                    case GameStateEvent.QuitParkEditorModeState:
                        shouldHideMainHud = false;
                        break;
                    default:
                        break;
                }
            }
            else if (gameEvent is WalletEvents)
            {
                switch ((WalletEvents)gameEvent)
                {
                    case WalletEvents.HeartsAdded:
                        // A true boolean payload starts the heart bar's 2D VFX; any other payload,
                        // including null, skips it.
                        if (data is bool && ((bool)data))
                        {
                            OnHeartCurrency2DVFXStarted();
                        }
                        if (!hasReceivedFirstHeart)
                        {
                            hasReceivedFirstHeart = Account.Instance.HasReceivedFirstHeart;
                            // Re-applies the current layout once the first heart is known so the
                            // HUD can reflect the new account state without changing lastCommand.
                            SetMainHUDViewType(lastCommand);
                        }
                        break;
                }
            }
            else if (gameEvent is UIEvent)
            {
                switch ((UIEvent)gameEvent)
                {
                    case UIEvent.UpdateRedBadgeSettings:
                        {
                            // Non-string payloads are ignored; for example "3" sets a badge of 3
                            // and "abc" falls back to InvalidBadgeCount, that is 0.
                            if (data is string)
                            {
                                int badgeCount;
                                if (int.TryParse((string)data, out badgeCount))
                                {
                                    topUIBars.SetSettingsRedBadge(badgeCount);
                                }
                                else
                                {
                                    topUIBars.SetSettingsRedBadge(InvalidBadgeCount);
                                }
                            }
                        }
                        break;
                    case UIEvent.OnMainHudAnimationFinished:
                        if (lastCommand == UpdateViewCommand.ChangeToFullView)
                        {
                            // This view also listens for NormalGameState, whose handler applies
                            // the full layout again; then the alignment groups are re-aligned for
                            // the current orientation.
                            EventSystem.Dispatch(GameStateEvent.NormalGameState);
                        }

                        OnOrientationChange();

                        break;
                    case UIEvent.AddLevelEvent:
                        if (SystemManager.IsInParkHub())
                        {
                            RefreshParkHubState();
                        }
                        break;
                }
            }
            else if (gameEvent is LocalizationEvent)
            {
                LocalizationEvent localEvent = (LocalizationEvent)gameEvent;

                switch (localEvent)
                {
                    case LocalizationEvent.LanguageChanged:
                        // Texts are rebuilt with their flag set to true so they pick up the new
                        // language: park value, peep count and shop promotion only inside a park,
                        // the four currency texts both in a park and in the hub.
                        if (!NotInPark || SystemManager.IsInParkHub())
                        {
                            if (!NotInPark)
                            {
                                centerIcons.ShopPromo.RefreshPromotionPanel(ShopCategoryEnum.None, null, true);
                                topUIBars.UpdateParkValueText(true);
                                topUIBars.UpdatePeepAmountText(true);
                            }
                            topUIBars.UpdateSoftCashValueText(true);
                            topUIBars.UpdateHardCashValueText(true);
                            topUIBars.UpdateHeartCashValueText(true);
                            topUIBars.UpdateFameCashValueText(true);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the view using a passed in command
        /// </summary>
        public override void UpdateView(object data)
        {
            // A command payload changes or re-applies the layout; any other payload, including
            // null, only refreshes the displayed values with final values forced.
            base.UpdateView(data);

            if (data is UpdateViewCommand)
            {
                UpdateViewCommand command = (UpdateViewCommand)data;

                switch (command)
                {
                    case UpdateViewCommand.UpdateUI:
                        SetMainHUDViewType(lastCommand);
                        break;

                    case UpdateViewCommand.ChangeToFullView:
                    case UpdateViewCommand.ChangeToOnlyInfoUIView:
                    case UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView:
                    case UpdateViewCommand.ChangeToOnlyLevelAndMoneyView:
                    case UpdateViewCommand.ChangeToOnlyLevelInfoView:
                    case UpdateViewCommand.ChangeToEmptyView:
                    case UpdateViewCommand.ChangeToScenarioEndedView:
                        SetMainHUDViewType(command);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                RefreshView(true);
            }
        }
        #endregion

        #region Tranistions
        /// <summary>
        /// Static reset to the normal park screen: it closes the info panel through its own
        /// command, removes the listed popups and HUD overlays, and closes the mission bubble. It
        /// then adds the terraform, build, mission bubble and main HUD views back before
        /// dispatching NormalGameState, which every registered MainHUDView turns into the full
        /// layout.
        /// </summary>
        public static void ClearScreen()
        {
            if (ViewManager.Instance.IsActiveView(ViewEnum.INFO_PANEL_VIEW))
            {
                InfoPanelView.InfoPanelViewCommandStruct info = new InfoPanelView.InfoPanelViewCommandStruct();
                info.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
                ViewManager.Instance.UpdateView(ViewEnum.INFO_PANEL_VIEW, info);
            }

            ViewManager viewManagerInstance = ViewManager.Instance;
            viewManagerInstance.RemoveView(ViewEnum.NEW_MISSION_VIEW, null, false);
            viewManagerInstance.RemoveView(ViewEnum.CHALLENGE_POPUP_VIEW, null, false);
            viewManagerInstance.RemoveView(ViewEnum.SCORE_VIEW, null, false);
            viewManagerInstance.RemoveView(ViewEnum.GUEST_RIDE_VIEW, null, false);
            viewManagerInstance.RemoveView(ViewEnum.ENTITY_HUD, null, false);
            viewManagerInstance.RemoveView(ViewEnum.HEAD_QUARTER_OVERVIEW_UI, null, false);
            viewManagerInstance.RemoveView(ViewEnum.GRID_ELIGIBILITY_HUD, null, false);
            viewManagerInstance.RemoveView(ViewEnum.STATS_PANEL, null, false);
            viewManagerInstance.RemoveView(ViewEnum.TRACK_DECORATION_HUD_VIEW, null, false);
            viewManagerInstance.RemoveView(ViewEnum.TUTORIAL_UI_VIEW, null, false);
            viewManagerInstance.RemoveView(ViewEnum.EDITOR_METRO_TIMER_VIEW, null, false);
            MissionBubble.CloseMissionBubble();
            viewManagerInstance.AddView(ViewEnum.TERRAFORM_MENU_UI, null);
            viewManagerInstance.AddView(ViewEnum.BUILD_MENU_UI, null);
            viewManagerInstance.AddView(ViewEnum.MISSION_BUBBLE_VIEW, null);
            viewManagerInstance.AddView(ViewEnum.MAIN_HUD_UI, null);

            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        /// <summary>
        /// Static so card code can request a recount without a reference to the HUD; the work is
        /// deferred to Update.
        /// </summary>
        public static void RefreshRedBadge()
        {
            updateRedBadge = true;
        }

        /// <summary>
        /// This controls what type of main hud will be shown
        /// </summary>
        public void SetMainHUDViewType(UpdateViewCommand command, bool forcePeepCountValue = false)
        {
            // Ignored outside a park, and while editor mode hides the HUD only the empty layout
            // gets through.
            if (notInPark || (shouldHideMainHud && command != UpdateViewCommand.ChangeToEmptyView))
            {
                return;
            }

            // Every call starts from visible icons, refreshed values, no back-button action and no
            // orientation listener. Each case then turns on only what its layout needs, so
            // switching layouts leaves nothing from the previous one active.
            centerIcons.SetIconsVisibility(true);
            bottomIcons.SetIconsVisibility(true);
            RefreshView(forcePeepCountValue);
            UnregisterBackButtonAction();
            UILayoutUtils.OnOrientationChange -= OnOrientationChange;
            switch (command)
            {
                case UpdateViewCommand.ChangeToFullView:
                    // Only the full view realigns and re-subscribes; unsubscribing first keeps
                    // repeated full-view calls from adding the handler more than once on this
                    // path.
                    OnOrientationChange();
                    UILayoutUtils.OnOrientationChange += OnOrientationChange;
                    lastCommand = command;
                    topUIBars.EnablePlayerLevel(true, true);
                    topUIBars.ShowAllInfoBars(true);

                    iconButtons.SetActive(true);
                    RegisterBackButtonAction();
                    break;

                case UpdateViewCommand.ChangeToOnlyInfoUIView:
                    lastCommand = command;
                    topUIBars.EnablePlayerLevel(true, false);
                    topUIBars.ShowAllInfoBars(false);

                    iconButtons.SetActive(false);
                    break;

                case UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView:
                    lastCommand = command;
                    topUIBars.EnablePlayerLevel(false, false);
                    topUIBars.ShowAllInfoBars(false);

                    iconButtons.SetActive(false);
                    break;

                case UpdateViewCommand.ChangeToOnlyLevelAndMoneyView:
                    lastCommand = command;
                    topUIBars.EnablePlayerLevel(true, false);
                    topUIBars.ShowOnlyResourcesInfoBars(false);

                    iconButtons.SetActive(false);
                    break;

                case UpdateViewCommand.ChangeToOnlyLevelInfoView:
                    lastCommand = command;
                    topUIBars.EnablePlayerLevel(true, false);
                    topUIBars.HideAllInfoBars();

                    iconButtons.SetActive(false);
                    break;

                case UpdateViewCommand.ChangeToEmptyView:
                    lastCommand = command;
                    topUIBars.EnablePlayerLevel(false, false);
                    topUIBars.HideAllInfoBars();

                    iconButtons.SetActive(false);
                    break;
                // The scenario-ended layout keeps the info bars and icon buttons but hides the
                // center icons, then dispatches ScenarioEndScreenshotState for whoever takes the
                // end screenshot.
                case UpdateViewCommand.ChangeToScenarioEndedView:
                    lastCommand = command;
                    bottomIcons.SetScenarioEndedVisibility();
                    topUIBars.EnablePlayerLevel(true, false);
                    topUIBars.ShowAllInfoBars(false);
                    centerIcons.SetIconsVisibility(false);

                    iconButtons.SetActive(true);
                    RegisterBackButtonAction();

                    EventSystem.Dispatch(GameStateEvent.ScenarioEndScreenshotState);
                    break;
            }

            //isInTutorial && tutorialStep
            if (SystemManager.IsPlayingMainPark() && TutorialManager.Instance.isLoaded && !TutorialManager.Instance.IsSequenceCompleted(1008))
            {
                int playerLevel = Account.Instance.PlayerLevel;
                // At player level 1, each button stays disabled until its matching tutorial step
                // is finished.
                if (playerLevel == 1)
                {
                    if (!TutorialManager.Instance.IsStepFinished(1001, 4))
                    {
                        centerIcons.DisableDailyRewardButton();
                    }
                    if (!TutorialManager.Instance.IsStepFinished(1002, 1))
                    {
                        bottomIcons.DisableBuildMenuButton();
                    }
                    if (!TutorialManager.Instance.IsStepFinished(1003, 5))
                    {
                        centerIcons.DisableMissionButton();
                    }
                    if (!TutorialManager.Instance.IsStepFinished(10032, 2))
                    {
                        bottomIcons.DisableTerraformButton();
                    }
                }
                // Below level 5, for example at level 4, the resource add buttons, the other
                // center buttons and the park hub button stay disabled even after the level 1
                // steps are done.
                if (playerLevel < 5)
                {
                    topUIBars.EnableResourcesAddButton(false);
                    centerIcons.DisableOtherButtons();
                    bottomIcons.DisableParkHubButton();
                }
            }
        }

        /// <summary>
        /// This refresh the current view, no diff in UpdateUI from this other method.
        /// </summary>
        private void RefreshView(bool forceFinalValues = false)
        {
            // forceFinalValues refreshes the player level and passes through to the peep and heart
            // texts; the park value, peep, satisfaction and shop promotion updates are skipped in
            // the hub because there is no park there.
            if (forceFinalValues)
            {
                topUIBars.PlayerLevel.Refresh(false);
            }
            if (!SystemManager.IsInParkHub())
            {
                topUIBars.UpdateParkValueText();
                topUIBars.UpdatePeepAmountText(forceFinalValues);
                topUIBars.UpdatePeepSatisfaction(forceFinalValues);
                centerIcons.ShopPromo.RefreshPromotionPanel(ShopCategoryEnum.None, null, false);
            }

            topUIBars.UpdateSoftCashValueText();
            topUIBars.UpdateHardCashValueText();
            topUIBars.UpdateFameCashValueText();
            topUIBars.UpdateHeartCashValueText(forceFinalValues);
        }

        /// <summary>
        /// Built from localized strings each time, so it follows the current language; accepting
        /// calls QuitGame, and the close button lets the player dismiss the dialog without
        /// quitting.
        /// </summary>
        private void ConfirmQuitGame()
        {
            Localization localization = Localization.Instance;

            GameDialog quitDialog = new GameDialog(localization.GetLocalizedString(quit_game__confirm_message))
            {
                title = localization.GetLocalizedString(quit_game__title),
                acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes),
                acceptButtonCallback = QuitGame,
                closeButtonEnabled = true
            };
            ViewManager.Instance.AddView(ViewEnum.GAME_DIALOG, quitDialog);
        }

        private void QuitGame(object data = null)
        {
            SystemManager.Instance.CloseGame();
        }
        #endregion

        #region Screen Unlock methods
        /// <summary>
        /// Overriding the ViewGainedFocus method to prevent it to raise when we're in a tutorial sequence.
        /// </summary>
        public override void ViewGainedFocus()
        {
            if (!TutorialManager.Instance.IsInSequence)
            {
                base.ViewGainedFocus();
            }
        }
        #endregion

        #region Button
        public Button GetSettingsButton()
        {
            return topUIBars.SettingsButton;
        }

        /// <summary>
        /// World positions that currency and XP VFX fly toward; each comes from the matching
        /// top-bar element, so it follows the current layout and alignment.
        /// </summary>
        public Vector3 GetSoftCurrencyHUDPos()
        {
            return topUIBars.SoftResourcesInfoBar.GetDestinationPositionVFX();
        }

        public Vector3 GetHardCurrencyHUDPos()
        {
            return topUIBars.HardResourcesInfoBar.GetDestinationPositionVFX();
        }

        public Vector3 GetXpHUDPos()
        {
            return topUIBars.GetPlayerLevelDestinationPositionVFX();
        }

        public Vector3 GetHeartHUDPos()
        {
            return topUIBars.HeartResourcesInfoBar.GetDestinationPositionVFX();
        }

        public Vector3 GetFameHUDPos()
        {
            return topUIBars.FameResourcesInfoBar.GetDestinationPositionVFX();
        }

        /// <summary>
        /// Routes a value animation to the bar for the given currency; a currency type with no case
        /// here is ignored.
        /// </summary>
        public void StartRefreshLerpCurrencyOfType(CurrencyTypeEnum currencyType, ulong lastCurrency, ulong newCurrency, bool isPlayingVfx = false, bool shortWait = false, bool noWait = false)
        {
            switch (currencyType)
            {
                case CurrencyTypeEnum.Coin:
                    StartRefreshLerpSoftCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
                    break;
                case CurrencyTypeEnum.Ticket:
                    StartRefreshLerpHardCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
                    break;
                case CurrencyTypeEnum.Heart:
                    StartRefreshLerpHeartCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
                    break;
                case CurrencyTypeEnum.Fame:
                    StartRefreshLerpFameCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
                    break;
            }
        }

        public void StartRefreshLerpHardCurrency(ulong lastCurrency, ulong newCurrency, bool isPlayingVfx = false, bool shortWait = false, bool noWait = false)
        {
            topUIBars.HardResourcesInfoBar.StartRefreshLerpCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
        }

        public void StartRefreshLerpSoftCurrency(ulong lastCurrency, ulong newCurrency, bool isPlayingVfx = false, bool shortWait = false, bool noWait = false)
        {
            topUIBars.SoftResourcesInfoBar.StartRefreshLerpCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
        }

        /// <summary>
        /// Takes floats and truncates them to ulong for the bar, for example 12.9 becomes 12; the
        /// ulong values from StartRefreshLerpCurrencyOfType are converted to float on the way in.
        /// </summary>
        public void StartRefreshLerpHeartCurrency(float lastCurrency, float newCurrency, bool isPlayingVfx = false, bool shortWait = false, bool noWait = false)
        {
            topUIBars.HeartResourcesInfoBar.StartRefreshLerpCurrency((ulong)lastCurrency, (ulong)newCurrency, isPlayingVfx, shortWait, noWait);
        }

        /// <summary>
        /// Fame goes through the top bar's own control method instead of calling the fame info bar
        /// directly like the other currencies.
        /// </summary>
        public void StartRefreshLerpFameCurrency(ulong lastCurrency, ulong newCurrency, bool isPlayingVfx = false, bool shortWait = false, bool noWait = false)
        {
            topUIBars.ControlFameCurrencyLerp(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
        }

        public void OnHardCurrency2DVFXStarted()
        {
            topUIBars.HardResourcesInfoBar.On2DVFXStarted();
        }

        public void OnSoftCurrency2DVFXStarted()
        {
            topUIBars.SoftResourcesInfoBar.On2DVFXStarted();
        }

        public void OnHeartCurrency2DVFXStarted()
        {
            topUIBars.HeartResourcesInfoBar.On2DVFXStarted();
        }

        public void OnFameCurrency2DVFXStarted()
        {
            topUIBars.FameResourcesInfoBar.On2DVFXStarted();
        }

        public int GetPreviousPeepFun()
        {
            return topUIBars.PreviousPeepFun;
        }

        public int GetPreviousPeepHygiene()
        {
            return topUIBars.PreviousPeepHygiene;
        }

        public int GetPreviousPeepFood()
        {
            return topUIBars.PreviousPeepFood;
        }

        public int GetCurrentPeepAmountValue()
        {
            return topUIBars.GetCurrentPeepAmountValue();
        }

        public float GetCurrentPeepSatisfactionValue()
        {
            return topUIBars.GetCurrentPeepSatisfactionValue();
        }

        /// <summary>
        /// Opens/Closes debug controls
        /// </summary>
        public void UI_DebugButton()
        {
            if (extraDevelopmentControls != null)
            {
                extraDevelopmentControls.SetActive(!extraDevelopmentControls.activeSelf);
            }
        }

        /// <summary>
        /// Closes debug controls
        /// </summary>
        public void UI_CloseDebugButton()
        {
            if (extraDevelopmentControls != null)
            {
                extraDevelopmentControls.SetActive(false);
            }
        }

        public void UI_DebugPushNoteButton()
        {
            // Schedules a test notification one minute after TimeManager's clock; GetDateTime
            // returns a nullable value, and .Value needs it to hold a time. The dialog shows the
            // scheduled time in local time.
            DateTime dateTime = TimeManager.Instance.GetDateTime().Value.AddMinutes(1);
            NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.None, dateTime, "Here is a push note, enjoy!", 0);
            GameDialog dialog = new GameDialog(string.Format("Push note scheduled for {0}\nPush the home button and wait!", dateTime.ToLocalTime().ToLongTimeString()))
            {
                title = "Push Note Test",
                closeButtonEnabled = false,
                acceptButtonString = "Ok",
            };

            ViewManager.Instance.AddView(ViewEnum.GAME_DIALOG, dialog);
        }

        public void UI_DebugMissionConsole()
        {
        }

        public void UI_DebugAdsButton()
        {
        }

        /// <summary>
        /// Repairs only rides that have a BreakableBrick reporting IsBroken; a null or empty ride
        /// list does nothing.
        /// </summary>
        public void UI_DebugFixAllBrokenRides()
        {
            List<ParkEntity> rides = ParkManager.currentPark.GetAllRides();
            if (rides != null && rides.Count > 0)
            {
                for (int i = 0; i < rides.Count; i++)
                {
                    BreakableBrick brick = rides[i].construction.GetBrick<BreakableBrick>();
                    if (brick != null && brick.IsBroken)
                    {
                        brick.Repair();
                    }
                }
            }
        }

        public void UI_DebugScenarioScreenshotMode()
        {
            // Applies the ended layout first, which also dispatches the screenshot state, then
            // removes the menus and the info panel so they do not appear in the shot.
            SetMainHUDViewType(UpdateViewCommand.ChangeToScenarioEndedView);

            ViewManager viewManagerInstance = ViewManager.Instance;
            viewManagerInstance.RemoveView(ViewEnum.BUILD_MENU_UI, null, false);
            viewManagerInstance.RemoveView(ViewEnum.TERRAFORM_MENU_UI, null, false);
            viewManagerInstance.RemoveView(ViewEnum.MISSION_BUBBLE_VIEW, null, false);

            viewManagerInstance.RemoveView(ViewEnum.INFO_PANEL_VIEW, null, false);
        }

        public void UI_DebugCompleteScenario()
        {
            // Completes the scenario only while playing a scenario or in the park hub; in other
            // modes the button does nothing.
            if (SystemManager.IsPlayingScenario() || SystemManager.IsInParkHub())
            {
                ScenarioManager.Instance.CompleteScenario();
            }
        }

        public void UI_OpenCloseTimeManagement()
        {
            TimeManager.Instance.OpenCloseTimeManagementUi();
        }

        /// <summary>
        /// Each shop button opens the same shop flow at a different category; UI_OpenShop uses
        /// None.
        /// </summary>
        public void UI_OpenShop()
        {
            OpenShopUI();
        }

        public void UI_OpenShopCoin()
        {
            OpenShopUI(ShopCategoryEnum.Coins);
        }

        public void UI_OpenShopTicket()
        {
            OpenShopUI(ShopCategoryEnum.Tickets);
        }

        public void UI_OpenShopFame()
        {
            OpenShopUI(ShopCategoryEnum.Fame);
        }

        public void UI_OpenShopHeart()
        {
            OpenShopUI(ShopCategoryEnum.Hearts);
        }

        public void UI_OpenShopCardsPack()
        {
            OpenShopUI(ShopCategoryEnum.CardsPack);
        }
        #endregion

        /// <summary>
        /// Opens the main build menu.
        /// </summary>
        public void OpenBuildMenu(bool keepFilter = false)
        {
            // Forwards to the bottom icons; keepFilter is passed through unchanged.
            bottomIcons.OpenBuildMenu(keepFilter);
        }
        #region red badge
        /// <summary>
        /// Starts a recount only when a badge text is assigned and no recount is still running.
        /// Clearing updateRedBadge here means a later RefreshRedBadge is needed to trigger another
        /// one.
        /// </summary>
        public void ComputeRedBadge()
        {
            if (mainRedBadge != null && computeRedBadgeCoroutine == null)
            {
                updateRedBadge = false;
                computeRedBadgeCoroutine = ComputeRedBadgeCoroutine();
                StartCoroutine(computeRedBadgeCoroutine);
            }
        }

        /// <summary>
        /// Counts owned cards marked new, skipping Color and Skin cards. Unity runs a coroutine up
        /// to its first yield inside StartCoroutine, so the count and the badge update finish in
        /// the same call and the handle is cleared before the yield. For example, 3 new cards show
        /// "3", and 0 hides the badge's parent.
        /// </summary>
        IEnumerator ComputeRedBadgeCoroutine()
        {
            int totalRedBadge = 0;
            for (int i = 0, count = CardDatabase.AllCardDatabase.Count; i < count; i++)
            {
                if (CardDatabase.AllCardDatabase[i].cardType != CardTypeEnum.Color &&
                    CardDatabase.AllCardDatabase[i].cardType != CardTypeEnum.Skin)
                {
                    OwnedCard card = CardDatabase.AllCardDatabase[i].ownedCard;
                    if (card != null && card.IsNewCard())
                    {
                        totalRedBadge++;
                    }
                }
            }

            // Hidden first and shown again only for a positive count, so the badge disappears once
            // no new cards remain.
            mainRedBadge.transform.parent.gameObject.SetActive(false);
            if (totalRedBadge > 0)
            {
                mainRedBadge.text = totalRedBadge.ToString();
                mainRedBadge.transform.parent.gameObject.SetActive(true);
            }
            computeRedBadgeCoroutine = null;
            yield return null;
        }

        #endregion
        #region Open UI
        /// <summary>
        /// Open the shop UI of a given category
        /// </summary>
        private void OpenShopUI(ShopCategoryEnum category = ShopCategoryEnum.None)
        {
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);

            InAppPurchaseManager.Instance.ConnectToStore();
            Shop.Instance.OpenShopUi(category);
            SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
            EventSystem.Dispatch(UIEvent.ShopButtonPressed);
        }
        #endregion

        /// <summary>
        /// Shifts the top alignment groups away from the reported screen-side inset. Half the
        /// distance goes to the left group when the inset is on the left; otherwise the right group
        /// moves by half plus 20 to the left. For example, 88 gives left x = 44 and right x = 0, or
        /// left x = 0 and right x = -64. A distance of 0 or less leaves both positions unchanged.
        /// </summary>
        private void OnOrientationChange()
        {
            int sideDistance;
            bool fromLeftSide;

            UILayoutUtils.GetSideDistanceValue(out sideDistance, out fromLeftSide);

            if (sideDistance > 0)
            {
                float half = sideDistance / 2.0f;
                if (fromLeftSide)
                {
                    // Reading localPosition into a Vector2 drops z, and assigning it back sets z
                    // to 0; only x is meant to change.
                    Vector2 unityUgh = topLeftAlignmentGroup.localPosition;
                    unityUgh.x = half;
                    topLeftAlignmentGroup.localPosition = unityUgh;

                    unityUgh = topRightAlignmentGroup.localPosition;
                    unityUgh.x = 0;
                    topRightAlignmentGroup.localPosition = unityUgh;
                }
                else
                {
                    Vector2 unityUgh = topLeftAlignmentGroup.localPosition;
                    unityUgh.x = 0;
                    topLeftAlignmentGroup.localPosition = unityUgh;

                    unityUgh = topRightAlignmentGroup.localPosition;
                    unityUgh.x = -half - 20f;
                    topRightAlignmentGroup.localPosition = unityUgh;
                }
            }
        }
    }
}
