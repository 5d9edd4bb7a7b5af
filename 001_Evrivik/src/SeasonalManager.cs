/*
 * Keeps one lazily created instance that works out the active season, tracks the player's progress
 * on that season's cards, and loads the seasonal park or hub scene. The season string comes from
 * title data unless seasonal content is switched off for the session, the player is under the
 * minimum level, or neither the main park nor the park hub is being played. SeasonEnum parses that
 * string into FilterEnum and caches it. Initialize has to run before the level, bracket and boost
 * getters give useful values. Scene loads hook SceneManager.sceneLoaded, replace the previous
 * seasonal scene, then dispatch enable or disable events that HandleEvent passes on to the
 * material switcher.
 */
using Evrivik.RCTM.Seasonal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Evrivik.RCTM.Debugging;
using Copper.Utils;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Player;

public class SeasonalManager : IEventObserver
{
	private static readonly string SeasonalMaterialSwitcherResourcePath = "Environment/EnvironmentMaterialSwitcher";
	private static readonly string PARK = "Park";

	public delegate void OnSeasonalSceneLoaded();
	public OnSeasonalSceneLoaded onSeasonalSceneLoaded;

	/// <summary>
	/// Players below this level get no season; CanDisableSeason and LoadSeasonalPark both compare
	/// the player level against it.
	/// </summary>
	private const int MINIMAL_PLAYER_LEVEL_FOR_SEASON = 3;

	/// <summary>
	/// Summing the levels of the owned cards in this list gives currentSeasonalLevel.
	/// </summary>
	private List<BaseCardData> currentSeasonalItems = new List<BaseCardData>();
	/// <summary>
	/// Only DisableSeasonalForThisSession sets this to true, so it stays true until Dispose clears
	/// the instance and a new one is built.
	/// </summary>
	private bool forceDisableSeasonal = false;
	private const string SeasonalFXDisabledPref = "IsSeasonalFXDisabled";

	public const string SeasonAll = "All";

	private SeasonalMaterialSwitcher seasonalMaterialSwitcher;
	private SeasonalBoostData seasonalBoostData;
	private List<SeasonalBracketRewardsData> seasonalBracketRewards;
	private int currentSeasonalLevel;
	/// <summary>
	/// Ranges from 0 up to the number of thresholds in upgradeCountBracket; see
	/// RefreshSeasonalItemsAmount.
	/// </summary>
	private int currentBoostBracket;
	private bool seasonalSceneLoaded = false;
	private string seasonalSceneName;
	private Account accountInstance;
	/// <summary>
	/// A default Scene reports isLoaded as false, so the first seasonal load skips the unload step.
	/// </summary>
	private Scene sceneSeasonal;
	private PostProcessingBehaviour postProcessingBehaviour;

	public bool ShouldShowSeasonalRedBadge;

	public int CurrentSeasonalLevel
	{
		get
		{
			return currentSeasonalLevel;
		}
	}

	public int CurrentBoostBracket
	{
		get
		{
			return currentBoostBracket;
		}
	}

	public SeasonalBoostData SeasonalBoostData
	{
		get
		{
			return seasonalBoostData;
		}
	}

	public List<SeasonalBracketRewardsData> SeasonalBracketRewards
	{
		get
		{
			return seasonalBracketRewards;
		}
	}

	private string Seasonal
	{
		get
		{
			// An empty string makes SeasonEnum report None and makes Initialize store an empty
			// CurrentSeason.
			if (CanDisableSeason())
				return string.Empty;

			return TitleDataManager.Instance.SeasonalValue;
		}
	}

	private FilterEnum seasonEnum;
	public FilterEnum SeasonEnum
	{
		get
		{
			// While seasonal is force-disabled this branch runs on every read, and the empty
			// Seasonal value returns None without touching the cached value. Parsing ignores case,
			// so "xmas" gives FilterEnum.Xmas, and a name that is not in the enum makes Enum.Parse
			// throw.
			if (seasonEnum == FilterEnum.None || forceDisableSeasonal)
			{
				var seasonalString = Seasonal;
				if (string.IsNullOrEmpty(seasonalString))
					return FilterEnum.None;

				seasonEnum = (FilterEnum)System.Enum.Parse (typeof(FilterEnum), seasonalString, true);
			}
			return seasonEnum;
		}
	}

	private bool CanDisableSeason()
	{
		return forceDisableSeasonal || Account.Instance.PlayerLevel < MINIMAL_PLAYER_LEVEL_FOR_SEASON || (!SystemManager.IsPlayingMainPark() && !SystemManager.IsInParkHub());
	}

	public bool IsSeasonalFXDisabled
	{
		get
		{
			return PlayerPrefsX.GetBool(SeasonalFXDisabledPref);
		}
		set
		{
			// The preference is saved first because LoadSeasonalPark reads it back to choose
			// between the seasonal park and the NONE park.
			PlayerPrefsX.SetBool(SeasonalFXDisabledPref, value);
			LoadSeasonalPark();
		}
	}

	public void DisableSeasonalForThisSession()
	{
		forceDisableSeasonal = true;
		ShouldShowSeasonalRedBadge = false;
		// This instance is registered for SeasonalEvent, so the dispatch comes back to HandleEvent
		// and turns the seasonal materials off.
		EventSystem.Dispatch<SeasonalEvent>(SeasonalEvent.DisableSeasonal);
	}

	#region Singleton

	private static SeasonalManager instance;

	public static SeasonalManager Instance
	{
		get
		{
			// Dispose nulls this field, so the next access builds a new instance and registers it
			// for events again.
			if (instance == null)
				instance = new SeasonalManager();

			return instance;
		}
	}

	public SeasonalManager()
	{
		// The GameStateEvent registration is one-shot: HandleEvent drops it after the first
		// ParkBeingEntered.
		EventSystem.Register(this, new System.Type[] { typeof(SeasonalEvent), 
			typeof(GameStateEvent), typeof(Evrivik.RCTM.UI.UIEvent), typeof(LandmarksEvents) });

		var seasonalMaterialSwitcherResource = Resources.Load(SeasonalMaterialSwitcherResourcePath) as GameObject;
		if (seasonalMaterialSwitcherResource != null)
			seasonalMaterialSwitcher = seasonalMaterialSwitcherResource.GetComponent<SeasonalMaterialSwitcher>();
		else
			DebugTools.LogError("SeasonalManager - Error loading seasonal material switcher!! Seasonal visuals won't work.");
	}

	#endregion

	#region Constructor and Destructor

	/// <summary>
	/// CurrentSeason and the red badge take the season before the card list is fetched. The bracket
	/// is only recomputed when the season has cards, so with no season it keeps its previous value.
	/// </summary>
	public void Initialize()
	{
		accountInstance = Account.Instance;
		accountInstance.CurrentSeason = Seasonal;
		ShouldShowSeasonalRedBadge = (SeasonEnum != FilterEnum.None);
		seasonalBoostData = GameDataManager.GetInstanceFromDatabase<SeasonalBoostData>("SeasonalBoost", GameStatus.MainPark);
		seasonalBracketRewards = GameDataManager.GetListFromDatabase<SeasonalBracketRewardsData>("SeasonalBracketRewards", true, GameStatus.MainPark);
		currentSeasonalItems = CardDatabase.GetCardsBySeason(SeasonEnum);
		if (currentSeasonalItems != null && currentSeasonalItems.Count > 0)
		{
			RefreshSeasonalItemsAmount();
		}
	}

	public void Dispose()
	{
		EventSystem.Unregister(this, new System.Type[] { typeof(SeasonalEvent), typeof(Evrivik.RCTM.UI.UIEvent), typeof(LandmarksEvents) });

		seasonalMaterialSwitcher = null;
		instance = null;
	}

	#endregion

	#region IEventObserver
	public void HandleEvent(System.IComparable gameEvent, object data)
	{
		// If the switcher is missing, a SeasonalEvent fails this test, matches none of the later
		// branches, and is ignored.
		if ((gameEvent is SeasonalEvent) && seasonalMaterialSwitcher != null)
		{
			switch ((SeasonalEvent)gameEvent)
			{
			case SeasonalEvent.DisableSeasonal:
				seasonalMaterialSwitcher.DisableSeasonal();
				break;
			case SeasonalEvent.EnableSeasonal:
				seasonalMaterialSwitcher.EnableSeasonal();
				break;
			}
		}
		else if (gameEvent is GameStateEvent && (GameStateEvent)gameEvent == GameStateEvent.ParkBeingEntered)
		{
			if(seasonalMaterialSwitcher != null)
				seasonalMaterialSwitcher.EnableSeasonal();
			
			EventSystem.Unregister(this, new System.Type[] { typeof(GameStateEvent) });
		}
		else if (gameEvent is Evrivik.RCTM.UI.UIEvent)
		{
			switch ((Evrivik.RCTM.UI.UIEvent)gameEvent)
			{
				// These flows can change which seasonal cards are owned or what level they are, so
				// the level and bracket are recomputed.
				case Evrivik.RCTM.UI.UIEvent.OpenPackEnded:
				case Evrivik.RCTM.UI.UIEvent.PurchaseRecapEnded:
				case Evrivik.RCTM.UI.UIEvent.CardUpgradeEnded:
				case Evrivik.RCTM.UI.UIEvent.OpenTradingFairPackEnded:
					if (currentSeasonalItems != null && currentSeasonalItems.Count > 0)
						RefreshSeasonalItemsAmount();
					break;
			}
		}
		else if (gameEvent is LandmarksEvents)
		{
			if ((LandmarksEvents)gameEvent == LandmarksEvents.OnMallCardGiven)
			{
				if (currentSeasonalItems != null && currentSeasonalItems.Count > 0)
					RefreshSeasonalItemsAmount();
				
			}
		}
	}
	#endregion

	public void ApplySeasonalSpecificMaterialChanges()
	{
		if(seasonalMaterialSwitcher != null)
			seasonalMaterialSwitcher.EnableSeasonalForSpecificMaterialOnly();
	}

	#region Material Registration

	public void RegisterSeasonalMaterial(SeasonalMaterial seasonalMaterial)
	{
		if(seasonalMaterialSwitcher != null && seasonalMaterial != null)
			seasonalMaterialSwitcher.RegisterSeasonalMaterial(seasonalMaterial);
	}

	public void RegisterSeasonalSpecificMaterial(SeasonalSpecificMaterial seasonalSpecificMaterial)
	{
		if(seasonalMaterialSwitcher != null && seasonalSpecificMaterial != null)
			seasonalMaterialSwitcher.RegisterSeasonalSpecificMaterial(seasonalSpecificMaterial);
	}

	public void UnregisterSeasonalSpecificMaterial(SeasonalSpecificMaterial seasonalSpecificMaterial)
	{
		if(seasonalMaterialSwitcher != null && seasonalSpecificMaterial != null)
			seasonalMaterialSwitcher.UnregisterSeasonalSpecificMaterial(seasonalSpecificMaterial);
	}

	public void RegisterSeasonalGroundMaterial(SeasonalGroundMaterial seasonalGroundMaterial)
	{
		if(seasonalMaterialSwitcher != null && seasonalGroundMaterial != null)
			seasonalMaterialSwitcher.RegisterSeasonalGroundMaterial(seasonalGroundMaterial);
	}

	public void UnregisterSeasonalGroundMaterial(SeasonalGroundMaterial seasonalGroundMaterial)
	{
		if(seasonalMaterialSwitcher != null && seasonalGroundMaterial != null)
			seasonalMaterialSwitcher.UnregisterSeasonalGroundMaterial(seasonalGroundMaterial);
	}

	#endregion

	#region Seasonal Levels

	/// <summary>
	/// Needs Initialize to have run, because it reads seasonalBoostData and currentSeasonalItems.
	/// With thresholds [10, 25, 50], a level of 0 gives bracket 0, 30 gives bracket 2 (30 &lt; 50
	/// and 30 &gt;= 25), and 60 gives bracket 3 through the last-threshold check. If no branch
	/// matches, for example when the threshold array is empty, currentBoostBracket keeps its old
	/// value.
	/// </summary>
	public void RefreshSeasonalItemsAmount()
	{
		currentSeasonalLevel = 0;
		foreach (var item in currentSeasonalItems)
		{
			if (item.IsCardOwned())
				currentSeasonalLevel += item.GetLevel();
		}

		int counter = 0;
		var upgradeCountBracketLength = seasonalBoostData.upgradeCountBracket.Length;
		while (counter < upgradeCountBracketLength)
		{
			if (currentSeasonalLevel < seasonalBoostData.upgradeCountBracket[counter])
			{
				if (currentSeasonalLevel >= (counter == 0 ? 0 : seasonalBoostData.upgradeCountBracket[counter - 1]))
				{
					currentBoostBracket = counter;
					break;
				}
			}

			if (counter == seasonalBoostData.upgradeCountBracket.Length - 1 && (currentSeasonalLevel >= seasonalBoostData.upgradeCountBracket[counter]))
				currentBoostBracket = counter + 1;

			counter++;
		}
	}

	#endregion

	#region Load Seasonal Levels

	public bool IsSeasonalScene(string sceneName)
	{
		// The test ignores case and matches any name containing one of these season names,
		// including "NONE".
		return sceneName.ToUpper().Contains(FilterEnum.None.ToString().ToUpper())
			|| sceneName.ToUpper().Contains(FilterEnum.Xmas.ToString().ToUpper())
			|| sceneName.ToUpper().Contains(FilterEnum.Vltine.ToString().ToUpper())
			|| sceneName.ToUpper().Contains(FilterEnum.Easter.ToString().ToUpper())
			|| sceneName.ToUpper().Contains(FilterEnum.Summer.ToString().ToUpper())
			|| sceneName.ToUpper().Contains(FilterEnum.Barbie.ToString().ToUpper())
			|| sceneName.ToUpper().Contains(FilterEnum.Hlwn.ToString().ToUpper());
	}

	public void LoadSeasonalParkHub()
	{
		seasonalSceneLoaded = false;
		// For Xmas this builds "ParkHub_XMAS". The name is stored so OnSeasonalSceneLoadCompleted
		// can tell this load apart from other scene loads.
		seasonalSceneName = new StringBuilder("ParkHub_").Append(SeasonEnum.ToString().ToUpper()).ToString();
		SceneManager.sceneLoaded += OnSeasonalSceneLoadCompleted;
		SceneManager.LoadSceneAsync(seasonalSceneName, LoadSceneMode.Additive);
	}

	public void LoadSeasonalPark()
	{
		seasonalSceneLoaded = false;
		// The FX preference and the level check choose the "Park_NONE" scene. A season of None
		// also gives that name through the else branch.
		if (IsSeasonalFXDisabled || Account.Instance.PlayerLevel < MINIMAL_PLAYER_LEVEL_FOR_SEASON)
			seasonalSceneName = new StringBuilder("Park_").Append(FilterEnum.None.ToString().ToUpper()).ToString();
		else
			seasonalSceneName = new StringBuilder("Park_").Append(SeasonEnum.ToString().ToUpper()).ToString();
		// SetupNewScene removes this handler after the scene is set up, so each load adds it once.
		SceneManager.sceneLoaded += OnSeasonalSceneLoadCompleted;
		SceneManager.LoadSceneAsync(seasonalSceneName, LoadSceneMode.Additive);
	}

	/// <summary>
	/// Waits for the previously kept seasonal scene to finish unloading, then records the new scene
	/// and calls back. If no scene is loaded, it ends without calling back.
	/// </summary>
	IEnumerator UnloadLastSeasonalScene(Scene scene, System.Action onSeasonalSceneUnloaded)
	{
		if (sceneSeasonal.isLoaded)
		{
			AsyncOperation asyncUnload = SceneManager.UnloadSceneAsync(sceneSeasonal);
			while (!asyncUnload.isDone)
				yield return null;

			// The new scene is recorded only after the unload finishes, so sceneSeasonal never
			// points at a scene that is still being replaced.
			sceneSeasonal = scene;

			onSeasonalSceneUnloaded();
		}
		yield break;
	}

	void OnSeasonalSceneUnloaded()
	{
		SetupNewScene();
	}

	void SetupNewScene()
	{
		//Set new post processing profile
		if (postProcessingBehaviour == null)
			postProcessingBehaviour = GameObject.FindObjectOfType<PostProcessingBehaviour>();

		// The profile is looked up under the scene name, for example
		// "PostProcessingProfiles/Park_XMAS".
		postProcessingBehaviour.profile = Resources.Load<PostProcessingProfile>(new StringBuilder("PostProcessingProfiles/").Append(seasonalSceneName).ToString());

		//Set new material switchers
		if (IsSeasonalFXDisabled)
			EventSystem.Dispatch(SeasonalEvent.DisableSeasonal);
		else
			EventSystem.Dispatch(SeasonalEvent.EnableSeasonal);
		
		seasonalSceneLoaded = true;

		// Unsubscribing here stops later scene loads from running this setup again.
		SceneManager.sceneLoaded -= OnSeasonalSceneLoadCompleted;

		if(onSeasonalSceneLoaded != null)
		{
			onSeasonalSceneLoaded();
		}
		else
		{
			// With no listener attached, the new scene is made active only when its name equals
			// PARK exactly.
			if(sceneSeasonal.name == PARK)
			{
				SceneManager.SetActiveScene(sceneSeasonal);
			}
		}
	}

	void OnSeasonalSceneLoadCompleted(Scene scene, LoadSceneMode loadSceneMode)
	{
		//We check if this is our seasonal scene
		if (scene.name == seasonalSceneName)
		{ 
			// if scene is loaded we need to unload it
			if (sceneSeasonal.isLoaded)
			{
				CoroutineRunner.RunCoroutine(UnloadLastSeasonalScene(scene, OnSeasonalSceneUnloaded));
			}  // if scene is not loaded, we just need to setup the new scene
			else
			{
				sceneSeasonal = scene;
				SetupNewScene();
			}
		}
	}
		
	#endregion

	#region Seasonal Getters

	/// <summary>
	/// Outside the main park no bracket counts as claimed.
	/// </summary>
	public int GetSeasonalClaimedBracket()
	{
		return (SystemManager.IsPlayingMainPark())
			? accountInstance.SeasonalClaimedBracket
			: 0;
	}

	public float GetCurrentSeasonalPeepsBoost()
	{
		if (seasonalBoostData == null || !SystemManager.IsPlayingMainPark())
			return 0f;
		
		// The boost scales with the claimed bracket, not with currentBoostBracket. For example, 5
		// percent per bracket with bracket 3 claimed gives 15, returned as 0.15.
		float globalBoost = seasonalBoostData.peepBoostPercentagePerBracket * accountInstance.SeasonalClaimedBracket;
		return globalBoost / 100f;
	}

	public float GetCurrentSeasonalCoinsBoost()
	{
		if (seasonalBoostData == null || !SystemManager.IsPlayingMainPark())
			return 0f;
		
		// This works the same way as the peeps boost: 4 percent per bracket with bracket 2 claimed
		// gives 8, returned as 0.08.
		float globalBoost = seasonalBoostData.revenueBoostPercentagePerBracket * accountInstance.SeasonalClaimedBracket;
		return globalBoost / 100f;
	}
	#endregion
}
