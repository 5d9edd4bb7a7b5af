/*
 * Drives the game's startup and its scene changes from one lazily created singleton. Initialize
 * shows the loading view, can start the core systems, and then runs a coroutine. That coroutine
 * waits for the splash view to close, loads localization, and checks device memory, internet
 * access and the external storage permission before it calls ContinueLoading. Once the social
 * layer reports the save game, localization is loaded again and CheckAccountData opens either the
 * main park or the park hub, which RunLoadScene loads while it feeds the loading bar. The current
 * and previous GameStatus values are the shared state that the static helpers read, and CloseGame
 * ends the flow on any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Analytic;

using UnityEngine;
using UnityEngine.SceneManagement;

using SA.Common.Pattern;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Views;

namespace Evrivik.RCTM.GameSystem
{
	/// <summary>
	/// System Manager class - Manager handling all game systems and available event types.
	/// </summary>
	public class SystemManager : IEventObserver
	{
		/// <summary>
		/// Store pages that UI_GoToRCT4MPage chooses between by runtime platform.
		/// </summary>
		private static readonly string					IOSOtherRCTVersionPage							= "itms-apps://itunes.apple.com/app/id1113736426";
		private static readonly string					AndroidOtherRCTVersionPage						= "market://details?id=com.lanlevex.mobile.rctc";

		// Progress ratio increase values
		public const float							LOADING_BAR_UPDATE_SIZE_XSMALL					= 0.01f;
		/// <summary>
		/// RunLoadScene scales scene load progress by this step, so one scene load moves the
		/// loading bar by at most 0.05.
		/// </summary>
		public const float							LOADING_BAR_UPDATE_SIZE_SMALL					= 0.05f;
		public const float							LOADING_BAR_UPDATE_SIZE_MEDIUM					= 0.1f;
		public const float							LOADING_BAR_UPDATE_SIZE_LARGE					= 0.3f;
		public const float							LOADING_BAR_UPDATE_SIZE_XLARGE					= 0.6f;
		public const float							LOADING_BAR_UPDATE_SIZE_COMPLETE				= 1.0f;

		/// <summary>
		/// These names are passed straight to SceneManager.LoadSceneAsync, so they must match scene
		/// names in the build; RunLoadScene maps each GameStatus to one of them.
		/// </summary>
		public static readonly string				SCENE_LOADING 									= "Loading";
		public static readonly string				SCENE_PARK_HUB 									= "ParkHub";
		public static readonly string				SCENE_MAIN_PARK 								= "Park";
		public static readonly string				SCENE_PARK_SCENARIO 							= "Park_Scenario";
		public static readonly string				SCENE_WATER_PARK								= "WaterPark";

		/// <summary>
		/// previousGameStatus holds only the status from just before the last assignment to
		/// CurrentGameStatus, which is what IsBackFromVisiting compares against.
		/// </summary>
		private GameStatus							currentGameStatus;
		private GameStatus							previousGameStatus;
		/// <summary>
		/// Gets or sets the current state of the game.
		/// </summary>
		/// <value>The current state of the game.</value>
		public	GameStatus							CurrentGameStatus
		{
			get
			{
				return currentGameStatus;
			}

			// Every assignment shifts the old value into previousGameStatus, even when the value
			// is unchanged: FriendParkVisit, then MainPark, then MainPark again leaves previous as
			// MainPark, so IsBackFromVisiting turns false.
			set
			{
				previousGameStatus = currentGameStatus;
				currentGameStatus = value;
			}
		}

		/// <summary>
		/// Holds the low-hardware popup so that UI_ClosePopup knows whether there is a popup view
		/// to remove.
		/// </summary>
		private GameDialog							dialog;
		/// <summary>
		/// Only the first dismissal of the permission dialog always asks for the permission; later
		/// dismissals depend on ShouldShowRequestPermission.
		/// </summary>
		private bool								firstTimeLaunched								= true;

		private static SystemManager				instance;
		public static SystemManager					Instance
		{
			get
			{
				// The instance is built on first access. The static helpers below read the field
				// and not this property, so they never create it and return false until it exists.
				if (instance == null)
				{
					instance = new SystemManager();
				}

				return instance;
			}
		}

		public static bool IsPlayingMainPark()
		{
			if (instance != null)
			{
				return instance.currentGameStatus == GameStatus.MainPark;
			}

			return false;
		}

		public static bool IsPlayingScenario()
		{
			if (instance != null)
			{
				return instance.currentGameStatus == GameStatus.Scenario;
			}

			return false;
		}

		public static bool IsInParkHub()
		{
			if (instance != null)
			{
				return instance.currentGameStatus == GameStatus.ParkHub;
			}

			return false;
		}

		public static bool IsVisitingFriendPark()
		{
			if (instance != null)
			{
				return instance.currentGameStatus == GameStatus.FriendParkVisit;
			}

			return false;
		}

		public static bool IsLoadingMainParkScene()
		{
			if (instance != null)
			{
				// Both statuses are shown by the same Park scene, as the matching case in
				// RunLoadScene shows.
				return instance.currentGameStatus == GameStatus.MainPark || instance.currentGameStatus == GameStatus.FriendParkVisit;
			}
			
			return false;
		}
		
		public static bool IsBackFromVisiting()
		{
			if (instance != null)
			{
				return instance.currentGameStatus == GameStatus.MainPark && instance.previousGameStatus == GameStatus.FriendParkVisit;
			}
			
			return false;
		}
		
		public static void ResetBackFromVisitFlag()
		{
			if (instance != null)
			{
				// After this, IsBackFromVisiting returns false until another
				// FriendParkVisit-to-MainPark change happens.
				instance.previousGameStatus = GameStatus.MainPark;
			}
		}

		public static bool IsPlayingWaterPark()
		{
			if (instance != null)
			{
				return instance.currentGameStatus == GameStatus.WaterPark;
			}

			return false;
		}

		public SystemManager()
		{

		}

		public void Initialize(bool firstLoad = true)
		{
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_LOADING, null);

			// Passing false skips the core system startup and repeats only the view and the
			// connection and loading sequence.
			if (firstLoad)
			{
				InitializeBasicGameSystems();
			}

			CoroutineRunner.RunCoroutine(WaitForSplashAndCheckInternetConnection());
		}

		private void InitializeBasicGameSystems()
		{
			UILayoutUtils.StartScreenOrientationDetection();
						
			SoundManager.Instance.Initialize();
			ApplicationStateMonitor.Initialize();
			QualitySettings.Instance.Init();
			SaveManager.StartSaveManager();
			GameDataManager.StartGameDataManager();
			Settings.Instance.LoadSettings();
			SaveManager.InitializeFacebookFile();
		}

		private IEnumerator WaitForSplashAndCheckInternetConnection()
		{
			ViewManager viewMgr = ViewManager.Instance;

			// The first loading view stays active while the splash shows; the coroutine checks it
			// once per frame until it goes away.
			while (viewMgr.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_LOADING))
			{
				yield return null;
			}
			
			viewMgr.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_LOADING_FETCHING, null);

			// The returned operation is not kept, so the Loading scene loads while the steps below
			// go on.
			SceneManager.LoadSceneAsync(SCENE_LOADING);

			// First do SDKs localization that doesn't depend on PlayerData
			Localization loc = Localization.Instance;
			loc.Initialize();
			while (loc.isLoadingLanguage)
			{
				yield return null;
			}

			// A true result means the low-memory popup is now showing. Loading stops here, and the
			// popup's buttons decide what happens next.
			bool use_default_locale = DisplaySufficientHardwarePopup();

			if (use_default_locale == false)
			{
				// StartCheckForInternetConnection returns false until a check could be started, so
				// this polls each frame. The loop below then waits for that check's result.
				while (!ConnectionManager.StartCheckForInternetConnection())
				{
					yield return null;
				}

				while (!ConnectionManager.checkingDone)
				{
					yield return null;
				}

				if (!ConnectionManager.GetLastInternetConnectionCheckResult())
				{
					CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "ParkManager:InternetConnectionCheck");
				}
				else
				{
					// If the permission is missing, the handler is subscribed before the dialog
					// appears, so the result of the request made from the dialog is received.
					if (!PermissionsManager.IsPermissionGranted(AN_Permission.READ_EXTERNAL_STORAGE))
					{
						PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;
						RequestPermissionsAndContinueLoading();
					}
					else
					{
						ContinueLoading();
					}
				}
			}
		}

		/// <summary>
		/// Runs only once internet access is confirmed and the storage permission is granted.
		/// </summary>
		private void ContinueLoading()
		{
			TimeManager.Instance.Initialize();
			ScenarioManager.Instance.Init();
			LoadingTipsDatabase.InitializeDatabase(); // Load Loading Tips Database
			
			// The handler is subscribed before the social layer starts, so a save result raised
			// during Initialize still reaches it.
			SocialEventManager.OnPlayerSaveGameLoaded += OnPlayerSaveGameLoaded;
			SocialPlatformsManager.Instance.Initialize();
		}

		private void OnPlayerSaveGameLoaded(bool success)
		{
			// Unsubscribing first makes the handler run once per subscription, whatever the
			// result.
			SocialEventManager.OnPlayerSaveGameLoaded -= OnPlayerSaveGameLoaded;

			if (success)
			{
				CoroutineRunner.RunCoroutine(ReloadLocalizationAndContinue());
			}
			else
			{
				CloseGame(Localization.Instance.GetLocalizedString("error_load_problem"), "ParkManager:OnPlayerSaveGameLoaded");
			}
		}

		/// <summary>
		/// Loads localization packages.
		/// </summary>
		/// <returns>IEnumerator.</returns>
		private IEnumerator ReloadLocalizationAndContinue()
		{
			Localization loc = Localization.Instance;
			// This second load of localization happens after the save game has loaded, which the
			// first load in WaitForSplashAndCheckInternetConnection did not wait for.
			loc.Initialize();
			
			while (loc.isLoadingLanguage)
			{
				yield return null;
			}

			CheckAccountData();
		}

		private void CheckAccountData()
		{
			Account.Instance.LoadAccount();
			SoundManager.Instance.SetSettingsFromPrefs();

			// The variable holds the negation of IsSequence1Completed, so it is true while
			// tutorial sequence 1 is still open.
			bool sequence1Completed = !TutorialManager.IsSequence1Completed();
			// Example: level 1 with the sequence open is a first session and goes straight to the
			// main park; level 5 with the sequence open has the sequence force-completed and goes
			// to the hub.
			bool isFirstSession = Account.Instance.PlayerLevel < 2 && sequence1Completed;

			if (isFirstSession)
			{
				ParkManager.LoadPark(GameStatus.MainPark);
			}
			else
			{
				if (sequence1Completed)
				{
				//If Player is not in first session of the game, complete tutorial sequence 1 as it has a fixed trigger
					TutorialManager.ForceCompleteSequence1();
				}

				CurrentGameStatus = GameStatus.ParkHub;
				CoroutineRunner.RunCoroutine(RunLoadScene(SCENE_PARK_HUB));
			}
		}

		/// <summary>
		/// With a null sceneName, the scene is chosen from currentGameStatus; any other status logs
		/// an error and ends the coroutine before anything is loaded.
		/// </summary>
		public IEnumerator RunLoadScene(string sceneName = null)
		{
			SoundManager.Instance.StopBGMusic();

			ViewManager viewMgr = ViewManager.Instance;

			// The fetching view is added only when it is not already showing, so the loading bar
			// continues from its current value instead of being added twice.
			if (!viewMgr.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_LOADING_FETCHING))
			{
				viewMgr.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_LOADING_FETCHING, null);
			}

			if (sceneName == null)
			{
				switch (currentGameStatus)
				{
					case GameStatus.MainPark:
					case GameStatus.FriendParkVisit:
						ScenarioManager.Instance.StopScenarioTimer();
						sceneName = SCENE_MAIN_PARK;
						break;

					case GameStatus.ParkHub:
						sceneName = SCENE_PARK_HUB;
						break;

					case GameStatus.Scenario:
						sceneName = SCENE_PARK_SCENARIO;
						break;

					case GameStatus.WaterPark:
						ScenarioManager.Instance.StopScenarioTimer();
						sceneName = SCENE_WATER_PARK;
						break;

					default:
						DebugTools.LogError("SystemManager - unknown scene requested to be loaded, not doing that");
						yield break;
				}
			}

			AsyncOperation async = null;
			async = SceneManager.LoadSceneAsync(sceneName);
			float previous = 0.0f;

			while (!async.isDone)
			{
				// Each update sends only the growth since the last one. Example: progress 0.5
				// sends 0.025, then progress 0.9 sends 0.045 - 0.025 = 0.02.
				float p = async.progress * LOADING_BAR_UPDATE_SIZE_SMALL;
				viewMgr.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_LOADING_FETCHING, p - previous);
				previous = p;

				yield return async;
			}
		}

		/// <summary>
		/// Displays a popup when the device lacks the hardware to play the game.
		/// </summary>
		/// <returns>Returns true if there isn't enought hardware to play the game</returns>
		private bool DisplaySufficientHardwarePopup()
		{
			bool use_default_locale = false;

			//Only memory that we can get at this point is system memory
			//Currently only checking memory ( has to have more than 512MB )
			if (SystemInfo.systemMemorySize < 512) //Value in MegaBytes
			{
				use_default_locale = true;
			}

			if (use_default_locale)
			{
				Localization loc = Localization.Instance;

				dialog = new GameDialog(loc.GetLocalizedString("popup__low_end_device__message"))
				{
					title = loc.GetLocalizedString("popup__low_end_device__title"),
					acceptButtonString = loc.GetLocalizedString("generic__ok"),
					acceptButtonCallback = UI_GoToRCT4MPage,
					closeButtonEnabled = true,
					closeButtonCallback = UI_ClosePopup
				};

				ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_HW_ISSUE_POPUP, dialog);
				
				// Trigger Analytics event for the low memory device
				AnalyticsWrapper.InitializeSDKs();
				// The SDKs are set up here because this path stops before the normal loading that
				// would otherwise start them.
				CoroutineRunner.RunCoroutine(SendLowMemoryEvent());
			}

			return use_default_locale;
		}
		
		private IEnumerator SendLowMemoryEvent()
		{
			// Waiting one frame gives InitializeSDKs a frame to begin before the upload check; the
			// event is then sent once the analytics wrapper no longer reports an upload in
			// progress.
			yield return null;
			while(AnalyticsWrapper.IsDeltaDNAUploading())
			{
				yield return null;
			}

			AnalyticsWrapper.SendEvent(AnalyticsConstants.LowMemoryPopupEventName, null, true);
		}

		public void UI_ClosePopup(object data)
		{
			if (dialog != null)
			{
				ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_HW_ISSUE_POPUP);
				dialog = null;
			}

			// CloseGame is called with no message, so the game quits without showing an error
			// popup.
			CloseGame();
		}

		public void UI_GoToRCT4MPage(object data)
		{
			// Any platform other than iPhone gets the Android store page.
			string pageURL = Application.platform == RuntimePlatform.IPhonePlayer ? IOSOtherRCTVersionPage : AndroidOtherRCTVersionPage;
			Application.OpenURL(pageURL);
		}

		/// <summary>
		/// Closes the game.
		/// </summary>
		/// <param name="message">The message shown on popup when closing the game.</param>
		/// <param name="info">Additional info printed on popup when closing leaving a message.</param>
		public void CloseGame(string message = "", string info = "")
		{
			// A non-empty message or info shows an error popup whose OK button quits. Only when
			// both are empty does the game notify the social layer and quit at once.
			if((message != null && message.Length > 0) || (info != null && info.Length > 0))
			{
				ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_LOADING_FETCHING);

				Localization loc = Localization.Instance;
				string errorMessage = loc.GetLocalizedString("generic__error_message");
				if(message != null && message != string.Empty)
				{
					// Example: message "A" and info "B" give "A", a blank line, the localized
					// generic error, another blank line, then "B".
					errorMessage = message + "\n\n" + errorMessage;
				}

				if(info != null && info != string.Empty)
				{
					errorMessage = errorMessage + "\n\n" + info;
				}

				// This local dialog is not the dialog field, so UI_ClosePopup never removes this
				// popup.
				GameDialog dialog = new GameDialog(errorMessage)
				{
					title = loc.GetLocalizedString("generic__error"),
					acceptButtonString = loc.GetLocalizedString("generic__ok"),
					acceptButtonCallback = AppQuit,
					acceptButtonCallbackData = new object[] { message, info },
					closeButtonEnabled = false
				};

				ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_ERROR_POPUP, dialog);
			} else {
				SocialPlatformsManager.Instance.OnAppQuitting();
				AppQuit();
			}
		}

		private void AppQuit(object data = null)
		{
			Application.Quit();
		}

		/// <summary>
		/// Requests the permissions and continue loading.
		/// </summary>
		private void RequestPermissionsAndContinueLoading()
		{
			string content = null;
			string title = null;
			string accept = null;
			// The finally block replaces each string that came back null, empty or as its own
			// lookup key with built-in English text, so the dialog always has readable text.
			try
			{
				Localization loc = Localization.Instance;
				content = loc.GetLocalizedString("android_permissions_check__message");
				title = loc.GetLocalizedString("android_permissions_check__title");
				accept = loc.GetLocalizedString("generic__ok");
			}
			finally
			{
				if (content == null || content.Length == 0 || content == "android_permissions_check__message")
					content = "To save your game RCT Touch needs the permission to read and write data on your external storage, please accept when prompted.";

				if (title == null || title.Length == 0 || title == "android_permissions_check__title")
					title = "Android Permissions";

				if (accept == null || accept.Length == 0 || accept == "generic__ok")
					accept = "OK";
			}

			GameDialog dialog = new GameDialog(content);
			dialog.title = title;
			dialog.acceptButtonString = accept;
			dialog.acceptButtonCallback = OnRequestPermissionDialogDismissed;
			dialog.closeButtonEnabled = true;
			// Closing the dialog instead of accepting it quits the game.
			dialog.closeButtonCallback = AppQuit;
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.CURRENT_VIEW_ERROR_POPUP, dialog);
		}

		private void OnRequestPermissionDialogDismissed(object data = null)
		{
			// When the permission cannot be asked for again in the app, the player is sent to the
			// system settings instead.
			if (firstTimeLaunched || PermissionsManager.ShouldShowRequestPermission(AN_Permission.READ_EXTERNAL_STORAGE))
			{
				firstTimeLaunched = false;
				PermissionsManager.Instance.RequestPermissions(AN_Permission.READ_EXTERNAL_STORAGE);
			}
			else
			{
				//The user had already denied permission once, and needs to grant it from the device settings. From there he will return to the game app.
				EventSystem.Register(this, typeof(ApplicationStateEvent));
				HandleGoToAppSettings();
			}
		}
		
		private void HandleGoToAppSettings()
		{
			// Reads the package name from the current Unity activity and builds an application
			// details settings intent for it. This uses the Android Java bridge, so it only works
			// on Android.
			AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivityObject = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
			string packageName = currentActivityObject.Call<string>("getPackageName");
			
			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null);
			
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject);
			intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
			intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
			
			currentActivityObject.Call("startActivity", intentObject);
		}

		/// <summary>
		/// Handles the action of permissions request completed.
		/// </summary>
		/// <param name="res">Permissions request result.</param>
		private void HandleActionPermissionsRequestCompleted(AN_GrantPermissionsResult res)
		{
			AN_PermissionState readExtStorState;
			// A result without an entry for this permission is treated as UNKNOWN, which shows the
			// dialog again below.
			if (!res.RequestedPermissionsState.TryGetValue(AN_Permission.READ_EXTERNAL_STORAGE, out readExtStorState))
			{
				readExtStorState = AN_PermissionState.UNKNOWN;
			}

			// A failed request, a missing state or a permission still not granted shows the dialog
			// again. Otherwise it unsubscribes and continues loading.
			if (res.IsFailed || readExtStorState == AN_PermissionState.UNKNOWN || !PermissionsManager.IsPermissionGranted(AN_Permission.READ_EXTERNAL_STORAGE))
			{
				RequestPermissionsAndContinueLoading();
			}
			else
			{
				PermissionsManager.ActionPermissionsRequestCompleted -= HandleActionPermissionsRequestCompleted;
				ContinueLoading();
			}
		}

		/// <summary>
		/// Handles the event.
		/// </summary>
		/// <param name="gameEvent">Game event.</param>
		/// <param name="data">Data.</param>
		public void HandleEvent(IComparable gameEvent, object data)
		{
			// Only ApplicationResumed is acted on; all other events are ignored.
			if (gameEvent is ApplicationStateEvent)
			{
				ApplicationStateEvent appStateEvent = (ApplicationStateEvent)gameEvent;
				
				switch(appStateEvent)
				{
				case ApplicationStateEvent.ApplicationResumed:
					// Unregister first so later resumes do not request again. The result still
					// reaches HandleActionPermissionsRequestCompleted, which is subscribed until the
					// permission is granted.
					EventSystem.Unregister(this, typeof(ApplicationStateEvent));
					PermissionsManager.Instance.RequestPermissions(AN_Permission.READ_EXTERNAL_STORAGE);
					break;
				} //end switch
			}
		}

		public bool RequestFriendParkVisit(string friendPlayfabID, SocialViewFilters selectedFilter)
		{
			// Returns false and starts nothing when the social layer refuses the visit.
			if(!SocialPlatformsManager.Instance.CanVisitFriendPark())
			{
				return false;
			}

			// VisitFriendPark is passed as the callback to run when the visit is ready. A true
			// return means only that the request has started.
			SocialPlatformsManager.Instance.InitializeFriendVisit(friendPlayfabID, selectedFilter, new Action(VisitFriendPark));

			return true;
		}

		private void VisitFriendPark()
		{
			ParkManager.currentParkManager.OpenFriendlyPark();
		}
		
		public void RequestEndFriendParkVisit()
		{			
			// The gifting analytics event is sent before the park manager leaves the friend's
			// park.
			VisitingGiftManager.Instance.SendGiftingAnalyticsEvent();
			ParkManager.currentParkManager.GoBackFromVisit();
		}
	}
}
