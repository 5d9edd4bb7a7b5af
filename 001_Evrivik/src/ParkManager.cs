/*
 * Loads, runs and tears down one park session: a static call creates a single park manager, which
 * checks the connection, starts the game databases and managers over several frames, loads the
 * park scene, and then rebuilds the park from its save data. Once the scene is up, the world,
 * editor, peep spawning, music and simulation are started in a fixed order while a loading view is
 * updated. Afterwards the manager reacts to editor, terrain, UI and game-state events by saving
 * the park or reloading it. Leaving a park disposes the per-park managers and the manager itself,
 * along with the static current park. The static fields hold the active manager and park and are
 * shared across every session.
 */
using System;
using UnityEngine;
using System.Collections;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Social;
using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Coverage;
using UnityEngine.SceneManagement;
using Evrivik.RCTM.MemoryManagement;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Scenario;

/// <summary>
/// At most one instance is live through currentParkManager, because CreateParkManager disposes the
/// previous one before building a new one.
/// </summary>
public class ParkManager : IEventObserver
{
	/// <summary>
	/// Set from outside through SetPark before loading, then read by Initialize; Dispose disposes
	/// it and clears it to null.
	/// </summary>
	public static Park currentPark = null;
	private World worldObject;
	private ParkEditor parkEditor;
	private GameDialog dialog;
	private WorldGround worldGround;
	public static ParkManager currentParkManager;
	public bool startTutorial = false;
	/// <summary>
	/// Static so that a reload request keeps blocking further ShouldReloadPark events across the
	/// manager being replaced; only the end of Initialize clears it.
	/// </summary>
	private static bool isReloading = false;
	/// <summary>
	/// True while a pack opening, purchase or gift recap, card upgrade or trading-fair pack is
	/// showing, so that a reload waits until it ends.
	/// </summary>
	private bool delayReload = false;
	private WaitForSeconds loadingWaitFor1Second = new WaitForSeconds(1.0f);
	/// <summary>
	/// Becomes true only after saved park entities have finished loading in Initialize; it stays
	/// false for a new park with no save.
	/// </summary>
	private bool loadedParkEntities = false;
	/// <summary>
	/// Checked at the very end of Initialize to show the asset-loading error dialog once loading is
	/// complete.
	/// </summary>
	public bool errorLoadingParkEntity = false;

	/// <summary>
	/// The event types this instance listens to; Register and Unregister use the same array so the
	/// two calls match.
	/// </summary>
	private Type[] eventTypes = new Type[] { typeof(ParkEditorEvent),
		typeof(GameStateEvent), typeof(UIEvent), typeof(TerraformEditorEvent) };

	/// <summary>
	/// World is built on top of the ground object, so the ground has to exist first.
	/// </summary>
	private ParkManager()
	{
		worldGround = new WorldGround();
		worldObject = new World(worldGround);
		delayReload = false;

		EventSystem.Register(this, eventTypes);
	}

	public ParkEditor GetCurrentParkEditor()
	{
		return parkEditor;
	}

	/// <summary>
	/// Disposing the old manager first unregisters it from events and releases its world, editor
	/// and the static park, so two managers never react to the same events.
	/// </summary>
	private static ParkManager CreateParkManager()
	{
		if (currentParkManager != null)
		{
			currentParkManager.Dispose();
			currentParkManager = null;
		}

		currentParkManager = new ParkManager();

		return currentParkManager;
	}

	/// <summary>
	/// A backup is taken before cleanup while the park state is still loaded; the hub scene then
	/// loads with a null scene argument.
	/// </summary>
	public void GoToParkHub()
	{
		SaveManager.BackupGameSave();

		PrepareToExitPark();
		SystemManager systemManager = SystemManager.Instance;
		systemManager.CurrentGameStatus = GameStatus.ParkHub;

		systemManager.RunLoadScene(null).RunCoroutine();
		EventSystem.Dispatch(LoadingEvents.PreparingParkHub);
	}

	/// <summary>
	/// The status is set before the manager is created because the loading steps that follow branch
	/// on whether the game is a main park, scenario or friend visit.
	/// </summary>
	public static void LoadPark(GameStatus parkType)
	{
		SystemManager.Instance.CurrentGameStatus = parkType;
		CreateParkManager();

		currentParkManager.OpenPark(parkType);
	}

	/// <summary>
	/// CleanCurrentPark with true keeps the card inventory and landmark markers, and then LoadPark
	/// builds a fresh manager for the main park.
	/// </summary>
	public void GoBackFromVisit()
	{
		QualitySettings.Instance.EndExperiment();
		EventSystem.Dispatch(GameStateEvent.ParkExited);
		CleanCurrentPark(true);
		LoadPark(GameStatus.MainPark);
	}
	public bool LoadedParkEntities
	{
		get
		{
			return loadedParkEntities;
		}
	}

	/// <summary>
	/// Runs in stages separated by single-frame yields so that loading is spread across frames.
	/// Card and player-level databases load before the inventory, wallet and managers that read
	/// them, and the scene load begins only at the end.
	/// </summary>
	private IEnumerator LoadSystemsAndWorld()
	{
		yield return null;

		PeepsThoughtsDisplayManager.Initialize();
		ScreenshotManager.Instance.InitializeDatabase();
		CardDatabase.InitializeDatabase();
		PeepsThoughtsDisplayManager.Instance.LoadLevelRequirementsFromCards();
		ParkDatabase.InitParkDatabase();
		LandmarkDatabase.InitializeDatabase();
		DoubleReward.LoadDatabase();
		MiniGamesDatabase.InitializeDatabase();
		CoasterDatabase.InitializeDatabase();
		CardPack.LoadCardPackDatabase();
		PlayerLevel.LoadPlayerLevelDatabase();
		PlayerLevel.LoadPlayerLevelRelatedDatabases();
		DefaultProfilesDistribution.Initialize();
		SimulationParameters.Initialize();

		yield return null;

		// Scenario data is loaded after the databases and before the inventory and simulation,
		// which come next.
		if (SystemManager.IsPlayingScenario())
		{
			ScenarioManager.Instance.LoadScenarioData(ScenarioManager.scenarioType);
		}

		CardInventory.Instance.Load();
		Wallet.Instance.Load();
		InAppPurchaseManager.Instance.RefreshVIPStatus();
		SimulationManager.Instance.Initialize();
		MiniGamesManager.Instance.Load();
		AchievementManager.Instance.Load();
		LandmarksManager.Instance.Load();
		BaseCoasterData.ComputeAllCoasterStats();

		yield return null;

		PlayerNotificationPopupManager.Instance.Initialize();

		// Social, mission, challenge and seasonal systems exist only in the main park, and
		// CleanCurrentPark disposes the main-park ones on the same condition.
		if (SystemManager.IsPlayingMainPark())
		{
			SocialInventoryManager.Instance.Initialize();
			MissionManager.Instance.Load();
			ChallengeManager.Instance.Initialize();
			SeasonalManager.Instance.Initialize();
		}

		if (SystemManager.IsPlayingScenario())
		{
			ScenarioResearchManager.Instance.Load();
			ScenarioManager.Instance.InitializeLandBlockerDatabase();
		}

		TutorialManager.Instance.Load();
		Shop.Instance.Initialize();
		yield return null;

		RewardVideosManager.Instance.Initialize();

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			HelpshiftHelper.Instance.Initialize();
		}

		// Initialize later waits until this resource manager reports that all fences are loaded.
		FenceResourceManager.InitializeInstance();

		if (SystemManager.IsPlayingMainPark())
		{
			LeaderboardsManager.Instance.Initialize();
			// Waits for the gift coroutine to finish before announcements initialize.
			yield return CustomGift.Instance.Initialize().RunCoroutine();
			AnnouncementManager.Instance.Initialize();
		}

		// Started as a separate coroutine, so this one ends without waiting for the scene to load.
		RunLoadWorld().RunCoroutine();
	}

	~ParkManager()
	{
	}

	/// <summary>
	/// Starts a loading-time experiment for the park kind; GoBackFromVisit ends it. Other statuses
	/// start none.
	/// </summary>
	private void OpenPark(GameStatus parkType)
	{
		switch (parkType)
		{
			case GameStatus.FriendParkVisit:
			case GameStatus.MainPark:
				{
					QualitySettings.Instance.BeginExperiment(QualitySettings.LOADING_TIME_EXPERIMENT);
					break;
				}

			case GameStatus.Scenario:
				{
					QualitySettings.Instance.BeginExperiment(QualitySettings.LOADING_SCENARIO_TIME_EXPERIMENT);
					break;
				}
		}
		InputSystem.EnableAllDispatch();

		// The whole load chain continues from this coroutine: connection check, then systems, then
		// scene, then Initialize.
		InternetConnectionCheck().RunCoroutine();
	}

	/// <summary>
	/// The visit experiment begins before cleanup, and LoadPark then starts the loading-time
	/// experiment for the friend visit.
	/// </summary>
	public void OpenFriendlyPark()
	{
		QualitySettings.Instance.BeginExperiment(QualitySettings.PARK_VISIT_EXPERIMENT);
		EventSystem.Dispatch(GameStateEvent.ParkExited);
		SocialPlatformsManager.Instance.ParkExited();
		CleanCurrentPark(true);
		InputSystem.EnableAllDispatch();
		LoadPark(GameStatus.FriendParkVisit);
	}

	public void ExitPark()
	{
		PrepareToExitPark();

		ViewManager.Instance.AddView(ViewEnum.ParkSelectionMenuView);
	}

	/// <summary>
	/// Cleanup passes false, so the card inventory and landmark markers are disposed as well,
	/// unlike the visit transitions.
	/// </summary>
	private void PrepareToExitPark()
	{
		Account.Instance.SetLastSessionPlayed();
		SocialPlatformsManager.Instance.ParkExited();
		EventSystem.Dispatch(GameStateEvent.ParkExited);
		ViewManager.Instance.RemoveAllViews();

		CleanCurrentPark(false);
	}

	/// <summary>
	/// The flag is set before any waiting so that repeated ShouldReloadPark events during the delay
	/// are ignored.
	/// </summary>
	private void ReloadPark()
	{
		isReloading = true;
		if (delayReload)
		{
			DelayReloadPark().RunCoroutine();
		}
		else
		{
			DoReloadPark();
		}
	}

	/// <summary>
	/// Polls once per frame until a UI event clears delayReload, then reloads.
	/// </summary>
	private IEnumerator DelayReloadPark()
	{
		while (delayReload)
		{
			yield return null;
		}
		DoReloadPark();
	}

	/// <summary>
	/// A friend visit reloads by returning to the main park; otherwise the park is left and the
	/// system manager is initialized again.
	/// </summary>
	private void DoReloadPark()
	{
		if (SystemManager.IsVisitingFriendPark())
		{
			GoBackFromVisit();
		}
		else
		{
			PrepareToExitPark();
			SystemManager.Instance.Initialize();
		}
	}

	/// <summary>
	/// Main-park and scenario managers are disposed according to the mode that is still current.
	/// The last step disposes the static manager and sets it to null, so callers that go on to load
	/// a park must create a new one.
	/// </summary>
	private void CleanCurrentPark(bool visitRelatedContextChange)
	{
		if (SystemManager.IsPlayingMainPark())
		{
			MissionManager.Instance.Dispose();
			ChallengeManager.Instance.Dispose();
			MiniGamesManager.Instance.Dispose();
			AnnouncementManager.Instance.Dispose();
			LeaderboardsManager.Instance.Dispose();
		}
		else if (SystemManager.IsPlayingScenario())
		{
			ScenarioResearchManager.Instance.Dispose();
		}

		PlayerNotificationPopupManager.Instance.Dispose();
		Shop.Instance.Dispose();
		TutorialManager.Instance.Dispose();
		SeasonalManager.Instance.Dispose();
		FenceResourceManager.Dispose();
		LandmarksManager.Instance.Dispose();
		CustomGift.Instance.Dispose();
		AchievementManager.Instance.Dispose();
		ViewManager.Instance.RemoveAllViews();
		ParkEntitiesIconMarkerManager.Instance.Dispose();
		ParkExpansionIconMarkerManager.Instance.Dispose();
		ScreenshotManager.Instance.Dispose();
		SimulationManager.Instance.Dispose();

		// For visit transitions (true) the card inventory and landmark markers stay alive across
		// the park change.
		if (!visitRelatedContextChange)
		{
			if (LandmarksIconMarkerManager.IsActive())
			{
				LandmarksIconMarkerManager.Instance.Dispose();
			}
			CardInventory.Instance.Dispose();
		}

		CardDatabase.Dispose();
		currentParkManager.Dispose();
		currentParkManager = null;
	}

	public static void SetPark(Park park)
	{
		currentPark = park;
	}

	/// <summary>
	/// Implementation of Interface IEventObserver->HandleEvent
	/// </summary>
	/// <param name="gameEvent">Identifier of the event that has been dispatched.</param>
	public void HandleEvent(IComparable gameEvent, object data)
	{
		// This branch only runs if the manager is also registered for application-state events; it
		// unregisters itself on the first resume, so the permission request happens once.
		if (gameEvent is ApplicationStateEvent)
		{
			ApplicationStateEvent type = (ApplicationStateEvent)gameEvent;
			switch (type)
			{
				case ApplicationStateEvent.ApplicationResumed:
					{
						EventSystem.Unregister(this, typeof(ApplicationStateEvent));

						SA.Common.Pattern.Singleton<PermissionsManager>.Instance.RequestPermissions(AN_Permission.WRITE_EXTERNAL_STORAGE);
						break;
					}
			}
		}
		else if (gameEvent is ParkEditorEvent)
		{
			switch ((ParkEditorEvent)gameEvent)
			{
				case ParkEditorEvent.ParkChanged:
					{
						// A bool payload decides whether to save, so false suppresses it; any
						// other payload, or none, means save and is passed on to OnParkChanged.
						bool shouldSave = true;

						if (data is bool)
						{
							shouldSave = (bool)data;
						}

						if (shouldSave)
						{
							OnParkChanged(data).RunCoroutine();
						}

						break;
					}

				case ParkEditorEvent.CoasterTrackDeleted:
					{
						// Both deletion events behave the same: tracks are removed from the editor
						// and a server save follows. Payloads that are not an entity are ignored.
						if (data is ParkEntity)
						{
							parkEditor.DeleteCoasterTracks((ParkEntity)data);
							SocialPlatformsManager.Instance.DoServerSave();
						}
						break;
					}

				case ParkEditorEvent.CoasterTrackDeletedInEditor:
					{
						if (data is ParkEntity)
						{
							parkEditor.DeleteCoasterTracks((ParkEntity)data);
							SocialPlatformsManager.Instance.DoServerSave();
						}
						break;
					}

				case ParkEditorEvent.ApplyCoasterCustomBlueprint:
					{
						if (data is CoasterBlueprintAssignationEventParameter)
						{
							var param = (CoasterBlueprintAssignationEventParameter)data;
							parkEditor.ReplaceCoasterTrackWithCustomBlueprint(param.entity, param.bpData);
						}
						break;
					}
			}
		}
		else if (gameEvent is TerraformEditorEvent)
		{
			TerraformEditorEvent type = (TerraformEditorEvent)gameEvent;
			switch (type)
			{
				case TerraformEditorEvent.WorldChanged:
					{
						worldObject.SaveWorld();
						break;
					}
			}
		}
		else if (gameEvent is UIEvent)
		{
			// Start events hold off reloads and end events release them. The gift and visit-gift
			// starts have no end event here, so some other end event has to clear the flag.
			switch ((UIEvent)gameEvent)
			{
				case UIEvent.OpenPackPressed:
				case UIEvent.PurchaseRecapStarted:
				case UIEvent.GiftRecapStarted:
				case UIEvent.CardUpgradePressed:
				case UIEvent.OpenVisitGiftPack:
				case UIEvent.OpenTradingFairPack:
					{
						delayReload = true;
						break;
					}
				case UIEvent.OpenPackEnded:
				case UIEvent.PurchaseRecapEnded:
				case UIEvent.CardUpgradeEnded:
				case UIEvent.OpenTradingFairPackEnded:
					{
						delayReload = false;
						break;
					}
				case UIEvent.UpdateRedBadgeSettings:
					break;
			}
		}
		else if
			(gameEvent is GameStateEvent)
		{
			if ((GameStateEvent)gameEvent == GameStateEvent.ShouldReloadPark)
			{
				// A reload already in progress swallows further requests until Initialize
				// finishes.
				if (isReloading)
				{
					return;
				}
				ReloadPark();
			}
		}
	}

	/// <summary>
	/// Friend-park visits never write saves. Otherwise the save waits one frame, then writes the
	/// changed coaster, the park, and optionally the world and a server save.
	/// </summary>
	private IEnumerator OnParkChanged(object data)
	{
		//Wait 1 frame to get the right valors
		if (!SystemManager.IsVisitingFriendPark())
		{
			yield return null;
			var shouldSaveWorld = false;
			var shouldDoServerSave = false;
			// With a bool true payload this check fails, so only the park is saved: no world save
			// and no server save.
			if (data is ParkChangedEventParameter)
			{
				var param = (ParkChangedEventParameter)data;
				if (param.parkEntiyChanged != null)
				{
					var entitySaveData = new CoasterSaveData(param.parkEntiyChanged, true);
					entitySaveData.FillSaveDataObject(param.parkEntiyChanged);
					entitySaveData.Save();
				}
				shouldDoServerSave = param.shouldCauseServerSave;
				shouldSaveWorld = param.shouldSaveWorld;
			}

			SaveEntirePark(shouldSaveWorld);

			if (shouldDoServerSave)
			{
				SocialPlatformsManager.Instance.DoServerSave();
			}
		}
	}

	/// <summary>
	/// Friend visits and returns from a visit show the interstitial loading view, and other loads
	/// show the plain loading view, unless an interstitial view is already active.
	/// </summary>
	private IEnumerator InternetConnectionCheck()
	{
		if (!ViewManager.Instance.IsActiveView(ViewEnum.InterstitialLoadingView))
		{
			if (SystemManager.IsVisitingFriendPark())
			{
				ViewManager.Instance.AddView(ViewEnum.InterstitialLoadingView, true);
			}
			else if (SystemManager.IsBackFromVisiting())
			{
				ViewManager.Instance.AddView(ViewEnum.InterstitialLoadingView);
			}
			else
			{
				ViewManager.Instance.AddView(ViewEnum.LoadingView);
			}
		}
		// When the check does not start, waiting is skipped and loading goes straight on.
		if (ConnectionManager.StartCheckForInternetConnection(String.Empty))
		{
			while (!ConnectionManager.checkingDone)
			{
				yield return null;
			}

			// With no connection the game closes with a localized message and nothing further
			// loads.
			if (!ConnectionManager.GetLastInternetConnectionCheckResult())
			{
				SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"),
						"ParkManager:InternetConnectionCheck");

				yield break;
			}
		}

		// System loading runs in parallel while this coroutine waits for the store to initialize
		// and then for the VIP resync popup.
		LoadSystemsAndWorld().RunCoroutine();

		while (!InAppPurchaseManager.Instance.IsStoreInitialized())
		{
			yield return null;
		}

		yield return InAppPurchaseManager.Instance.ResyncVipPopup().RunCoroutine();
	}

	/// <summary>
	/// Any open dialog is removed before the game closes.
	/// </summary>
	public void UI_ClosePopup(object data)
	{
		if (dialog != null)
		{
			ViewManager.Instance.RemoveView(ViewEnum.GameDialog);
			dialog = null;
		}

		SystemManager.Instance.CloseGame(String.Empty, String.Empty);
	}

	private void LoadWorld()
	{
		LoadSystemsAndWorld().RunCoroutine();
	}

	/// <summary>
	/// The handler is added before the scene load starts so that the completion callback fires;
	/// Initialize removes it when loading ends.
	/// </summary>
	private IEnumerator RunLoadWorld()
	{
		if (ViewManager.Instance.IsActiveView(ViewEnum.LoadingView))
		{
			ViewManager.Instance.RemoveView(ViewEnum.LoadingView);
		}

		SceneManager.sceneLoaded += OnSceneLoadComplete;
		yield return SystemManager.Instance.RunLoadScene();
	}

	/// <summary>
	/// Hub scenes and seasonal scenes (possibly loaded additively) are ignored; only the park scene
	/// starts Initialize.
	/// </summary>
	private void OnSceneLoadComplete(Scene scene, LoadSceneMode loadSceneMode)
	{
		if (scene.name != SystemManager.SCENE_PARK_HUB)
		{
			if (!SeasonalManager.Instance.IsSeasonalScene(scene.name))
			{
				EventSystem.Dispatch(LoadingEvents.PreparingPark);

				Initialize(SystemManager.IsVisitingFriendPark()).RunCoroutine();
			}
		}
	}

	/// <summary>
	/// Builds the park from its save. With no save it sets up a new park, and in both cases it then
	/// starts peeps, music and the simulation and closes the loading view. Progress is reported
	/// between stages to the interstitial view.
	/// </summary>
	private IEnumerator Initialize(bool isFriendlyPark = false)
	{
		// Visiting data is kept only while visiting a friend's park.
		if (!isFriendlyPark)
		{
			SaveManager.ResetVisitingData();
		}

		// Update the progress bar
		ViewManager.Instance.UpdateView(ViewEnum.InterstitialLoadingView, 0.05f);
		yield return null;

		yield return new WaitWhile(() => !FenceResourceManager.Instance.AreAllFencesLoaded());

		//Initialize all Park Systems
		worldObject.InitializeParkTilesAndProps(isFriendlyPark);
		// A new editor is created on every initialize, using the world whose tiles were just set
		// up.
		parkEditor = new ParkEditor(worldObject);

		startTutorial = false;
		loadedParkEntities = false;
		errorLoadingParkEntity = false;

		// A null result means there is no save, which is treated as the first start of this park.
		ParkSaveData parkSaveData = currentPark.LoadPark(isFriendlyPark);
		currentPark.InitialzeParkStatisticsCalculator();
		ParkEntitiesIconMarkerManager.Instance.Initialize();

		if (parkSaveData != null)
		{
			parkSaveData.CompileLoadedData();
			var parkEntitySaveData = parkSaveData.parkEntitiesSaveData;

			// ParkEntity loading stage
			ViewManager.Instance.UpdateView(ViewEnum.InterstitialLoadingView, 0.1f);

			yield return null;

			//Load ParkEntitys
			if (parkEntitySaveData != null)
			{
				// Entity loading runs as its own coroutine, and completion is detected by polling
				// its flag once per second.
				parkEditor.LoadParkEntities(parkEntitySaveData, isFriendlyPark).RunCoroutine();

				while (parkEditor.isLoadingParkEntities)
				{
					yield return loadingWaitFor1Second;
				}
				// The initial peep count is computed only once all entities exist.
				currentPark.PeepSpawner.CalculateInitialPeepsInPark();

				loadedParkEntities = true;
			}

			// ParkEntity loading finished

			currentPark.GetParkEntrance().LoadParkEntranceState(parkSaveData.parkEntranceSaveData);

			//Assimilate price change ids that might have been fetched when the player was online while visiting other park
			if (SystemManager.IsPlayingMainPark() && Account.Instance.collectivePriceChangeEntitiesIds.Count > 0)
			{
				currentPark.collectivePriceChangeEntitiesIds = new System.Collections.Generic.List<string>(Account.Instance.collectivePriceChangeEntitiesIds);
				parkSaveData.collectivePriceChangeEntitiesIds = currentPark.collectivePriceChangeEntitiesIds;
				Account.Instance.ResetCollectivePriceChangeEntitiesIds();
                parkSaveData.ForceSave();
            }
			else
			{
				currentPark.collectivePriceChangeEntitiesIds = parkSaveData.collectivePriceChangeEntitiesIds;
			}
		}
		else
		{
			//First Start
			if (SystemManager.IsPlayingMainPark())
			{
				// A first start of the main park turns on the tutorial and first-run analytics and
				// switches off the seasonal event for the session.
				startTutorial = true;
				AnalyticsWrapper.IsFirstRun = true;

				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					HelpshiftHelper.Instance.InstallHelpshiftSDK();
				}
				//Start seasonal disabled for this session in case new.
				SeasonalManager.Instance.DisableSeasonalForThisSession();
			}

			currentPark.GetParkEntrance().InitializeParkEntranceForNewPark();
			// A new park has no coasters to wait for, so the flag is set here; otherwise the
			// coaster wait later on would never end.
			CoasterEditor.areCoastersLoaded = true;
			currentPark.SavePark();
		}

		ViewManager.Instance.UpdateView(ViewEnum.InterstitialLoadingView, 0.2f);
		yield return null;

		// The season is switched off for the session when no announcement exists for it.
		//End of the seasonal event cleaning
		if (!AnnouncementManager.Instance.IsAnnouncementForSeasonPresent(
			 SeasonalManager.Instance.SeasonEnum.ToString()))
		{
			SeasonalManager.Instance.DisableSeasonalForThisSession();
		}

		ParkEntitiesIconMarkerManager.Instance
			.AddParkEntranceIconMarker();

		EventSystem.Dispatch(LoadingEvents.ShouldShowTips);

		parkEditor.SynchWithParkExpansionManager();
		CardInventory.Instance.CheckBoxConsistency();

		// Coaster track loading is allowed only after editor synchronization and the inventory
		// check.
		parkEditor.shouldLoadCoasterTracks = true;
		if (loadedParkEntities)
		{
			ParkEntityNamingManager.Instance.InitializeFromCurrentParkEntities();
		}

		AchievementManager.Instance.InitializeAchievementLists();
		worldGround.UpdateCombinedGroundMesh();
		InfluenceSystem.Instance.InitializeInfluenceSubsystems();

		ViewManager.Instance.UpdateView(ViewEnum.InterstitialLoadingView, 0.01f);
		yield return null;

		//Start Peeps
		ParkManager.currentPark.PeepSpawner.ShouldStopSpawningInitialPeepsInPark = false;
		// Initial peeps spawn in the background while coasters finish and the music starts.
		ParkManager.currentPark.PeepSpawner.SpawnInitialPeepsOnPark().RunCoroutine();

		//Enable shadows only after loading finishes.
		ParkSettingsManager.Instance.EnableShadows();

		ViewManager.Instance.UpdateView(ViewEnum.InterstitialLoadingView, 0.1f);

		yield return null;

		// Runs while coasters are still loading. Progress rises by 0.01 per frame and the view is
		// nudged only while it is below 0.6, roughly the first 60 frames, so the bar stops
		// advancing on long loads.
		float progress = 0;
		while (!CoasterEditor.areCoastersLoaded)
		{
			progress += 0.01f;
			if (progress < 0.6f)
			{
				ViewManager.Instance.UpdateView(ViewEnum.InterstitialLoadingView, 0.01f);
			}
			yield return null;
		}

		//Start music
		if (SystemManager.IsPlayingScenario())
		{
			SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.ScenarioParkBGM, 0.8f);
		}
		else if (SystemManager.IsPlayingWaterPark())
		{
			SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.WaterParkBGM, 0.8f);
			RetentionNotificationsScheduler.Schedule(true);
		}
		else if (SeasonalManager.Instance.SeasonEnum == FilterEnum.Vltine)
		{
			SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.VltineBGM, 0.8f);
		}
		else
		{
			SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.MainParkBGM, 0.8f);
		}

		// The simulation and entrance finishing step are skipped for friend visits, so a visited
		// park does not simulate.
		if (!SystemManager.IsVisitingFriendPark())
		{
			SimulationManager.Instance.StartSimulation();
			currentPark.GetParkEntrance().FinishParkEntranceLoading();
		}

		// Spawning of initial peeps is told to stop, and loading waits for the spawner to confirm
		// before backing up the save.
		currentPark.PeepSpawner.ShouldStopSpawningInitialPeepsInPark = true;
		while (!currentPark.PeepSpawner.HasStoppedSpawningInitialPeepsInPark)
		{
			yield return null;
		}

		SaveManager.BackupGameSave();
		ViewManager.Instance.UpdateView(ViewEnum.InterstitialLoadingView, 1.0f);

		MemoryCleaner.CleanMemory();
		ViewManager.Instance.RemoveView(ViewEnum.InterstitialLoadingView);
		// Removed here so that later scene loads do not run Initialize again.
		SceneManager.sceneLoaded -= OnSceneLoadComplete;

		CoverageSystem.Instance().SetCoverageDirty();
		currentPark.EnterPark();

		if (isFriendlyPark && !SocialPlatformsManager.Instance.visitingLeaderboard)
		{
			VisitingGiftManager.Instance.MakeGiftRain();
		}

		if (SystemManager.IsBackFromVisiting())
		{
			SystemManager.ResetBackFromVisitFlag();
		}

		// Clearing this allows the next ShouldReloadPark event to reload again.
		isReloading = false;

		// Camera bounds follow the loaded world's extent.
		var camera = UnityEngine.Object.FindObjectOfType<ParkCamera>();
		camera.SetBB2D(worldObject.GetWorldBounds());

		if (errorLoadingParkEntity)
		{
			ShowErrorLoadingResourceDialog();
		}
	}

	/// <summary>
	/// Reads a save file into entity objects and entrance cash without building the park world.
	/// With no save it returns a default result: a null list and 0 cash. If the save has no entity
	/// data, the list stays null.
	/// </summary>
	public static AbstractParkEntitiesLoaded LoadAbstractParkEntities(String path)
	{
		ParkSaveData parkSaveData = SaveData<Park, ParkSaveData>.LoadSaveData(false, path);
		AbstractParkEntitiesLoaded result = new AbstractParkEntitiesLoaded();
		if (parkSaveData != null)
		{
			parkSaveData.CompileLoadedData();
			var parkEntitiesSaveData = parkSaveData.parkEntitiesSaveData;

			//Load ParkEntitys
			if (parkEntitiesSaveData != null)
			{
				result.parkEntities = new System.Collections.Generic.List<ParkEntity>();
				for (int i = 0, l = parkEntitiesSaveData.Length; i < l; i++)
				{
					var parkEntityData = parkEntitiesSaveData[i];
					BaseCardData cardData =
						CardDatabase.GetCardByIdentificationName(parkEntityData.identificationName);

					// Entries whose identification name is not in the card database are skipped,
					// so the result can hold fewer entities than the save.
					if (cardData == null)
					{
						continue;
					}

					var newParkEntity = ParkEntity.LoadAbstractParkEntity(parkEntityData, cardData, path);
					result.parkEntities.Add(newParkEntity);
				}
			}
			ParkEntrance parkEntrance = new ParkEntrance();
			parkEntrance.LoadAbstractParkEntrance(parkSaveData.parkEntranceSaveData);
			// Cash is floored before being stored as a whole number; for example 1234.9 becomes
			// 1234.
			result.parkEntranceCash = Mathf.FloorToInt(parkEntrance.Cash);
		}

		return result;
	}

	public struct AbstractParkEntitiesLoaded
	{
		public System.Collections.Generic.List<ParkEntity> parkEntities;
		public long parkEntranceCash;
	}

	public ulong GetParkExpansionsValue()
	{
		return parkEditor.GetParkExpansionsValue();
	}

	public ParkExpansion[] GetParkExpansions()
	{
		return parkEditor.GetParkExpansionManager().GetParkExpansions();
	}

	/// <summary>
	/// Unregisters from events and then releases the world, ground, editor and the static current
	/// park, so a later read of currentPark sees null.
	/// </summary>
	private void Dispose()
	{
		EventSystem.Unregister(this, eventTypes);

		if (worldObject != null)
		{
			worldObject.Dispose();
			worldObject = null;
		}

		if (worldGround != null)
		{
			worldGround.Dispose();
			worldObject = null;
		}

		if (parkEditor != null)
		{
			parkEditor.Dispose();
			parkEditor = null;
		}

		if (currentPark != null)
		{
			currentPark.Dispose();
			currentPark = null;
		}
	}

	public World GetWorld()
	{
		return worldObject;
	}

	/// <summary>
	/// The park is always saved; the world is saved only on request.
	/// </summary>
	private void SaveEntirePark(bool shouldSaveWorld)
	{
		currentPark.SavePark();
		if (shouldSaveWorld)
		{
			worldObject.SaveWorld();
		}
	}

	/// <summary>
	/// Returns Vector3.zero when no editor exists yet, before Initialize or after Dispose.
	/// </summary>
	public Vector3 CalculatePlacementPosition(Point gridPosition, Point peSize)
	{
		if (parkEditor != null)
		{
			return parkEditor.CalculatePlacementPosition(gridPosition, peSize);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Returns the larger of the simulated count and the spawner's visual count; with 120 simulated
	/// and 95 visual it returns 120. The visual count is 0 when there is no park or spawner.
	/// </summary>
	public int GetCurrentPeepCount()
	{
		var peepsInThePark = SimulationManager.Instance.GetPeepsInThePark();
		var peepsOnEscape = currentPark != null && currentPark.PeepSpawner != null ?
			                    currentPark.PeepSpawner.GetCurrentAmountOfVisualPeeps() : 0;
		return peepsInThePark > peepsOnEscape ? peepsInThePark : peepsOnEscape;
	}

	public void UnselectCurrentParkEntity()
	{
		parkEditor.UnselectCurrentParkEntity();
	}

	/// <summary>
	/// The dialog has no close button, so the player has to confirm it.
	/// </summary>
	public void ShowErrorLoadingResourceDialog()
	{
		var assetLoadingErrorDialog = new GameDialog(Localization.Instance.GetLocalizedString("parkeditor__asset_loading_error_message"));
		assetLoadingErrorDialog.title = Localization.Instance.GetLocalizedString("parkeditor__asset_loading_error__title");
		assetLoadingErrorDialog.acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes);
		assetLoadingErrorDialog.closeButtonEnabled = false;

		ViewManager.Instance.AddView(ViewEnum.GameDialog, assetLoadingErrorDialog);
	}

	/// <summary>
	/// Does nothing until Initialize has created the editor.
	/// </summary>
	public void ForceRefreshUnderbuildingWorldBlocks(ParkEntity parkEntity)
	{
		if (parkEditor != null){
			parkEditor.ForceRefreshUnderbuildingWorldBlocks(parkEntity);
		}
	}
}
