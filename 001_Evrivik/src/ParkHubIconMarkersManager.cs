/*
 * Builds and drives the world-space banners and icon markers shown over the park hub map.
 * Initialize creates one name banner for each ParkHubMarker found in the scene, plus an icon
 * marker for the scenario and water park entries. It then adds a name banner for each unlocked
 * scenario and an icon marker for every scenario map marker that ParkHubManager has already built.
 * Hub items and scenario items sit under two separate parents, and ParkHubManager switches which
 * one is active as the camera moves between views. Open, close and update calls find markers by
 * type or by scenario index, and Dispose unsubscribes and clears the singleton so the next
 * Instance call starts fresh.
 */
using System.Collections.Generic;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;

public class ParkHubIconMarkersManager
{
	/// <summary>
	/// Created lazily on first access and reset to null by Dispose.
	/// </summary>
	private static ParkHubIconMarkersManager instance = null;

	public static ParkHubIconMarkersManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ParkHubIconMarkersManager();
			}

			return instance;
		}
	}

	/// <summary>
	/// Public so ParkHubManager can show and hide each group with SetActive.
	/// </summary>
	public GameObject parkHubIconMarkersParent;
	public GameObject parkHubScenarioIconMarkersParent;

	private static readonly string NameMarkerPath = "ParkHub/ParkHubNameBanner";
	private static readonly string ScenariosNameMarkerPath = "ParkHub/ParkHubScenarioNameBanner";
	private static readonly string ScenarioMarkerPath = "ParkHub/ParkHubScenarioIconMarker";
	private static readonly string WaterParkMarkerPath = "ParkHub/ParkHubWaterParkIconMarker";
	private static readonly string ScenarioMapMarkerPath = "ParkHub/ScenarioMapIconMarker";

	/// <summary>
	/// NameMarkers is indexed by (int)value - 1, so every ParkHubMarker in the scene must carry a
	/// type other than None, and new values must keep NameMarkers in the same order.
	/// </summary>
	public enum ParkHubMarkers { None, MainPark, ScenarioPark, WaterPark, ScenarioEventPark};

	/// <summary>
	/// Localization keys, one per non-None marker type, in enum order: MainPark maps to 0,
	/// ScenarioPark to 1, WaterPark to 2, ScenarioEventPark to 3.
	/// </summary>
	private static readonly string[] NameMarkers = new string[]
	{
		"view__scenario__park_hub__endless_park",
		"view__scenario__park_hub__scenario",
		"view__scenario__park_hub__water_park",
		"view__scenario__coming_soon"
	};

	private List<ParkHubIconMarker> parkHubIconMarkers;
	private List<ScenarioMapIconMarker> parkHubScenarioMapIconMarkers;
	private List<ParkHubScenarioNameBanner> parkHubScenarioNameBanners;
	private bool hasUpdatedPositions;
	/// <summary>
	/// Scenario index whose bubble was opened through OpenIconMarkerBubbles(int), or -1 when none
	/// is recorded.
	/// </summary>
	private int currentlyOpenedScenarioIconMarker = -1;

	private ParkHubMarker[] parkHubMarkers;

	public void Initialize(GameObject viewGameObject)
	{
		currentlyOpenedScenarioIconMarker = -1;

		parkHubIconMarkers = new List<ParkHubIconMarker>();
		parkHubScenarioMapIconMarkers = new List<ScenarioMapIconMarker>();
		parkHubScenarioNameBanners = new List<ParkHubScenarioNameBanner>();

		parkHubIconMarkersParent = new GameObject();
		parkHubScenarioIconMarkersParent = new GameObject();

		parkHubIconMarkersParent.transform.SetParent(viewGameObject.transform, false);
		parkHubScenarioIconMarkersParent.transform.SetParent(viewGameObject.transform, false);

		// Scene order is not relied on; later lookups go by MarkerType rather than by position in
		// this array.
		parkHubMarkers = Object.FindObjectsOfType<ParkHubMarker>();

		GameObject nameBanner = null;
		string nameBannerId = string.Empty;

		for (int i = 0, count = parkHubMarkers.Length; i < count; i++)
		{
			nameBanner = Object.Instantiate(Resources.Load<GameObject>(NameMarkerPath));
			// Example: a WaterPark marker has value 3, so the key is read from index 2.
			nameBannerId = NameMarkers[(int)parkHubMarkers[i].markerType - 1];
			nameBanner.GetComponent<ParkHubNameBanner>().InitializeBanner(nameBannerId, parkHubMarkers[i].transform.position,
				parkHubMarkers[i].markerType == ParkHubIconMarkersManager.ParkHubMarkers.ScenarioPark);
			nameBanner.transform.SetParent(parkHubIconMarkersParent.transform, false);
			// Cleared so the null check below only sees an icon marker made for this entry;
			// MainPark and ScenarioEventPark get a banner only.
			nameBanner = null;

			if (parkHubMarkers[i].markerType == ParkHubMarkers.ScenarioPark)
			{
				nameBanner = Object.Instantiate(Resources.Load<GameObject>(ScenarioMarkerPath));
			}
			else if (parkHubMarkers[i].markerType == ParkHubMarkers.WaterPark)
			{
				nameBanner = Object.Instantiate(Resources.Load<GameObject>(WaterParkMarkerPath));
			}

			if (nameBanner != null)
			{
				ParkHubIconMarker mapIconMarker = nameBanner.GetComponent<ParkHubIconMarker>();
				mapIconMarker.Initialize(parkHubMarkers[i].markerType, parkHubMarkers[i].transform.position);
				nameBanner.transform.SetParent(parkHubIconMarkersParent.transform, false);
				parkHubIconMarkers.Add(mapIconMarker);
			}
		}


		// Every map marker gets an icon marker, locked or not, so the index in
		// parkHubScenarioMapIconMarkers equals the scenario index that GetScenarioMapIconMarker
		// expects. Name banners are added in ascending index order with no gaps, which
		// OnScenarioClaimed relies on.
		for (int i = 0, count = ParkHubManager.Instance.ScenarioMapMarkers.Count; i < count; i++)
		{
			ParkHubScenarioMapMarker scenarioMarker = ParkHubManager.Instance.ScenarioMapMarkers[i];
			// Example: with 5 scenarios, 3 unlocked and 6 map markers, banners are made for
			// indices 0 to 2 and icon markers for 0 to 5.
			if (ScenarioManager.Instance.Scenarios.Count > i && Account.Instance.UnlockedScenariosNumber > i)
			{
				nameBanner = Object.Instantiate(Resources.Load<GameObject>(ScenariosNameMarkerPath));
				nameBannerId = ScenarioManager.Instance.Scenarios[i].LocNameID;
				ParkHubScenarioNameBanner parkHubScenarioNameBanner = nameBanner.GetComponent<ParkHubScenarioNameBanner>();
				parkHubScenarioNameBanner.InitializeBanner(nameBannerId, scenarioMarker.transform.position, i);
				parkHubScenarioNameBanner.SetMedalState((Scenario.ScenarioGoalTier)Account.Instance.ScenarioResults[i]);
				// A negative result means the scenario is not completed yet, so it gets the other
				// banner colour.
				parkHubScenarioNameBanner.SetBannerColor(Account.Instance.ScenarioResults[i] >= 0);
				nameBanner.transform.SetParent(parkHubScenarioIconMarkersParent.transform, false);
				parkHubScenarioNameBanners.Add(parkHubScenarioNameBanner);
			}

			nameBanner = Object.Instantiate(Resources.Load<GameObject>(ScenarioMapMarkerPath));
			ScenarioMapIconMarker mapIconMarker = nameBanner.GetComponent<ScenarioMapIconMarker>();
			mapIconMarker.Initialize(i, scenarioMarker.transform.position);
			nameBanner.transform.SetParent(parkHubScenarioIconMarkersParent.transform, false);
			parkHubScenarioMapIconMarkers.Add(mapIconMarker);
		}

		// Kept hidden until the camera reaches the scenario map.
		parkHubScenarioIconMarkersParent.SetActive(false);

		hasUpdatedPositions = false;
		ScenarioManager.Instance.OnScenarioClaimed += OnScenarioClaimed;
	}

	/// <summary>
	/// Destroying the two parents also destroys every banner and marker created under them.
	/// </summary>
	public void Dispose()
	{
		ScenarioManager.Instance.OnScenarioClaimed -= OnScenarioClaimed;
		parkHubIconMarkers = null;
		parkHubScenarioMapIconMarkers = null;
		parkHubScenarioNameBanners = null;
		Object.Destroy(parkHubIconMarkersParent);
		parkHubIconMarkersParent = null;
		Object.Destroy(parkHubScenarioIconMarkersParent);
		parkHubScenarioIconMarkersParent = null;
		instance = null;
	}

	public void OpenIconMarkerBubbles(ParkHubMarkers markerType)
	{
		// Has no effect while the hub markers are hidden.
		if (!parkHubIconMarkersParent.activeSelf)
		{
			return;
		}

		ParkHubIconMarker parkHubIconMarker = GetParkHubIconMarker(markerType);
		if (parkHubIconMarker != null)
		{
			parkHubIconMarker.OpenMarkerBubble();
		}
	}

	public void OpenIconMarkerBubbles(int scenarioId)
	{
		if (!parkHubScenarioIconMarkersParent.activeSelf)
		{
			return;
		}

		// Closes the previous bubble first, so only one scenario bubble opened this way is shown
		// at a time.
		CloseScenarioIconMarkerBubbles();
		ScenarioMapIconMarker scenarioMapIconMarker = GetScenarioMapIconMarker(scenarioId);
		if (scenarioMapIconMarker != null)
		{
			scenarioMapIconMarker.OpenMarkerBubble();
			currentlyOpenedScenarioIconMarker = scenarioId;
		}
	}

	public void CloseIconMarkerBubbles(ParkHubMarkers markerType = ParkHubMarkers.None)
	{
		if (markerType != ParkHubMarkers.None)
		{
			ParkHubIconMarker parkHubIconMarker = GetParkHubIconMarker(markerType);
			if (parkHubIconMarker != null)
			{
				parkHubIconMarker.CloseMarkerBubble();
			}
		}
		else
		{
			foreach (var mapIconMarker in parkHubIconMarkers)
			{
				mapIconMarker.CloseMarkerBubble();
			}
		}
	}

	/// <summary>
	/// Closes only the recorded marker when there is one, otherwise every scenario marker, and
	/// always clears the record.
	/// </summary>
	public void CloseScenarioIconMarkerBubbles()
	{
		if (currentlyOpenedScenarioIconMarker < 0)
		{
			foreach (var parkHubScenarioMapIconMarker in parkHubScenarioMapIconMarkers)
			{
				parkHubScenarioMapIconMarker.CloseMarkerBubble();
			}
		}
		else
		{
			ScenarioMapIconMarker scenarioMapIconMarker = GetScenarioMapIconMarker(currentlyOpenedScenarioIconMarker);
			if (scenarioMapIconMarker != null)
			{
				scenarioMapIconMarker.CloseMarkerBubble();
			}
		}

		currentlyOpenedScenarioIconMarker = -1;
	}

	public void UpdateParkHubIconMarkersState(ParkHubMarkers type = ParkHubMarkers.None)
	{
		if (type != ParkHubMarkers.None)
		{
			ParkHubIconMarker parkHubIconMarker = GetParkHubIconMarker(type);
			if (parkHubIconMarker != null)
			{
				parkHubIconMarker.UpdateIconMakerToUse();
			}
		}
		else
		{
			foreach (var mapIconMarker in parkHubIconMarkers)
			{
				mapIconMarker.UpdateIconMakerToUse();
			}
		}
	}

	public void UpdateParkHubScenarioIconMarkersState(int scenarioId = -1)
	{
		if (scenarioId < 0)
		{
			foreach (var parkHubScenarioMapIconMarker in parkHubScenarioMapIconMarkers)
			{
				parkHubScenarioMapIconMarker.UpdateIconMakerToUse();
			}
		}
		else
		{
			ScenarioMapIconMarker scenarioMapIconMarker = GetScenarioMapIconMarker(scenarioId);
			if (scenarioMapIconMarker != null)
			{
				scenarioMapIconMarker.UpdateIconMakerToUse();
			}
		}
	}

	/// <summary>
	/// Returns the first match, or null when there is none. Because only ScenarioPark and WaterPark
	/// get icon markers, MainPark and ScenarioEventPark always return null.
	/// </summary>
	public ParkHubIconMarker GetParkHubIconMarker(ParkHubMarkers markerType)
	{
		foreach (var iconMarker in parkHubIconMarkers)
		{
			if (iconMarker.MarkerType == markerType)
			{
				return iconMarker;
			}
		}

		return null;
	}

	public ScenarioMapIconMarker GetScenarioMapIconMarker(int scenarioId)
	{
		// Expects a non-negative id. Ids past the end of the list return null.
		if (parkHubScenarioMapIconMarkers.Count > scenarioId)
		{
			return parkHubScenarioMapIconMarkers[scenarioId];
		}

		return null;
	}

	/// <summary>
	/// Adds banners only for scenarios that have become unlocked since the last pass. For example,
	/// with banners 0 and 1 built and UnlockedScenariosNumber now 3, only i = 2 passes Count - 1
	/// &lt; i. Existing banners keep their medal state.
	/// </summary>
	private void OnScenarioClaimed()
	{
		GameObject scenarioBanner = null;
		string nameBannerId = string.Empty;

		for (int i = 0, count = ParkHubManager.Instance.ScenarioMapMarkers.Count; i < count; i++)
		{
			ParkHubScenarioMapMarker scenarioMarker = ParkHubManager.Instance.ScenarioMapMarkers[i];

			if (ScenarioManager.Instance.Scenarios.Count > i && Account.Instance.UnlockedScenariosNumber > i &&
				parkHubScenarioNameBanners.Count - 1 < i)
			{
				scenarioBanner = Object.Instantiate(Resources.Load<GameObject>(ScenariosNameMarkerPath));
				nameBannerId = ScenarioManager.Instance.Scenarios[i].LocNameID;
				ParkHubScenarioNameBanner parkHubScenarioNameBanner = scenarioBanner.GetComponent<ParkHubScenarioNameBanner>();
				parkHubScenarioNameBanner.InitializeBanner(nameBannerId, scenarioMarker.transform.position, i);
				parkHubScenarioNameBanner.SetMedalState((Scenario.ScenarioGoalTier)Account.Instance.ScenarioResults[i]);
				parkHubScenarioNameBanner.SetBannerColor(Account.Instance.ScenarioResults[i] >= 0);
				scenarioBanner.transform.SetParent(parkHubScenarioIconMarkersParent.transform, false);
				parkHubScenarioNameBanners.Add(parkHubScenarioNameBanner);
			}
		}
	}
}
