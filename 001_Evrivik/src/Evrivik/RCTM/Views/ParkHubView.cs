/*
 * Runs the park hub screen. TransitionIn shows the main HUD, starts the icon markers, builds a
 * hidden scenario details panel and registers for localization events, and TransitionOut undoes
 * the HUD, markers and registration, so the two must stay paired. UpdateView takes
 * ScenarioDetailParameters from the hub manager and, by hub state and camera movement, toggles the
 * back and medals buttons, the welcome banner and the details panel. The medals overlay fills its
 * texts once, refills them after a language change, and sits under the main HUD while open.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class ParkHubView : BaseView, IEventObserver
    {
        #region Serialized Fields
        [SerializeField]
        private GameObject mainPanel;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private GameObject welcomeBanner;

        [Space]
        [SerializeField]
        private Button medalsButton;

        /// <summary>
        /// Text i is filled from medals config entry i, and only when the config has at least as
        /// many entries as there are texts.
        /// </summary>
        [SerializeField]
        [Tooltip("Order: Bronze, Silver, Gold")]
        private Text[] medalsParkValue;

        /// <summary>
        /// The medals overlay. Its active state also tells the back button whether the medals
        /// details are open.
        /// </summary>
        [SerializeField]
        private GameObject darkenedPanel;

        [Space]
        [SerializeField]
        private GameObject scenarioDetailsPrefab;
        #endregion //Serialized Fields

        #region Private Members
        private ParkHubScenarioView scenarioDetails = null;
        /// <summary>
        /// This is set true after the first open even if nothing was filled, so there is no retry
        /// until a LanguageChanged event clears it.
        /// </summary>
        private bool medalsValuesInitialized = false;
        /// <summary>
        /// Looked up on the first medals open and reused by UI_CloseMedalsDetails to give focus
        /// back.
        /// </summary>
        private MainHUDView mainHud;
        #endregion //Private Members

        #region Public Fields
        public ParkHubScenarioView ScenarioDetails { get { return scenarioDetails; } }
        #endregion //Public Fields

        #region Overrides
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The ParkHub view (not this one) is removed first, and the main HUD is added so it
            // shows over the hub.
            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.ParkHub);
            ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD);

            // The markers manager gets this view's GameObject and is disposed again in
            // TransitionOut.
            ParkHubIconMarkersManager.Instance.Initialize(this.gameObject);

            // These start hidden. UpdateView shows the buttons only once the camera has stopped in
            // ScenarioSelection.
            backButton.gameObject.SetActive(false);
            medalsButton.gameObject.SetActive(false);
            darkenedPanel.SetActive(false);

            if(scenarioDetailsPrefab != null)
            {
                // Parenting with worldPositionStays false keeps the prefab's local layout, and the
                // zeroed local position then places it at this view's origin.
                scenarioDetails = Instantiate(scenarioDetailsPrefab).GetComponent<ParkHubScenarioView>();
                scenarioDetails.transform.SetParent(this.gameObject.transform, false);
                scenarioDetails.transform.localPosition = Vector3.zero;
                scenarioDetails.gameObject.SetActive(false);
            }

            if(ScenarioManager.shouldClaimScenario)
            {
                ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MOD_ScenarioClaimReward, false);
            }

            EventSystem.Register(this, new System.Type[] { typeof(L10N.LocalizationEvent) });

            // Moving the panel to the last sibling makes Unity UI draw it after its siblings.
            mainPanel.transform.SetAsLastSibling();

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD);

            ParkHubIconMarkersManager.Instance.Dispose();

            EventSystem.Unregister(this, new System.Type[] { typeof(L10N.LocalizationEvent) });

            base.TransitionOut(onOutComplete);
        }

        public override void UpdateView(object data)
        {
            base.UpdateView(data);

            // Data of any other type gets only the base update.
            if (data is ParkHubManager.ScenarioDetailParameters)
            {
                var parameters = (ParkHubManager.ScenarioDetailParameters)data;

                switch (parameters.currentState)
                {
                    case ParkHubManager.ParkHubState.ParkHub:
                    default:
                        // On the way back to the hub, a first update with the camera moving hides
                        // the buttons, and a later one with it stopped shows the banner.
                        if(parameters.isCameraInMovement)
                        {
                            backButton.gameObject.SetActive(false);
                            medalsButton.gameObject.SetActive(false);
                        }
                        else
                        {
                            welcomeBanner.SetActive(true);
                        }
                        break;

                    // While moving into selection, the click plays and the banner hides. Once the
                    // camera stops, the back and medals buttons appear.
                    case ParkHubManager.ParkHubState.ScenarioSelection:
                        if (parameters.isCameraInMovement)
                        {
                            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick);
                            welcomeBanner.SetActive(false);
                        }
                        else
                        {
                            backButton.gameObject.SetActive(true);
                            medalsButton.gameObject.SetActive(true);
                        }
                        break;

                    case ParkHubManager.ParkHubState.ScenarioDetail:
                        // A refresh redraws the open panel with its current scenario and does not
                        // initialize it again.
                        if(parameters.shouldRefresh)
                        {
                            scenarioDetails.RefreshView();
                        }
                        else
                        {
                            // activeSelf tells Initialize whether the panel was already showing,
                            // and the open sound plays only when it was hidden, so switching
                            // scenarios with the panel open stays silent.
                            bool activationState = scenarioDetails.gameObject.activeSelf;
                            scenarioDetails.Initialize(parameters.scenarioID, activationState);

                            if(!activationState) { SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen); }

                            scenarioDetails.gameObject.SetActive(true);
                        }

                        // The hub buttons stay hidden in the detail state on both the refresh and
                        // the initialize path.
                        backButton.gameObject.SetActive(false);
                        medalsButton.gameObject.SetActive(false);
                        break;
                }
            }

        }
        #endregion //Overrides

        #region UI Callbacks
        public void UI_BackToParkHUB()
        {
            ParkHubManager.Instance.GoBackToParkHUB();
        }

        public void UI_OpenMedalsDetails()
        {
            if (!medalsValuesInitialized)
            {
                if (medalsParkValue != null)
                {
					var medalsConfig = Social.GameDataManager.GetListFromDatabase<ScenarioMedalsValue>(AI.SimulationManager.SCENARIO_MEDALS_VALUE_FILE);
					// The count check keeps medalsConfig[i] in range, so three texts need at least
					// three entries.
					if (medalsConfig != null && medalsConfig.Count >= medalsParkValue.Length)
                    {
						var l10n = L10N.Localization.Instance;
						for (int i = 0, max = medalsParkValue.Length; i < max; i++)
						{
							// parkValue is cast to ulong, scaled by ParkValueMultiplier and
							// formatted as currency. With a parkValue of 5 and a multiplier of
							// 1000, the text would show 5000.
							medalsParkValue[i].text = l10n.StringFormatGameCurrency((ulong)medalsConfig[i].parkValue * ScenarioMedalsValue.ParkValueMultiplier);
                        }
                    }
                }

                medalsValuesInitialized = true;
            }

            if(mainHud == null)
            {
                // If this yields null, the overlay stays under this view and the HUD's focus is
                // left alone.
                mainHud = ViewManager.Instance.GetActiveView<MainHUDView>((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.INT_MainHUD);
            }

            if (mainHud != null)
            {
                // Reparenting under the HUD lets the overlay cover the HUD too, and the HUD is
                // told it lost focus while the overlay is up.
                darkenedPanel.transform.SetParent(mainHud.transform);
                mainHud.ViewLostFocus();
            }

            darkenedPanel.SetActive(true);
        }

        public void UI_CloseMedalsDetails()
        {
            // The overlay is hidden and moved back under this view, so the next open starts from
            // the same place.
            darkenedPanel.SetActive(false);
            darkenedPanel.transform.SetParent(this.transform);

            if (mainHud != null)
            {
                mainHud.ViewGainedFocus();
            }
        }
        #endregion //UI Callbacks

        #region Implementing IEventObserver
        public void HandleEvent(System.IComparable gameEvent, object data)
        {
            if (gameEvent is L10N.LocalizationEvent)
            {
                // Only LanguageChanged clears the flag. The texts are reformatted on the next
                // medals open, not at once.
                if ((L10N.LocalizationEvent)gameEvent == L10N.LocalizationEvent.LanguageChanged)
                {
                    medalsValuesInitialized = false;
                }
            }
        }
        #endregion //Implementing IEventObserver

        #region On Back Button Pressed
        public override void OnBackButtonPressedCallBack()
        {
            // The back button only closes an open medals overlay and otherwise does nothing, and
            // the base callback is not called.
            if (darkenedPanel.activeSelf == true)
            {
                UI_CloseMedalsDetails();
            }
        }
        #endregion
    }

}
