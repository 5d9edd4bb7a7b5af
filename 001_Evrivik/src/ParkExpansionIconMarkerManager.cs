/*
 * Lazily created singleton that owns the park expansion markers, keyed by ParkExpansionID, under
 * one parent GameObject. It instantiates a marker prefab from Resources for each expansion, passes
 * level changes on to every marker, and keeps at most one buy bubble open, tracked by
 * currentlyOpenedIconMarker, where -1 means none. Game state and UI events show or hide the whole
 * parent. The first switch to the normal or heatmap-exit state after construction or ParkExited
 * forces every marker to reposition once. Dispose unregisters events, destroys the parent and
 * clears the static instance, so the next Instance access builds a new manager.
 */
using DG.Tweening;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParkExpansionIconMarkerManager : IEventObserver
{
	private const string PARK_EXPANSION_MARKER_PATH = "Billboards/ParkExpansionIconMarkerUI";

	private GameObject parkExpansionIconMarkersParent;

	private Dictionary<int, ParkExpansionIconMarker> parkExpansionIconMarkerDictionary;

	/// <summary>
	/// ID of the marker whose buy bubble is open, or -1.
	/// </summary>
	private int currentlyOpenedIconMarker;

	private readonly Type[] eventsToListen = new Type[2]
	{
		typeof(GameStateEvent),
		typeof(UIEvent)
	};

	private static ParkExpansionIconMarkerManager instance;

	private bool hasUpdatedPositions;

	/// <summary>
	/// The first access builds the manager, which also creates the parent GameObject and registers
	/// for events. IsActive checks for it without creating one.
	/// </summary>
	public static ParkExpansionIconMarkerManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ParkExpansionIconMarkerManager();
			}
			return instance;
		}
	}

	private ParkExpansionIconMarkerManager()
	{
		currentlyOpenedIconMarker = -1;
		parkExpansionIconMarkerDictionary = new Dictionary<int, ParkExpansionIconMarker>();
		parkExpansionIconMarkersParent = new GameObject("ParkExpansionIconMarkersParent");
		EventSystem.Register(this, eventsToListen);
		hasUpdatedPositions = false;
	}

	public static bool IsActive()
	{
		return instance != null;
	}

	public void Dispose()
	{
		EventSystem.Unregister(this, eventsToListen);
		parkExpansionIconMarkerDictionary = null;
		parkExpansionIconMarkerDictionary = null;
		UnityEngine.Object.Destroy(parkExpansionIconMarkersParent);
		parkExpansionIconMarkersParent = null;
		instance = null;
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is GameStateEvent)
		{
			switch ((GameStateEvent)gameEvent)
			{
			case GameStateEvent.NormalGameState:
			case GameStateEvent.QuitHeatmapsState:
				// Runs once until ParkExited clears the flag; force makes each marker move even
				// when it is off screen.
				if (!hasUpdatedPositions)
				{
					hasUpdatedPositions = true;
					Dictionary<int, ParkExpansionIconMarker>.ValueCollection values2 = parkExpansionIconMarkerDictionary.Values;
					foreach (ParkExpansionIconMarker item in values2)
					{
						item.UpdatePosition(force: true);
					}
				}
				parkExpansionIconMarkersParent.SetActive(value: true);
				break;
			case GameStateEvent.CleanUIGameState:
			case GameStateEvent.EntityBuildingState:
			case GameStateEvent.TerraformEditorState:
			case GameStateEvent.CoasterBuildingState:
			case GameStateEvent.HeatmapsState:
				HideAllMarkers();
				break;
			case GameStateEvent.ParkExited:
				hasUpdatedPositions = false;
				break;
			}
		}
		else if (gameEvent is UIEvent)
		{
			switch ((UIEvent)gameEvent)
			{
			// A level change can clear TooLowLevel, so every marker picks its state again.
			case UIEvent.SetLevelEvent:
			case UIEvent.AddLevelEvent:
				UpdateAllParkExpansionIconMarkerBubbles();
				break;
			case UIEvent.BuildButtonPressed:
				HideAllMarkers();
				break;
			}
		}
	}

	/// <summary>
	/// Duplicate IDs are ignored, so a second call for the same expansion keeps the existing
	/// marker. Initialize runs before parenting, and worldPositionStays false keeps the prefab's
	/// local transform values.
	/// </summary>
	public void AddParkExpansionIconMarker(ParkExpansion parkExpansion)
	{
		int parkExpansionID = parkExpansion.ParkExpansionID;
		if (!parkExpansionIconMarkerDictionary.ContainsKey(parkExpansionID))
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(PARK_EXPANSION_MARKER_PATH));
			ParkExpansionIconMarker component = gameObject.GetComponent<ParkExpansionIconMarker>();
			component.Initialize(parkExpansion);
			parkExpansionIconMarkerDictionary[parkExpansionID] = component;
			gameObject.transform.SetParent(parkExpansionIconMarkersParent.transform, worldPositionStays: false);
		}
	}

	public void RemoveParkExpansionIconMarker(ParkExpansion parkExpansion)
	{
		int parkExpansionID = parkExpansion.ParkExpansionID;
		// IDs with no marker do nothing.
		if (parkExpansionIconMarkerDictionary.TryGetValue(parkExpansionID, out ParkExpansionIconMarker value))
		{
			value.Dispose();
			parkExpansionIconMarkerDictionary.Remove(parkExpansionID);
		}
	}

	public void UpdateAllParkExpansionIconMarkerBubbles()
	{
		Dictionary<int, ParkExpansionIconMarker>.ValueCollection values = parkExpansionIconMarkerDictionary.Values;
		foreach (ParkExpansionIconMarker item in values)
		{
			item.UpdateIconMakerToUse();
		}
	}

	/// <summary>
	/// Closes the previous bubble first so that only one stays open. The ID must already have a
	/// marker, because indexing an absent key throws KeyNotFoundException.
	/// </summary>
	public void OpenIconMarkerBubbles(int parkExpansionID)
	{
		CloseCurrentlyOpenedIconMarker();
		if (parkExpansionIconMarkerDictionary[parkExpansionID] != null)
		{
			parkExpansionIconMarkerDictionary[parkExpansionID].ShowBuyLandBubble();
			currentlyOpenedIconMarker = parkExpansionID;
		}
	}

	public ParkExpansionIconMarker GetIconMarkerFromID(int parkExpansionID)
	{
		if (parkExpansionIconMarkerDictionary.ContainsKey(parkExpansionID))
		{
			return parkExpansionIconMarkerDictionary[parkExpansionID];
		}
		return null;
	}

	public void CloseCurrentlyOpenedIconMarker()
	{
		// With -1 or a removed ID the lookup fails, and only the reset to -1 happens.
		if (parkExpansionIconMarkerDictionary.TryGetValue(currentlyOpenedIconMarker, out ParkExpansionIconMarker value))
		{
			value.CloseBuyLandBubble();
		}
		currentlyOpenedIconMarker = -1;
	}

	/// <summary>
	/// Closes the open bubble before deactivating the parent, so no bubble stays marked as open
	/// while hidden.
	/// </summary>
	public void HideAllMarkers()
	{
		CloseCurrentlyOpenedIconMarker();
		parkExpansionIconMarkersParent.SetActive(value: false);
	}

	/// <summary>
	/// Moves the parent under the given view object and shows it;
	/// OnParkEntitiesIconMarkersViewClosed moves it back to the scene root and hides it.
	/// </summary>
	public void OnParkEntitiesIconMarkersViewOpened(GameObject viewGameObject)
	{
		parkExpansionIconMarkersParent.transform.SetParent(viewGameObject.transform, worldPositionStays: false);
		parkExpansionIconMarkersParent.SetActive(value: true);
	}

	public void OnParkEntitiesIconMarkersViewClosed()
	{
		parkExpansionIconMarkersParent.transform.SetParent(null, worldPositionStays: false);
		parkExpansionIconMarkersParent.SetActive(value: false);
	}
}
