/*
 * Runs the park editor HUD: the first time it transitions in, it hides the normal gameplay views,
 * shadows, peeps and props, puts every park entity into visualizing mode and shows an intro popup.
 * The ParkEditor arrives through UpdateView, and its tap-mode and category-filter flags are then
 * mirrored onto the toggles. The toggle handlers pass changes back to that editor. The editor
 * reference, the setup flag and the path helper are static, so they outlive a single view instance
 * and persist across a trip to terraform and back; only DoQuitMode undoes the setup and clears
 * them. TransitionOut, the filter handlers and DoQuitMode all read parkEditorInstance, so
 * UpdateView must have supplied it before they run.
 */
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using System.Collections.Generic;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.MemoryManagement;

namespace Evrivik.RCTM.Views
{
	public class EditModeHUDView : BaseView
	{
		/// <summary>
		/// Container for the HUD controls; DoRemoveAll hides it while the camera-covering effect
		/// plays and ShowHudButtons shows it again.
		/// </summary>
		[SerializeField] private UnityEngine.GameObject hudElements;

		[SerializeField] private HudToggleContentSwitcher tapTypeToggleImage;
		[SerializeField] private HudToggleContentSwitcher tapTypeToggleText;
		[SerializeField] private Toggle coastersFilterToggleButton;
		[SerializeField] private HudToggleContentSwitcher coastersFilterToggle;
		[SerializeField] private Toggle flatRidesFilterToggleButton;
		[SerializeField] private HudToggleContentSwitcher flatRidesFilterToggle;
		[SerializeField] private Toggle decorationsFilterToggleButton;
		[SerializeField] private HudToggleContentSwitcher decorationsFilterToggle;
		[SerializeField] private Toggle utilitiesFilterToggleButton;
		[SerializeField] private HudToggleContentSwitcher utilitiesFilterToggle;
		[SerializeField] private Toggle shopsFilterToggleButton;
		[SerializeField] private HudToggleContentSwitcher shopsFilterToggle;
		[SerializeField] private Toggle restosFilterToggleButton;
		[SerializeField] private HudToggleContentSwitcher restosFilterToggle;
		[SerializeField] private Text infoText;
		[SerializeField] private Text mainRedBadge;

		private static readonly string ANIMATOR_STATE_FINISHED = "Finished";
		private static readonly string REMOVE_ALL_ITEMS_MESSAGE_ID = "view__park_editor__remove_all__message";
		private static readonly string REMOVE_ALL_ITEMS_TITLE_ID = "view__park_editor__remove_all_popup__title";
		private static readonly string OK_BUTTON_ID = "view__park_editor__remove_all__button";
		private static readonly string REMOVE_ALL_FX_PREFAB_PATH = "EditParkModeTransition/EditParkTransition";
		private static readonly string INITIAL_MESSAGE_TITLE_ID = "view__park_editor__enter_popup__title";
		private static readonly string INITIAL_MESSAGE_TEXT_ID = "view__park_editor__enter_popup__message";
		private static readonly string LEAVING_MESSAGE_TITLE_ID = "view__park_editor__leaving_popup__title";
		private static readonly string LEAVING_MESSAGE_TEXT_ID = "view__park_editor__leaving_popup__message";
		private static readonly string DRAG_TAP_MESSAGE_ID = "view__park_editor__tap_remove__message";
		/// <summary>
		/// Tint handed out by GetViewTintingColor.
		/// </summary>
		private static readonly Color BLUE = new Color(0.15f, 0.33f, 0.59f);
		
		/// <summary>
		/// Shared by every instance of this view and reset only in DoQuitMode, so reopening the
		/// view within the same editor session reuses them.
		/// </summary>
		private static global::ParkEditor parkEditorInstance = null;
		private static PathTextureBaseSwitchHelper pathTextureBaseHelper = null;
		private static bool hasInitialized = false;
		/// <summary>
		/// True from the moment DoRemoveAll starts the covering-plane effect until ShowHudButtons
		/// runs at the end of its animation.
		/// </summary>
		public static bool planeAnimation = false; 
		/// <summary>
		/// Set by UI_TerraformButton; when true, TransitionOut leaves the filter state alone.
		/// </summary>
		private bool isLeavingForTerraform = false;

		public static Color GetViewTintingColor()
		{
			return BLUE;
		}

		/// <summary>
		/// Initialize does nothing after the first entry of a session. When an editor is already
		/// known, such as on return from terraform, its stored flags are reapplied to the toggles
		/// here rather than waiting for UpdateView.
		/// </summary>
		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			base.TransitionIn(onInComplete);
			Initialize();

			if (parkEditorInstance != null)
			{
				SetParkEditorDependentInfo();
			}
			infoText.text = Localization.Instance.GetLocalizedString(DRAG_TAP_MESSAGE_ID);

			MemoryCleaner.CleanMemory();
		}

		/// <summary>
		/// When the view closes for any reason other than terraform, each category whose toggle
		/// shows its off state gets the editor's temporary change with true. An active tap-and-drag
		/// removal is ended and its event dispatched, and if the editor is reloading or quitting,
		/// the full DoQuitMode teardown runs before the base transition.
		/// </summary>
		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			if (!isLeavingForTerraform)
			{
			    TurnAllFiltersOffTemporarily();
			}
			
			if (parkEditorInstance.isFastTapOn)
			{
				EventSystem.Dispatch(ParkEditorEvent.ParkEditorModeTapAndDragRemoveEnded);
				parkEditorInstance.isFastTapOn = false;
			}

			if (parkEditorInstance.IsReloadingOrQuitting)
			{
				DoQuitMode();
			}

			base.TransitionOut(onOutComplete);

			MemoryCleaner.CleanMemory();
		}

		/// <summary>
		/// The back button goes through the same check as the quit button, so it may open a
		/// confirmation popup instead of leaving at once.
		/// </summary>
		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			UI_QuitMode();
		}

		/// <summary>
		/// A ParkEditor payload is stored and applied to the toggles, and the method returns
		/// without calling the base class. Null data only refreshes the badge and then reaches the
		/// base class, as does any other non-null payload.
		/// </summary>
		public override void UpdateView(object data)
		{
			if (data != null)
			{
				if (data is global::ParkEditor)
				{
					parkEditorInstance = data as global::ParkEditor;
					SetParkEditorDependentInfo();
					return;
				}
			}
			else
			{
				RefreshRedBadge();
			}

			base.UpdateView(data);
		}

		/// <summary>
		/// The static hasInitialized guard makes this setup and the intro popup happen once per
		/// editor session; DoQuitMode clears the flag so the next entry repeats them.
		/// </summary>
		private void Initialize()
		{
			if (!hasInitialized)
			{ 
				//Sound Feedback
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

				//REMOVING Unnecessary VIEW
				ViewManager viewMgr = ViewManager.Instance;
				// The four gameplay views are removed here; DoQuitMode adds back NAVIGATION_MENU,
				// STATS and HUD but not EXPANDED_STATS.
				viewMgr.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NAVIGATION_MENU, null, false);
				viewMgr.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.STATS, null, false);
				viewMgr.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.HUD, null, false);
				viewMgr.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.EXPANDED_STATS, null, false);

				//REMOVING shadows
				ParkSettingsManager.Instance.DisableShadows();

				ParkManager.currentPark.PeepSpawner.PeepsActivate(false);
				World world = ParkManager.currentParkManager.GetWorld();
				world.SetPropsVisibility(false);

				// Pause train (if any)
				EventSystem.Dispatch(CampaignBoostEvents.OnTrainShouldPause);
				
				//Removing the boost icon from the hub
			    ParkEntitiesIconMarkerManager.Instance.HideEntranceIconMarker();
                

				// With a null list, no entity is switched and the helper stays null, so DoQuitMode
				// skips restoring the under-path values.
				List<ParkEntity> parkEntitiesList = ParkManager.currentPark.GetParkEntities();
				if (parkEntitiesList != null)
				{
					foreach (ParkEntity park in parkEntitiesList)
					{
						park.SetVisualizingMode(true);
					}

					pathTextureBaseHelper = new PathTextureBaseSwitchHelper();
					pathTextureBaseHelper.ShowUnderPathOnAllEntities(world, parkEntitiesList);
				}

				hasInitialized = true;
				
				//Show message the first time editor mode is activated
				ChristyMessagePopupView.MessageConfig iConfig = new ChristyMessagePopupView.MessageConfig();
				iConfig.titleId = INITIAL_MESSAGE_TITLE_ID;
				iConfig.messageId = INITIAL_MESSAGE_TEXT_ID;
				iConfig.OnOkPressedAction = null;
				ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CHRISTY_MESSAGE_POPUP, iConfig);

				// Disabling parkboost as soon as flow is triggered
				Account.Instance.IsParkStateParkEditorMode = true;
			}
		}

		private void Start()
		{
			RefreshRedBadge();
		}

		/// <summary>
		/// Fast tap is taken from which group of the image switcher is visible: an active off group
		/// means tap-and-drag removal is on. For example, after UI_TapTypeButton(false) the off
		/// group is active, so isFastTapOn becomes true.
		/// </summary>
		private void SetParkEditorDependentInfo()
		{
			parkEditorInstance.isFastTapOn = tapTypeToggleImage.toggleOffGroup.activeSelf;
			ApplyFilterCoastersButtonValue(parkEditorInstance.isOnParkEditorModeFilterCoasters);
			ApplyFilterFlatRidesButtonValue(parkEditorInstance.isOnParkEditorModeFilterFlatRides);
			ApplyFilterDecorationsButtonValue(parkEditorInstance.isOnParkEditorModeFilterDecorations);
			ApplyFilterUtilitiesButtonValue(parkEditorInstance.isOnParkEditorModeFilterUtilities);
			ApplyFilterShopsButtonValue(parkEditorInstance.isOnParkEditorModeFilterShops);
			ApplyFilterRestosButtonValue(parkEditorInstance.isOnParkEditorModeFilterRestos);
		}

		/// <summary>
		/// The toggle's meaning is inverted: isOn true selects ordinary tapping and turns fast tap
		/// off, while isOn false turns on tap-and-drag removal, shows the info text and dispatches
		/// the start event.
		/// </summary>
		public void UI_TapTypeButton(bool isOn)
		{
			tapTypeToggleImage.toggleOnGroup.SetActive(isOn);
			tapTypeToggleImage.toggleOffGroup.SetActive(!isOn);
			tapTypeToggleText.toggleOnGroup.SetActive(isOn);
			tapTypeToggleText.toggleOffGroup.SetActive(!isOn);
			parkEditorInstance.isFastTapOn = !isOn;
			infoText.gameObject.SetActive(!isOn);

			if (isOn)
			{
				EventSystem.Dispatch(ParkEditorEvent.ParkEditorModeTapAndDragRemoveEnded);
			}
			else
			{
				EventSystem.Dispatch(ParkEditorEvent.ParkEditorModeTapAndDragRemoveStarted);
			}
		}

		/// <summary>
		/// Only asks for confirmation; nothing is removed unless the dialog's accept button calls
		/// DoRemoveAll.
		/// </summary>
		public void UI_RemoveAllButton()
		{
			Localization localization = Localization.Instance;
			GameDialog dialog = new GameDialog(localization.GetLocalizedString(REMOVE_ALL_ITEMS_MESSAGE_ID));
			dialog.title = localization.GetLocalizedString(REMOVE_ALL_ITEMS_TITLE_ID);
			dialog.acceptButtonString = localization.GetLocalizedString(OK_BUTTON_ID);
			dialog.acceptButtonCallback = DoRemoveAll;
			dialog.closeButtonEnabled = true;
			dialog.useRedButton = true;
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.GAME_DIALOG, dialog);
		}

		/// <summary>
		/// When the effect prefab loads and carries a CameraCoveringPlaneFXController, the actual
		/// removal is deferred to the moment the camera is covered and the HUD stays hidden until
		/// the animation ends. Otherwise removal runs immediately with null. The badge refresh at
		/// the end runs right away in both cases.
		/// </summary>
		private void DoRemoveAll (object data = null)
		{
			parkEditorInstance.PrepareToRemoveAllParkEntities();
			bool willCallCameraCoveredAction = false;

			GameObject removeAllFxPrefab = Resources.Load(REMOVE_ALL_FX_PREFAB_PATH) as GameObject;
			if (removeAllFxPrefab != null)
			{
				removeAllFxPrefab = Instantiate(removeAllFxPrefab);
				// Parenting with worldPositionStays false keeps the prefab's local offset relative
				// to the camera, so the plane sits in front of the view.
				removeAllFxPrefab.transform.SetParent(Camera.main.transform, false);

				CameraCoveringPlaneFXController transitionController = removeAllFxPrefab.GetComponent<CameraCoveringPlaneFXController>();
				if (transitionController != null)
				{
					hudElements.SetActive(false);
					planeAnimation = true;
					transitionController.OnAnimationDoneCallback = this.ShowHudButtons;
					transitionController.OnCameraCoveredCallback = parkEditorInstance.ParkEditorModeRemoveAllParkEntities;
					willCallCameraCoveredAction = true;
				}
			}

			if (!willCallCameraCoveredAction)
			{
				parkEditorInstance.ParkEditorModeRemoveAllParkEntities(null);
			}

			RefreshRedBadge();
		}

		private void ShowHudButtons ()
		{
			hudElements.SetActive(true);
			planeAnimation = false;
		}

		public void UI_BuildButton()
		{
			EventSystem.Dispatch(UIEvent.BuildButtonPressed);
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);
		}

		/// <summary>
		/// The flag is set before the view is removed, so the TransitionOut that follows skips the
		/// temporary filter reset.
		/// </summary>
		public void UI_TerraformButton()
		{
			isLeavingForTerraform = true;
			ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.EDIT_MODE_HUD, null, false);
			EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
		}

		/// <summary>
		/// A user change to a filter updates the visuals and makes a lasting change through the
		/// editor's plain filter method.
		/// </summary>
		public void UI_FilterCoastersButton(bool isOn)
		{
			coastersFilterToggle.toggleOnGroup.SetActive(isOn);
			coastersFilterToggle.toggleOffGroup.SetActive(!isOn);
			parkEditorInstance.ParkEditorModeCoastersFilterChanged(isOn);
		}

		/// <summary>
		/// Used when restoring from the editor's stored flags. It sets the Toggle itself as well as
		/// the visuals, and only a category that is filtered out gets the temporary call, with
		/// false.
		/// </summary>
		private void ApplyFilterCoastersButtonValue(bool isOn)
		{
			coastersFilterToggleButton.isOn = isOn;
			coastersFilterToggle.toggleOnGroup.SetActive(isOn);
			coastersFilterToggle.toggleOffGroup.SetActive(!isOn);

			if (!isOn)
			{
				parkEditorInstance.ParkEditorModeCoastersFilterChangedTemporarily(isOn);
			}
		}

		/// <summary>
		/// Same pattern as the coasters handler, applied to flat rides.
		/// </summary>
		public void UI_FilterFlatRidesButton(bool isOn)
		{
			flatRidesFilterToggle.toggleOnGroup.SetActive(isOn);
			flatRidesFilterToggle.toggleOffGroup.SetActive(!isOn);
			parkEditorInstance.ParkEditorModeFlatRidesFilterChanged(isOn);
		}

		/// <summary>
		/// Same as the coasters restore, applied to flat rides.
		/// </summary>
		private void ApplyFilterFlatRidesButtonValue(bool isOn)
		{
			flatRidesFilterToggleButton.isOn = isOn;
			flatRidesFilterToggle.toggleOnGroup.SetActive(isOn);
			flatRidesFilterToggle.toggleOffGroup.SetActive(!isOn);

			if (!isOn)
			{
				parkEditorInstance.ParkEditorModeFlatRidesFilterChangedTemporarily(isOn);
			}
		}

		/// <summary>
		/// Same pattern as the coasters handler, applied to decorations.
		/// </summary>
		public void UI_FilterDecorationsButton(bool isOn)
		{
			decorationsFilterToggle.toggleOnGroup.SetActive(isOn);
			decorationsFilterToggle.toggleOffGroup.SetActive(!isOn);
			parkEditorInstance.ParkEditorModeDecorationsFilterChanged(isOn);
		}

		/// <summary>
		/// Same as the coasters restore, applied to decorations.
		/// </summary>
		private void ApplyFilterDecorationsButtonValue(bool isOn)
		{
			decorationsFilterToggleButton.isOn = isOn;
			decorationsFilterToggle.toggleOnGroup.SetActive(isOn);
			decorationsFilterToggle.toggleOffGroup.SetActive(!isOn);

			if (!isOn)
			{
				parkEditorInstance.ParkEditorModeDecorationsFilterChangedTemporarily(isOn);
			}
		}

		/// <summary>
		/// Same pattern as the coasters handler, applied to utilities.
		/// </summary>
		public void UI_FilterUtilitiesButton(bool isOn)
		{
			utilitiesFilterToggle.toggleOnGroup.SetActive(isOn);
			utilitiesFilterToggle.toggleOffGroup.SetActive(!isOn);
			parkEditorInstance.ParkEditorModeUtilitiesFilterChanged(isOn);
		}

		/// <summary>
		/// Same as the coasters restore, applied to utilities.
		/// </summary>
		private void ApplyFilterUtilitiesButtonValue(bool isOn)
		{
			utilitiesFilterToggleButton.isOn = isOn;
			utilitiesFilterToggle.toggleOnGroup.SetActive(isOn);
			utilitiesFilterToggle.toggleOffGroup.SetActive(!isOn);

			if (!isOn)
			{
				parkEditorInstance.ParkEditorModeUtilitiesFilterChangedTemporarily(isOn);
			}
		}

		/// <summary>
		/// Same pattern as the coasters handler, applied to shops.
		/// </summary>
		public void UI_FilterShopsButton(bool isOn)
		{
			shopsFilterToggle.toggleOnGroup.SetActive(isOn);
			shopsFilterToggle.toggleOffGroup.SetActive(!isOn);
			parkEditorInstance.ParkEditorModeShopsFilterChanged(isOn);
		}

		/// <summary>
		/// Same as the coasters restore, applied to shops.
		/// </summary>
		private void ApplyFilterShopsButtonValue(bool isOn)
		{
			shopsFilterToggleButton.isOn = isOn;
			shopsFilterToggle.toggleOnGroup.SetActive(isOn);
			shopsFilterToggle.toggleOffGroup.SetActive(!isOn);

			if (!isOn)
			{
				parkEditorInstance.ParkEditorModeShopsFilterChangedTemporarily(isOn);
			}
		}

		/// <summary>
		/// Same pattern as the coasters handler, applied to restaurants.
		/// </summary>
		public void UI_FilterRestosButton(bool isOn)
		{
			restosFilterToggle.toggleOnGroup.SetActive(isOn);
			restosFilterToggle.toggleOffGroup.SetActive(!isOn);
			parkEditorInstance.ParkEditorModeRestosFilterChanged(isOn);
		}

		/// <summary>
		/// Same as the coasters restore, applied to restaurants.
		/// </summary>
		private void ApplyFilterRestosButtonValue(bool isOn)
		{
			restosFilterToggleButton.isOn = isOn;
			restosFilterToggle.toggleOnGroup.SetActive(isOn);
			restosFilterToggle.toggleOffGroup.SetActive(!isOn);

			if (!isOn)
			{
				parkEditorInstance.ParkEditorModeRestosFilterChangedTemporarily(isOn);
			}
		}

		/// <summary>
		/// Used only by DoQuitMode. Each category whose toggle shows off is passed true with a
		/// second argument of false to the plain filter method; categories already on are left
		/// untouched.
		/// </summary>
		private void TurnAllFiltersOff()
		{
			if (coastersFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeCoastersFilterChanged(true, false);
			}
			if (flatRidesFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeFlatRidesFilterChanged(true, false);
			}
			if (decorationsFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeDecorationsFilterChanged(true, false);
			}
			if (utilitiesFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeUtilitiesFilterChanged(true, false);
			}
			if (shopsFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeShopsFilterChanged(true, false);
			}
			if (restosFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeRestosFilterChanged(true, false);
			}
		}

		/// <summary>
		/// Counterpart used by TransitionOut. It goes through the temporary methods, so the
		/// editor's stored flags can be reapplied by SetParkEditorDependentInfo on the next entry.
		/// </summary>
		private void TurnAllFiltersOffTemporarily()
		{
			if (coastersFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeCoastersFilterChangedTemporarily(true);
			}
			if (flatRidesFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeFlatRidesFilterChangedTemporarily(true);
			}
			if (decorationsFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeDecorationsFilterChangedTemporarily(true);
			}
			if (utilitiesFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeUtilitiesFilterChangedTemporarily(true);
			}
			if (shopsFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeShopsFilterChangedTemporarily(true);
			}
			if (restosFilterToggle.toggleOffGroup.activeSelf)
			{
				parkEditorInstance.ParkEditorModeRestosFilterChangedTemporarily(true);
			}
		}

		/// <summary>
		/// Leaves immediately when the card box is empty or a scenario is being played and is
		/// already completed. Otherwise a popup with a close button lets the player stay, and its
		/// OK action runs DoQuitMode.
		/// </summary>
		public void UI_QuitMode()
		{
			if (CardInventory.Instance.IsBoxEmpty() || (SystemManager.IsPlayingScenario()  &&  ScenarioManager.Instance.IsCurrentScenarioCompleted()))
			{
				DoQuitMode();
			}
			else
			{
				ChristyMessagePopupView.MessageConfig iConfig = new ChristyMessagePopupView.MessageConfig();
				iConfig.titleId = LEAVING_MESSAGE_TITLE_ID;
				iConfig.messageId = LEAVING_MESSAGE_TEXT_ID;
				iConfig.OnOkPressedAction = DoQuitMode;
				iConfig.showCloseButton = true;
				ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CHRISTY_MESSAGE_POPUP, iConfig);
			}
		}

		/// <summary>
		/// Reverses Initialize: the account flag, fast tap, path textures, filters, shadows, peeps,
		/// props, train and views are restored. This view is then removed and the quit and normal
		/// game state events are dispatched in that order.
		/// </summary>
		private void DoQuitMode()
		{
			//Re-enabling parkboost values
			Account.Instance.IsParkStateParkEditorMode = false;

			if (parkEditorInstance.isFastTapOn)
			{
				EventSystem.Dispatch(ParkEditorEvent.ParkEditorModeTapAndDragRemoveEnded);
				parkEditorInstance.isFastTapOn = false;
			}

			if (pathTextureBaseHelper != null)
			{
				pathTextureBaseHelper.ApplyGoodUnderPathValueToAllEntities();
			}
			// Cleared even when it was null, so a later session builds a new helper in Initialize.
			pathTextureBaseHelper = null;

			TurnAllFiltersOff();

			//bring back shadows
			ParkSettingsManager.Instance.EnableShadows();
			
			ParkManager.currentPark.PeepSpawner.PeepsActivate(true);
			ParkManager.currentParkManager.GetWorld().SetPropsVisibility(true);

			// Resume train (if any)
			EventSystem.Dispatch(CampaignBoostEvents.OnTrainShouldResume);

			ViewManager viewMgr = ViewManager.Instance;
			viewMgr.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.NAVIGATION_MENU);
			viewMgr.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.STATS);
			viewMgr.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.HUD);
			
			//Showing the boost icon on the hub
			ParkEntitiesIconMarkerManager.Instance.ShowEntranceIconMarker();
			
			viewMgr.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.EDIT_MODE_HUD, null, false);
			EventSystem.Dispatch(GameStateEvent.QuitParkEditorModeState);
			EventSystem.Dispatch(GameStateEvent.NormalGameState);

			// Clearing these makes the next entry run Initialize again and requires a fresh editor
			// from UpdateView.
			parkEditorInstance = null;
			hasInitialized = false;

			//Sound Feedback
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);
		}

		/// <summary>
		/// The badge is skipped when it is not assigned. For a count above zero its parent is shown
		/// with the number; for example, 3 boxes display "3". A count of zero or less hides the
		/// parent.
		/// </summary>
		private void RefreshRedBadge()
		{
			if (mainRedBadge)
			{
				int badgeCount = CardInventory.Instance.GetTotalBoxCount();
				if (badgeCount > 0)
				{
					mainRedBadge.text = badgeCount.ToString();
					mainRedBadge.transform.parent.gameObject.SetActive(true);
				}
				else
				{
					mainRedBadge.transform.parent.gameObject.SetActive(false);
				}
			}
		}
	}
}
