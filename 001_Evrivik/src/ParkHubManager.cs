/*
 * Runs the park hub screen. It places a map marker in each slot under the ScenarioMarkerPositions
 * scene object and handles taps on hub markers, either by showing a confirmation dialog that loads
 * the main or water park or by moving to scenario selection. It also moves ParkHubCamera between
 * the hub, the scenario strip and a single scenario's detail. currentState records which of the
 * three is shown, and each camera move sends it to the scenario detail view in
 * ScenarioDetailParameters at start and on completion. Moves to and from the strip disable all
 * input, and their completion callbacks re-enable it and switch which ParkHubIconMarkersManager
 * parent is visible.
 */
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.Events;

public class ParkHubManager
{
	public enum ParkHubState { ParkHub, ScenarioSelection, ScenarioDetail };

	/// <summary>
	/// Payload for the scenario detail view. isCameraInMovement is true when a move starts and
	/// false when it ends, and only OnScenarioEnded sets shouldRefresh.
	/// </summary>
	public struct ScenarioDetailParameters
	{
		public int scenarioID;
		public bool isCameraInMovement;
		public ParkHubState currentState;
		public bool shouldRefresh;
	}

	private static ParkHubManager instance;
	public static ParkHubManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ParkHubManager();
			}

			return instance;
		}
	}

	/// <summary>
	/// View ids passed to ViewManager to add, update and remove the dialog and detail views.
	/// </summary>
	private const int GameDialogViewId = 759887295;
	private const int ScenarioDetailViewId = 920142288;

	private static readonly string ScenarioMarkerPrefabPath = "Items/ParkHub_MapMarker";
	/// <summary>
	/// Name of the scene object whose children are the marker slots, one per scenario index.
	/// </summary>
	private static readonly string ScenarioMarkerPositions = "ScenarioMarkerPositions";
	private static readonly string BodyPopupMainPark = "view__scenario__load_main_park";
	private static readonly string view__scenario__park_hub__endless_park = "view__scenario__park_hub__endless_park";
	private static readonly string BodyPopupWaterPark = "view__scenario__load_water_park";
	private static readonly string view__scenario__park_hub__water_park = "view__scenario__park_hub__water_park";

	/// <summary>
	/// List of all the scenarios in the ParkHub
	/// </summary>
	public List<ParkHubScenarioMapMarker> ScenarioMapMarkers
	{
		get
		{
			return scenarioMapMarkers;
		}
	}
	/// <summary>
	/// Index i holds the marker placed in slot i, so code across both managers indexes this list by
	/// scenario id.
	/// </summary>
	private List<ParkHubScenarioMapMarker> scenarioMapMarkers = new List<ParkHubScenarioMapMarker>();

	private GameObject scenarioMarkerPositions;
	public ParkHubState currentState;

	private ParkHubCamera parkHubCamera;

	public void Initialize()
	{
		InputSystem.onScreenInput += OnScreenInputHandler;

		parkHubCamera = CameraUtils.parkHubCamera;

		scenarioMarkerPositions = GameObject.Find(ScenarioMarkerPositions);
		if (scenarioMarkerPositions != null)
		{
			for (int i = 0, count = scenarioMarkerPositions.transform.childCount; i < count; i++)
			{
				ParkHubScenarioMapMarker tempScenarioMarker =
					Object.Instantiate(Resources.Load<GameObject>(ScenarioMarkerPrefabPath)).GetComponent<ParkHubScenarioMapMarker>();
				tempScenarioMarker.transform.SetParent(scenarioMarkerPositions.transform.GetChild(i), false);
				// Example: with UnlockedScenariosNumber 2, slots 0 and 1 are unlocked and slot 2
				// onward is locked. A slot with no matching scenario data is locked as well.
				bool isLocked = Account.Instance.UnlockedScenariosNumber <= i || ScenarioManager.Instance.Scenarios.Count <= i;
				tempScenarioMarker.InitializeMarker(i, isLocked);
				scenarioMapMarkers.Add(tempScenarioMarker);
			}
		}

		// The camera limit comes from the last slot's x, so this needs ScenarioMarkerPositions to
		// exist with at least one child.
		parkHubCamera.SetCameraLimit(scenarioMarkerPositions.transform.GetChild(scenarioMarkerPositions.transform.childCount - 1).transform.position.x);

		ScenarioManager.Instance.OnScenarioEnded += OnScenarioEnded;

		// Resets the terraform tool's fence and path choices to id 1 with no sprite each time the
		// hub starts.
		TerraformToolSelectionView.selectedFenceTypeID = 1;
		TerraformToolSelectionView.selectedFenceTypeSprite = null;
		TerraformToolSelectionView.selectedPathTypeID = 1;
		TerraformToolSelectionView.selectedPathTypeSprite = null;
	}

	public void Dispose()
	{
		ScenarioManager.Instance.OnScenarioEnded -= OnScenarioEnded;	
		InputSystem.onScreenInput -= OnScreenInputHandler;
		scenarioMapMarkers = null;
		instance = null;
	}

	/// <summary>
	/// Any screen input closes every open hub and scenario bubble.
	/// </summary>
	private void OnScreenInputHandler(Vector2 inputPosition)
	{
		ParkHubIconMarkersManager.Instance.CloseIconMarkerBubbles();
		ParkHubIconMarkersManager.Instance.CloseScenarioIconMarkerBubbles();
	}

	/// <summary>
	/// MainPark and WaterPark ask for confirmation, and the accept callback loads the park.
	/// ScenarioPark goes straight to selection, and other types do nothing.
	/// </summary>
	public void ParkHubMarkerTapped(ParkHubIconMarkersManager.ParkHubMarkers marker)
	{
		if (marker == ParkHubIconMarkersManager.ParkHubMarkers.MainPark)
		{
			GameDialog mainParkGameDialog = new GameDialog(Localization.Instance.GetLocalizedString(BodyPopupMainPark))
			{
				title = Localization.Instance.GetLocalizedString(view__scenario__park_hub__endless_park),
				acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes),
				acceptButtonCallback = OpenMainPark
			};
			ViewManager.Instance.AddView(GameDialogViewId, mainParkGameDialog);
		}
		else if (marker == ParkHubIconMarkersManager.ParkHubMarkers.ScenarioPark)
		{
			OpenScenarioSelection(true);
		}
		else if (marker == ParkHubIconMarkersManager.ParkHubMarkers.WaterPark)
		{
			GameDialog waterParkGameDialog = new GameDialog(Localization.Instance.GetLocalizedString(BodyPopupWaterPark))
			{
				title = Localization.Instance.GetLocalizedString(view__scenario__park_hub__water_park),
				acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes),
				acceptButtonCallback = OpenWaterPark
			};
			ViewManager.Instance.AddView(GameDialogViewId, waterParkGameDialog);
		}
	}

	public void OpenMainPark(object data)
	{
		SetupSystem(Evrivik.RCTM.GameSystem.GameStatus.MainPark);
	}

	public void OpenWaterPark(object data)
	{
		SetupSystem(Evrivik.RCTM.GameSystem.GameStatus.WaterPark);
	}

	/// <summary>
	/// When fromParkHub is true, this is a 1.5 s flight from the hub to a chosen scenario. When
	/// false, it is a 0.5 s return from a scenario detail that keeps the camera's current x.
	/// </summary>
	public void OpenScenarioSelection(bool fromParkHub)
	{
		currentState = ParkHubState.ScenarioSelection;

		parkHubCamera.SetZoomDist(-7.5f, false, true);
		InputSystem.DisableAllInputs();

		if (fromParkHub)
		{
			parkHubCamera.LockMovement(true);

			Vector3 targetPosition = Vector3.zero;
			// Target order: the active scenario, then the first scenario with a negative result,
			// otherwise the far right limit. Example: results [2, 0, -1, -1] with no active
			// scenario pick marker 2.
			if (Account.Instance.ActiveScenario != ScenarioManager.ScenarioType.None)
			{
				// Uses the parent slot's position because the marker itself sits at a local offset
				// inside its slot.
				targetPosition = new Vector3(scenarioMapMarkers[(int)Account.Instance.ActiveScenario].transform.parent.position.x, parkHubCamera.CameraScenarioMapPosition.y, parkHubCamera.CameraScenarioMapPosition.z);
			}
			else
			{
				bool found = false;
				for (int i = 0, count = Account.Instance.ScenarioResults.Count; i < count; i++)
				{
					if (Account.Instance.ScenarioResults[i] < 0) //not yet completed
					{
						targetPosition = new Vector3(scenarioMapMarkers[i].transform.parent.position.x, parkHubCamera.CameraScenarioMapPosition.y, parkHubCamera.CameraScenarioMapPosition.z);
						found = true;
						break;
					}
				}

				if (!found)
				{
					targetPosition = new Vector3(parkHubCamera.maxWorldLimit.x, parkHubCamera.CameraScenarioMapPosition.y, parkHubCamera.CameraScenarioMapPosition.z);
				}
			}

			// Clamps x to the camera's world limits so the move never ends outside them.
			if (targetPosition.x < parkHubCamera.minWorldLimit.x)
			{
				targetPosition.x = parkHubCamera.minWorldLimit.x;
			}
			else if (targetPosition.x > parkHubCamera.maxWorldLimit.x)
			{
				targetPosition.x = parkHubCamera.maxWorldLimit.x;
			}

			parkHubCamera.SetDestinationPosition(targetPosition, 1.5f, OpenScenarioSelectionOnStart, OpenScenarioSelectionOnComplete, false);
		}
		else
		{
			// Keeps the current x and only restores the scenario map height and depth.
			Vector3 targetPosition = new Vector3(parkHubCamera.CameraTarget.transform.position.x, parkHubCamera.CameraScenarioMapPosition.y, parkHubCamera.CameraScenarioMapPosition.z);

			if (targetPosition.x < parkHubCamera.minWorldLimit.x)
			{
				targetPosition.x = parkHubCamera.minWorldLimit.x;
			}
			else if (targetPosition.x > parkHubCamera.maxWorldLimit.x)
			{
				targetPosition.x = parkHubCamera.maxWorldLimit.x;
			}

			parkHubCamera.SetDestinationPosition(targetPosition, 0.5f, null, BackFromScenarioSelectionOnComplete, false);
		}
	}

	private void OpenScenarioSelectionOnStart()
	{
		ScenarioDetailParameters parameters = new ScenarioDetailParameters { currentState = currentState, isCameraInMovement = true };
		if (ViewManager.Instance.IsActiveView(ScenarioDetailViewId))
		{
			ViewManager.Instance.UpdateView(ScenarioDetailViewId, parameters);
		}
	}

	/// <summary>
	/// On arrival, input returns, the scenario markers replace the hub markers and the camera
	/// unlocks. A tutorial step waiting on the PointScenarios trigger is then finished.
	/// </summary>
	private void OpenScenarioSelectionOnComplete()
	{
		ScenarioDetailParameters parameters = new ScenarioDetailParameters { currentState = currentState, isCameraInMovement = false };
		if (ViewManager.Instance.IsActiveView(ScenarioDetailViewId))
		{
			ViewManager.Instance.UpdateView(ScenarioDetailViewId, parameters);
		}

		InputSystem.EnableAllInputs();

		ParkHubIconMarkersManager.Instance.parkHubScenarioIconMarkersParent.SetActive(true);
		ParkHubIconMarkersManager.Instance.parkHubIconMarkersParent.SetActive(false);

		parkHubCamera.LockMovement(false);

		if (TutorialManager.Instance.IsInStep && TutorialManager.Instance.currentTuto.triggerId == "PointScenarios")
		{
			TutorialManager.Instance.FinishStep(false);
		}
	}

	/// <summary>
	/// Re-shows only the scenario markers and leaves the hub parent as it is.
	/// </summary>
	private void BackFromScenarioSelectionOnComplete()
	{
		ScenarioDetailParameters parameters = new ScenarioDetailParameters { currentState = currentState, isCameraInMovement = false };
		if (ViewManager.Instance.IsActiveView(ScenarioDetailViewId))
		{
			ViewManager.Instance.UpdateView(ScenarioDetailViewId, parameters);
		}

		InputSystem.EnableAllInputs();

		ParkHubIconMarkersManager.Instance.parkHubScenarioIconMarkersParent.SetActive(true);

		parkHubCamera.LockMovement(false);
	}

	/// <summary>
	/// Locks the camera and flies it to the scenario's slot, zooming to the slot's depth. Scenario
	/// bubbles are closed and their markers hidden so the detail view has the screen.
	/// </summary>
	public void OpenScenarioDetail(int scenarioID)
	{
		parkHubCamera.LockMovement(true);

		currentState = ParkHubState.ScenarioDetail;

		ScenarioDetailParameters parameters = new ScenarioDetailParameters { scenarioID = scenarioID, currentState = currentState };
		Vector3 targetPosition = scenarioMapMarkers[scenarioID].transform.parent.position;
		parkHubCamera.SetDestinationPosition(targetPosition, 0.5f, null, null, true);
		parkHubCamera.SetZoomDist(targetPosition.z, true, true);
		ParkHubIconMarkersManager.Instance.CloseScenarioIconMarkerBubbles();
		ParkHubIconMarkersManager.Instance.parkHubScenarioIconMarkersParent.SetActive(false);

		if (ViewManager.Instance.IsActiveView(ScenarioDetailViewId))
		{
			ViewManager.Instance.UpdateView(ScenarioDetailViewId, parameters);
		}
	}

	/// <summary>
	/// Swaps the marker groups before the move starts, then sends the camera back to its starting
	/// position over 1.5 s with input disabled until arrival.
	/// </summary>
	public void GoBackToParkHUB()
	{
		parkHubCamera.LockMovement(true);
		ParkHubIconMarkersManager.Instance.CloseScenarioIconMarkerBubbles();
		ParkHubIconMarkersManager.Instance.parkHubScenarioIconMarkersParent.SetActive(false);
		ParkHubIconMarkersManager.Instance.parkHubIconMarkersParent.SetActive(true);

		currentState = ParkHubState.ParkHub;
		InputSystem.DisableAllInputs();
		parkHubCamera.SetDestinationPosition(parkHubCamera.CameraStartingPosition, 1.5f, GoBackToParkHUBOnStart, GoBackToParkHUBOnComplete, false);
		parkHubCamera.SetZoomDist(-7.5f, false, false);
	}

	private void GoBackToParkHUBOnStart()
	{
		ScenarioDetailParameters parameters = new ScenarioDetailParameters { currentState = currentState, isCameraInMovement = true };
		if (ViewManager.Instance.IsActiveView(ScenarioDetailViewId))
		{
			ViewManager.Instance.UpdateView(ScenarioDetailViewId, parameters);
		}
	}

	private void GoBackToParkHUBOnComplete()
	{
		ScenarioDetailParameters parameters = new ScenarioDetailParameters { currentState = currentState, isCameraInMovement = false };
		InputSystem.EnableAllInputs();

		if (ViewManager.Instance.IsActiveView(ScenarioDetailViewId))
		{
			ViewManager.Instance.UpdateView(ScenarioDetailViewId, parameters);
		}
	}

	/// <summary>
	/// An active scenario always takes precedence over the requested id, so the player resumes it.
	/// </summary>
	public void SelectScenario(int scenarioID)
	{
		if (Account.Instance.ActiveScenario != ScenarioManager.ScenarioType.None)
		{
			StartScenario((int)Account.Instance.ActiveScenario);
		}
		else
		{
			StartScenario(scenarioID);
		}
	}

	private void StartScenario(int scenarioID)
	{
		// Scenario ids and ScenarioType values share one numbering, as the casts in this class
		// assume.
		ScenarioManager.scenarioType = (ScenarioManager.ScenarioType)scenarioID;
		ScenarioManager.Instance.Prepare(scenarioID);
		SetupSystem(Evrivik.RCTM.GameSystem.GameStatus.Scenario);
	}

	private void SetupSystem(GameStatus parkType)
	{
		// Removes the detail view before the park load begins.
		ViewManager.Instance.RemoveView(ScenarioDetailViewId, null, false);
		ParkManager.LoadPark(parkType);
	}

	/// <summary>
	/// In the detail view, asks the view to refresh. Otherwise, refreshes the icon state of every
	/// scenario map marker.
	/// </summary>
	private void OnScenarioEnded()
	{
		if (currentState == ParkHubState.ScenarioDetail)
		{
			if (ViewManager.Instance.IsActiveView(ScenarioDetailViewId))
			{
				ScenarioDetailParameters parameters = new ScenarioDetailParameters { currentState = currentState, shouldRefresh = true };
				ViewManager.Instance.UpdateView(ScenarioDetailViewId, parameters);
			}
		}
		else
		{
			ParkHubIconMarkersManager.Instance.UpdateParkHubScenarioIconMarkersState();
		}
	}
}
