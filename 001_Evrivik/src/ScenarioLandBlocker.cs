/*
 * Places blocking props over rectangles of park tiles and tints them to match the active view.
 * InitializeDatabase loads the rectangles into a static list. InstantiateLandBlockers then spawns
 * a prefab for each entry, positions it and locks every covered tile. HandleEvent tints all
 * spawned blockers when the heatmap, coaster building or park editor state begins and resets them
 * when that state ends. Tinting needs the list that InstantiateLandBlockers creates.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Views;

[System.Serializable]
public class ScenarioLandBlockerData
{
	/// <summary>
	/// The name is appended to Environment/ for Resources.Load, and the four indices bound an
	/// inclusive tile rectangle.
	/// </summary>
	public string landBlockerName;
	public int bottomLeftXIndex;
	public int bottomLeftYIndex;
	public int topRightXIndex;
	public int topRightYIndex;
}

public class ScenarioLandBlocker : IEventObserver
{
	/// <summary>
	/// The list is static, so one loaded table is shared by all instances.
	/// </summary>
	[System.NonSerialized]
	public static List<ScenarioLandBlockerData> landBlockerDatabase;

	private static readonly string ScenarioLandBlockerTable = "ScenarioLandBlocker";
	private static readonly string SCENARIO_LAND_BLOCKER_PATH = "Environment/";

	List<GameObject> landBlockers;
	private MaterialPropertyBlock materialPropertyBlockLandBlockers = null;

	public void RegisterListeners()
	{
		EventSystem.Register (this, typeof(GameStateEvent));
	}

	public void UnregisterListeners()
	{
		EventSystem.Unregister (this, typeof(GameStateEvent));
	}

	public void InitializeDatabase()
	{
		landBlockerDatabase = GameDataManager.GetListFromDatabase<ScenarioLandBlockerData>(ScenarioLandBlockerTable, true, GameStatus.MainPark);
	}

	public void InstantiateLandBlockers()
	{
		landBlockers = new List<GameObject>();
		World mainWorld = ParkManager.currentParkManager.GetWorld();
        GameObject landBlocker;
        ScenarioLandBlockerData landBlockerData;

		for (int i = 0, count = landBlockerDatabase.Count; i < count; i++)
        {
			landBlockerData = landBlockerDatabase[i];
			string SCENARIO_LAND_BLOCKER = SCENARIO_LAND_BLOCKER_PATH + landBlockerDatabase[i].landBlockerName;
            landBlocker = (GameObject)GameObject.Instantiate(Resources.Load(SCENARIO_LAND_BLOCKER));
            landBlocker.gameObject.transform.position =  World.GetPositionOnWorld(landBlockerData.bottomLeftXIndex, landBlockerData.bottomLeftYIndex, landBlockerData.topRightXIndex, landBlockerData.topRightYIndex);
			// Both bounds are inclusive, so (2,3) to (4,3) locks three tiles; a top-right corner
			// below the bottom-left corner locks none.
			for (int x = landBlockerData.bottomLeftXIndex; x <= landBlockerData.topRightXIndex; x++) 
			{
				for (int y = landBlockerData.bottomLeftYIndex; y <= landBlockerData.topRightYIndex; y++)
				{
					mainWorld[x,y].Lock();
				}
			}

			// Add the instantiated land blocker into the land blockers list
			this.landBlockers.Add(landBlocker);
		}
	}

	public void TintLandBlockers(Color tintColor)
	{
		SetTintColorAndLevel(tintColor, 0f);
	}

	/// <summary>
	/// The property block is created on first use and then reused: level 0 with a view colour
	/// tints, and level 1 with white resets.
	/// </summary>
	private void SetTintColorAndLevel(Color colorToTint, float level)
	{
		if (materialPropertyBlockLandBlockers == null) 
		{      
			materialPropertyBlockLandBlockers = new MaterialPropertyBlock();
		}

		materialPropertyBlockLandBlockers.SetFloat (Park.TogglePropertyID, level);
		materialPropertyBlockLandBlockers.SetColor (Park.ColorPropertyID, colorToTint);

		// Every mesh renderer under each blocker gets the same block, and the renderers are
		// fetched again on each call.
		for (int i = 0; i < landBlockers.Count; i++)
		{
			MeshRenderer[] meshRenderers = landBlockers[i].GetComponentsInChildren<MeshRenderer> ();
			for (int j = 0; j < meshRenderers.Length; j++) 
			{
				meshRenderers [j].SetPropertyBlock (materialPropertyBlockLandBlockers);
			}
		}
	}

	public void RemoveLandBlockerTint()
	{
		SetTintColorAndLevel(Color.white, 1.0f);
	}

	public void HandleEvent (System.IComparable gameEvent, object data)
	{
		// Each entered state tints with its view's colour, and its quit state removes the tint;
		// other values are ignored.
		if (gameEvent is GameStateEvent) 
		{
			switch ((GameStateEvent)gameEvent) {
			case GameStateEvent.HeatmapsState:
				Color tintColor = HeatmapsView.GetViewTintingColor();
				TintLandBlockers(tintColor);
				break;

			case GameStateEvent.QuitHeatmapsState:
				RemoveLandBlockerTint();
				break;

			case GameStateEvent.CoasterBuildingState:
				tintColor = CoasterBuildingView.GetViewTintingColor ();
				TintLandBlockers (tintColor);
				break;

			case GameStateEvent.QuitCoasterBuildingState:
				RemoveLandBlockerTint();
				break;

			case GameStateEvent.ParkEditorModeState:
				tintColor = EditModeHUDView.GetViewTintingColor ();
				TintLandBlockers (tintColor);
				break;

			case GameStateEvent.QuitParkEditorModeState:
				RemoveLandBlockerTint();
				break;
			}
		}
	}
}
