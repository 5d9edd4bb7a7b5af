/*
 * Connects the player to PlayFab through Game Center or Google Play Games, Facebook, or a device
 * ID, then decides whether to keep the local save or download the server save by comparing
 * checksums and timestamps. It also uploads local save data as PlayFab user data in batched,
 * throttled requests. A lazily created singleton holds the shared state: pending private and
 * public upload dictionaries, an isUploadingData flag that allows one UpdateUserData request at a
 * time, and static last-call times that space out GetUserData and UpdateUserData calls.
 * OnLoginToPlayfabSuccess routes each login result to whichever one-shot continuation delegate is
 * set. GameStateEvent notifications set the loading flags and, on park entry, start the periodic
 * save and checksum coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using SA.Common.Models;
using SA.Common.Pattern;
using UnityEngine;

namespace Evrivik.RCTM.Social
{
	/// <summary>
	/// Registers itself for GameStateEvent in its private constructor and reacts to those events in
	/// HandleEvent; every other entry point is a public method called on Instance.
	/// </summary>
	public class SocialPlatformsManager : IEventObserver
	{
		/// <summary>
		/// Indexes playerSaveGameInfo, which holds the server-side timestamp and checksum strings
		/// read by RetrievePlayerSaveGameInfo.
		/// </summary>
		public enum PlayerSaveGameKeyType
		{
			Timestamp = 0,
			Checksum = 1
		}

		/// <summary>
		/// Created by AttemptGamingNetworkInit for the current platform; until then it is null,
		/// which IsGamingNetworkConnected and SignOut check before using it.
		/// </summary>
		public SocialNetworks socialNetwork;

		private static SocialPlatformsManager instance;

		// One time coroutine check for internet connection
		private IEnumerator internetConnectionCheckCoroutine;

		// One time coroutine save check
		private IEnumerator checksumSetCoroutine;

		/// <summary>
		/// Starts true so the first checksum pass recomputes. PrepareToSaveGame sets it whenever
		/// data is queued, and ParkExited and SetChecksumCoroutine clear it after writing the
		/// checksum to PlayerPrefs.
		/// </summary>
		private bool hasChangedSinceLastChecksumSet = true;

		/// <summary>
		/// MAX_PACKAGE_SIZE is the size limit handed to SaveFileUtils.AddPackagesToDictionary when
		/// a save value is split into packages; MAX_RETRIES_COUNT is the number of sends
		/// UploadDataWithRetries makes for one package.
		/// </summary>
		public static readonly int MAX_PACKAGE_SIZE = 299900;
		public static readonly int MAX_RETRIES_COUNT = 3;

		/// <summary>
		/// Keys of the first package of each save file; the "0" suffix is the package index, the
		/// same one DeleteDataFromServer and DoDeleteScenarioDataFromServer append.
		/// LoadDataForFriendVisit refuses a visit unless all four, plus the basic info key, are
		/// present.
		/// </summary>
		public static readonly String ParkKeyPlayfab = SaveManager.FILENAME_PARK + "0";
		public static readonly String ParkExpansionKeyPlayfab = SaveManager.FILENAME_PARK_EXPANSIONS_STATES + "0";
		public static readonly String WorldKeyPlayfab = SaveManager.FILENAME_WORLD + "0";
		public static readonly String SimulationKeyPlayfab = SaveManager.FILENAME_SIMULATION + "0";

		/// <summary>
		/// Used both as a PlayerPrefs key for the local timestamp and as a PlayFab user data key
		/// for the server timestamp.
		/// </summary>
		public static readonly String PLAYER_SAVE_GAME_TIMESTAMP_KEY = "SaveGameTimestamp";

		/// <summary>
		/// Server key for the game version that wrote the save; it is written with the checksum and
		/// timestamp and read back by RetrievePlayerSaveGameInfo and LoadDataForFriendVisit.
		/// </summary>
		private static readonly String PLAYER_SAVE_GAME_VERSION_KEY = "000GameVersionSaved";
		/// <summary>
		/// Holds a comma-separated list of earlier PlayFab IDs on the new account;
		/// TrackPlayfabIdChangesSuccess extends it and FinishTrackPlayfabIdChanges writes it as
		/// private data.
		/// </summary>
		private static readonly String PLAYFAB_ASSOCIATED_IDS_KEY = "000KnownPlayfabIds";

		/// <summary>
		/// PlayerPrefs key under which GetDeviceID caches the device identifier after its first
		/// call.
		/// </summary>
		private static readonly String PLAYER_LOCAL_ID_KEY = "PlayerLocalID";

		/// <summary>
		/// PlayerPrefs key for the PlayFab ID whose save was last stored locally;
		/// ContinueLoadUserData compares it with the current ID to detect an account switch.
		/// </summary>
		private static readonly String PLAYER_SAVE_GAME_PLAYER_ID_KEY = "SaveGamePlayerId";
		private static readonly String PLAYER_SAVE_GAME_CHECKSUM_KEY = "SaveGameChecksum";

		private static readonly String WebAppClientId = "YOUR_WEB_APP_CLIENT_ID.apps.googleusercontent.com";
		private static readonly String FacebookAppPackageName = "com.facebook.katana";
		private static readonly String TwitterAppPackageName = "com.twitter.android";

		/// <summary>
		/// hasTriedToConnectOnce is set by AttemptGamingNetworkInit; once it is set on iOS,
		/// ToggleGamingNetworkConnectionStatus shows a dialog instead of starting another
		/// connection.
		/// </summary>
		private static bool gamingNetworkConnected = false;
		private static bool isConnectingToGamingNetwork = false;
		private static bool hasTriedToConnectOnce = false;

		/// <summary>
		/// Initialize tries the gaming network automatically only when no attempt was ever made or
		/// the last one succeeded, so a recorded failure stops later automatic attempts.
		/// </summary>
		private static readonly String GAMINGNETWORK_CONNECTION_ATTEMPTED = "GamingNetworkConnectionAttempted";
		private static readonly String GAMINGNETWORK_CONNECTION_DONE = "GamingNetworkConnectionDone";

		private static readonly String VisitingError = "view__visit_loading__error_impossible";
		private static readonly String VisitingVersionError = "view__visit_loading__error_version";

		private static readonly String GenericOkMessage = "generic__ok";
		private static readonly String FacebookConnectionErrorTitle = "view__social__cant_connect_title";
		private static readonly String FacebookConnectionErrorMessage = "view__social__cant_connect_message";

		private static readonly String RetryConnectionMessage = "popup__social__retry_connection__message";

		public static bool displayErrorMessages = false;
		public static bool displayImportantErrorMessages = false;
		
		/// <summary>
		/// Static throttles shared by every coroutine in the class. Each GetUserData call waits
		/// until more than 2 seconds have passed since the previous one, and each UpdateUserData
		/// call until more than 3.75 seconds have passed. Example: the last update was at t=10.0
		/// and a coroutine arrives at t=11.0; the elapsed 1.0 is &lt;= 3.75, so it waits 2.75 s,
		/// rechecks, and then stamps the new time.
		/// </summary>
		private static float lastTimeGetUserDataCalled = 0f;
		private static float waitBetweenGetUserDataCalled = 2.0f;
		
		private static float lastTimeUpdateUserDataCalled = 0f;
		private static float waitBetweenUpdateUserDataCalled = 3.75f;
		
		/// <summary>
		/// PlayerBasicInfo describes the signed-in player, and its PlayfabId is set on login.
		/// OnlinePlayerBasicInfo is filled from another PlayFab account in
		/// GetPlayfabBasicUserInformationSuccess for the PlayerBasicInfoRetrieved view.
		/// </summary>
		public PlayerBasicInfo PlayerBasicInfo = new PlayerBasicInfo();
		public PlayerBasicInfo OnlinePlayerBasicInfo = new PlayerBasicInfo();

		// In-memory cache for the save game, so we don't always need to load data from the DataManager's jsonStringCache
		private Dictionary<String, String> localUserSavegame = new Dictionary<string, string>();

		/// <summary>
		/// RetrievePlayerSaveGameInfo resets both entries to empty strings before its request, so
		/// the indexer lookups in ContinueLoadUserData find both keys even when the request fails.
		/// </summary>
		private Dictionary<PlayerSaveGameKeyType, String> playerSaveGameInfo = new Dictionary<PlayerSaveGameKeyType, string>();
		
		/// <summary>
		/// Keys that AsyncResetAllSaves deletes from the server; filled from SaveManager only when
		/// empty, and cleared after the deletions are sent.
		/// </summary>
		public List<String> userSaveGameKeys = new List<String>();

		/// <summary>
		/// AllowSaving gates PrepareToSaveGame and CanSaveGame and is turned off while an account
		/// change is in progress. IsInLoadingScreen follows the ParkLoading and ParkBeingEntered
		/// events. canManageFacebookConnection is false during a Facebook or gaming network change,
		/// which blocks friend visits and makes CompleteInitialization skip reloading the save.
		/// </summary>
		public Boolean AllowSaving = true;
		public Boolean IsInLoadingScreen = true;
		private bool canManageFacebookConnection = true;
		
		// Social Views Related
		public FriendPackChancesData packChance;
		/// <summary>
		/// The five visit chances copied out of packChance by CompleteInitialization, in order from
		/// chanceVisit1 to chanceVisit5.
		/// </summary>
		public int[] visitCardChances;

		public bool visitingLeaderboard;
		public bool IsFacebookConnectionActive;
		private bool facebookAuthenticatedEarlier;

		private List<FriendInfo> friendsList = new List<FriendInfo>();
		/// <summary>
		/// One-shot continuations that OnLoginToPlayfabSuccess checks in a fixed order; each
		/// handler removes itself from its delegate when it runs, so it runs for a single login.
		/// </summary>
		private Action onServerSaveGameTaken;
		private Action onLocalSaveGameTaken;
		private Action deleteServerPlayerDataCallback;
		private Action<String> onToggleGamingNetworkConnection;
		private Action onToggleGamingNetworkConnectionCallback;

		// Social Friend Data ready to be visited -- Data To Graphics
		public String FriendlyName;
		/// <summary>
		/// Filled by LoadDataForFriendVisit from the visited friend's basic info and read by the
		/// visit screens.
		/// </summary>
		public Texture2D FriendlyPicture;
		public int FriendlyLevel;
		public bool FriendlyVIP;
		public ulong FriendlyParkValue;
		public bool hasReceivedCardsFromVisiting;
		
		// Title News related
		public static readonly String TitleNewsId = "TitleNewsId";
		/// <summary>
		/// News items whose lower-cased title starts with this prefix are skipped by
		/// GetTitleNewsSuccess.
		/// </summary>
		private static readonly String TitleNewsDevPrefix = "dev_";
		private TitleNewsItem titleNews = null;

		// Used to reduce memory footprint
		private List<String> keyList = new List<string>();
		/// <summary>
		/// Reused across requests. updateUserDataRequest is shared because isUploadingData allows
		/// only one update at a time. currentPlayfabPackage holds the package being sent until a
		/// successful response clears it. playfabPublicData and playfabPrivateData queue packages
		/// waiting for upload.
		/// </summary>
		private UpdateUserDataRequest updateUserDataRequest = new UpdateUserDataRequest();
		private Dictionary<String, String> currentPlayfabPackage = new Dictionary<String, String>();
		private Dictionary<String, String> playfabPublicData = new Dictionary<String, String>();
		private Dictionary<String, String> playfabPrivateData = new Dictionary<String, String>();

		/// <summary>
		/// PlayFab ID returned by a gaming network login made to inspect another account;
		/// OnToggleGamingNetworkConnectionCallback reads it.
		/// </summary>
		private String onlinePlayfabIDGP;

		/// <summary>
		/// Set for the whole of AsyncResetAllSaves; ResetAllSaves ignores calls while it is true.
		/// </summary>
		public Boolean isResettingAllSaves = false;
		private Action ResetAllSavesCallbackAction = null;
		
		/// <summary>
		/// True while one UpdateUserData request is outstanding; SetPlayfabUserData refuses to send
		/// while it is set, and the upload loops yield until it clears.
		/// </summary>
		private bool isUploadingData = false;
		
		/// <summary>
		/// Arguments of GetPlayfabBasicUserInformation, kept in fields because the coroutine and
		/// its callbacks read them later.
		/// </summary>
		private String onlinePlayfabId;
		private bool isForFacebookSave;

		/// <summary>
		/// True between the ParkEntered and ParkExited events.
		/// </summary>
		private bool hasEnteredPark;

		/// <summary>
		/// Set on the first ParkBeingEntered. After that, Initialize skips logging in and only
		/// relinks accounts, and a new connection is linked to the current account instead of being
		/// logged into.
		/// </summary>
		private bool HasLoadedAtLeastOnce = false;

		/// <summary>
		/// Visit context kept for GetFriendUserDataSuccess, which runs after the asynchronous
		/// friend data request.
		/// </summary>
		private String currentFriendPlayfabID = null;

		private SocialViewFilters currentSelectedFilter;

		private Action onFriendDataReady = null;

		/// <summary>
		/// Held for the whole of UploadInBatchesAsynch and AsyncResetAllSaves so that batch uploads
		/// and resets run one at a time; FinishTrackPlayfabIdChanges also waits for it.
		/// </summary>
		private bool isInUploadingProcess = false;

		/// <summary>
		/// Kept for TrackPlayfabIdChangesSuccess, which needs the old ID after the asynchronous
		/// read completes.
		/// </summary>
		private String oldPlayfabIDValue;
		private String newPlayfabIDValue;

		/// <summary>
		/// Private so that instances are created only through Instance; the registrations made here
		/// are undone in OnDestroy.
		/// </summary>
		private SocialPlatformsManager ()
		{
			EventSystem.Register(this, typeof(GameStateEvent));
			PlayerBasicInfo.OnPlayfabIdChanged += OnPlayfabIdChanged;
		}

		/// <summary>
		/// Creates the single instance on first access; every caller shares its state.
		/// </summary>
		public static SocialPlatformsManager Instance {
			get {
				if (instance == null) {
					instance = new SocialPlatformsManager ();
				}
				return instance;
			}
			
		}

		/// <summary>
		/// Used by OnAppQuitting: saving needs the park to be past loading, saving to be allowed,
		/// and a PlayFab login.
		/// </summary>
		public bool CanSaveGame () {
			return !IsInLoadingScreen && AllowSaving && IsPlayfabConnected();
		}
		
		/// <summary>
		/// Unlike CanSaveGame, this ignores AllowSaving; overrideLoadingScreen lets a caller upload
		/// while the loading screen is still up.
		/// </summary>
		public bool CanUploadData (bool overrideLoadingScreen) {
			return (overrideLoadingScreen || !IsInLoadingScreen) && IsPlayfabConnected();
		}

		public bool CanManageFacebookConnection {
			get {
				return canManageFacebookConnection;
			}
		}

		public List<FriendInfo> GetFriendsList() {
			return friendsList;
		}
		
		public TitleNewsItem TitleNews {
			get {
				return this.titleNews;
			}
		}

		/// <summary>
		/// Returns false below level 2 or when the id stored under TitleNewsId in PlayerPrefs
		/// equals the current news id.
		/// </summary>
		public bool ShouldShowTitleNews () {
			return Account.Instance.PlayerLevel > 1 &&
				(this.titleNews != null && PlayerPrefs.GetString(TitleNewsId, string.Empty) != this.titleNews.NewsId);
		}

		/// <summary>
		/// Prefers the Facebook first name, then the gaming network player name, and falls back to
		/// "Player".
		/// </summary>
		public String GetPlayerName() {
			return IsFacebookConnectionActive && SPFacebook.Instance.userInfo != null ? SPFacebook.Instance.userInfo.FirstName : IsGamingNetworkConnected() ? UM_GameServiceManager.Instance.Player.Name : "Player";
		}

		/// <summary>
		/// Removes the subscriptions added by the constructor and by StartAnalytics.
		/// </summary>
		private void OnDestroy() {
			SocialEventManager.OnFriendsRetrieved -= SendFriendsAnalytics;
			SocialEventManager.OnFacebookAuthenticated -= SendFacebookConnectionAnalytics;
			SocialEventManager.OnGamingCenterAuthenticated -= SendGameCenterConnectionAnalytics;
			EventSystem.Unregister(this, new Type[] {
				typeof(GameStateEvent)
			});
			PlayerBasicInfo.OnPlayfabIdChanged -= OnPlayfabIdChanged;
		}

		/// <summary>
		/// After the first park load, skips logging in and only relinks accounts before finishing
		/// initialization. On a first launch on iOS or Android, it marks the gaming network attempt
		/// before trying; if that attempt fails, later launches go straight to AttemptFacebookInit.
		/// Other platforms always take the Facebook or device path.
		/// </summary>
		public void Initialize() {
			EventSystem.Dispatch(LoadingEvents.GameDataChecking, null);
			if (HasLoadedAtLeastOnce) {
				SocialAccountLinkingManager.LinkAllSocialAccounts(CompleteInitialization);
				return;
			}
			
			if (!PlayerPrefsX.GetBool(GAMINGNETWORK_CONNECTION_ATTEMPTED, false) || PlayerPrefsX.GetBool(GAMINGNETWORK_CONNECTION_DONE, false)) {
				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
					PlayerPrefsX.SetBool(GAMINGNETWORK_CONNECTION_ATTEMPTED, true);
					AttemptGamingNetworkInit();
					return;
				}
			}
			
			AttemptFacebookInit();
		}

		/// <summary>
		/// The sign-in result arrives through onSignInCompleted or onFailedConnection, whose
		/// handlers are registered before Init so that neither outcome is missed.
		/// </summary>
		private void AttemptGamingNetworkInit() {
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				socialNetwork = new GameCenterGamesSocial();
			} else if(Application.platform == RuntimePlatform.Android){
				socialNetwork = new GooglePlayGamesSocial();
			} else {
				ViewManager.Instance.AddView(ViewEnum.CommonDialog, new GameDialog("Cannot connect to Gaming Network in editor") {
					viewId = (int)ViewEnum.CommonDialog
				});
			}
			
			isConnectingToGamingNetwork = true;
			hasTriedToConnectOnce = true;

			RegisterGamingNetworkEvents();
			socialNetwork.Init();
		}
		
		/// <summary>
		/// Chooses the login path: Facebook when it is saved as connected, otherwise the gaming
		/// network when it is authenticated, otherwise the device ID.
		/// </summary>
		private void AttemptFacebookInit() {
			if (SaveManager.FacebookControlIsConnected) {
				InitFacebook();
			} else if (IsGamingNetworkConnected()) {
				LoginWithGamingNetwork();
			} else {
				LoginWithDeviceID();
			}
		}

		/// <summary>
		/// If a connection change was interrupted, drops the local Facebook state and allows
		/// connection management again before the reload.
		/// </summary>
		public void ExecuteChecksBeforeForcedReload() {
			if (!canManageFacebookConnection)
			{
				DisconnectFacebook();
				canManageFacebookConnection = true;
			}
		}

		public void ParkExited()
		{
			// The checksum of what was saved last is recorded before its coroutine stops.
			if (hasChangedSinceLastChecksumSet) {
				OnPlayerChecksumChanged(SaveManager.CalculateSaveGameChecksum());
				hasChangedSinceLastChecksumSet = false;
			}
			// Also stops the periodic save coroutine, so no timed upload runs while no park is
			// entered.
			StopCoroutines();
		}

		/// <summary>
		/// Runs once PlayFab login and account linking are done. It connects the store and
		/// analytics, fetches friends if Facebook is up, and loads the visit chances. While a
		/// connection change is in progress it reports the save as loaded at once; otherwise it
		/// checks the minimum version and then starts loading the save info.
		/// </summary>
		private void CompleteInitialization() {
			InAppPurchaseManager.Instance.ConnectToStore();
			AnalyticsWrapper.InitializeSDKs();
			
			if(IsFacebookConnected()) {
				StartPlayfabFriendsRetrieval();
			}

			packChance = GameDataManager.GetInstanceFromDatabase<FriendPackChancesData>("FriendPackChances", GameStatus.MainPark);
			this.visitCardChances = new int[5] { packChance.chanceVisit1, packChance.chanceVisit2, packChance.chanceVisit3, packChance.chanceVisit4, packChance.chanceVisit5 };
			
			if (!canManageFacebookConnection) {
				SocialEventManager.DispatchPlayerSaveGameLoaded(true);
			} else {
				TitleDataManager.Instance.LoadMinVersion(ContinuePlayerSaveGameLoading);
			}

			ViewManager viewManager = ViewManager.Instance;
			if (viewManager.IsActiveView(ViewEnum.SocialBlocker)) {
				viewManager.RemoveView(ViewEnum.SocialBlocker, null);
			}
		}

		/// <summary>
		/// Returns null unless the gaming network is authenticated.
		/// </summary>
		public String GetGamingNetworkID() {
			String localPlayerID = null;
			if(IsGamingNetworkConnected()) {
				localPlayerID = socialNetwork.GetUserId();
			}
			return localPlayerID;
		}

		/// <summary>
		/// The first call caches SystemInfo.deviceUniqueIdentifier in PlayerPrefs, so later logins
		/// send the same ID; an empty stored value counts as missing.
		/// </summary>
		public String GetDeviceID() {
			String deviceId = PlayerPrefs.GetString(PLAYER_LOCAL_ID_KEY);

			if (deviceId == null || deviceId.Length == 0) {
				deviceId = SystemInfo.deviceUniqueIdentifier;
				PlayerPrefs.SetString(PLAYER_LOCAL_ID_KEY, deviceId);
			}

			return deviceId;
		}

		/// <summary>
		/// CreateAccount is false, so this only logs into a PlayFab account already linked to the
		/// gaming identity. Any failure re-registers the sign-in handlers, which
		/// GamingNetworkPostConnectionHandling had removed, signs out of the gaming network and
		/// falls back to the device login.
		/// </summary>
		public void LoginWithGamingNetwork() {
			String localPlayerID = GetGamingNetworkID();

			if (Application.platform == RuntimePlatform.Android ) {

				LoginWithGoogleAccountRequest request = new LoginWithGoogleAccountRequest () {
					TitleId = PlayFabSettings.TitleId, 
					CreateAccount = false,
					ServerAuthCode = socialNetwork.GetServerOAuthCode()
				};

				try {
					PlayFabClientAPI.LoginWithGoogleAccount(request, OnLoginToPlayfabSuccess, OnLoginToGamingNetworkFailure);
				} catch (Exception) {
					RegisterGamingNetworkEvents();
					SignOut();
					LoginWithDeviceID();
				}
			} else if (Application.platform == RuntimePlatform.IPhonePlayer ) {

				LoginWithGameCenterRequest request = new LoginWithGameCenterRequest () {
					TitleId = PlayFabSettings.TitleId, 
					CreateAccount = false,
					PlayerId = localPlayerID
				};

				try {
					PlayFabClientAPI.LoginWithGameCenter (request, OnLoginToPlayfabSuccess, OnLoginToGamingNetworkFailure);
				} catch (Exception) {
					RegisterGamingNetworkEvents();
					SignOut();
					LoginWithDeviceID();
				}
			} else {
				RegisterGamingNetworkEvents();
				SignOut();
				LoginWithDeviceID();
			}
		}

		/// <summary>
		/// Sends the Facebook token only while the connection is active; CreateAccount is false,
		/// and a failure drops Facebook and falls back to the device login.
		/// </summary>
		private void LoginWithFacebook() {
			String accessToken = null;

			if (IsFacebookConnectionActive) {
				accessToken = SPFacebook.Instance.AccessToken;
			}

			LoginWithFacebookRequest request = new LoginWithFacebookRequest () {
				TitleId = PlayFabSettings.TitleId, 
				CreateAccount = false,
				AccessToken = accessToken
			};

			try {
				PlayFabClientAPI.LoginWithFacebook(request, OnLoginToPlayfabSuccess, OnLoginToFacebookFailure);
			} catch (Exception) {
				DisconnectFacebook();
				LoginWithDeviceID();
			}
		}

		public Boolean IsGamingNetworkConnected() {
			return socialNetwork != null && socialNetwork.IsAuthenticated();				
		}

		/// <summary>
		/// The last fallback, with CreateAccount true, so a PlayFab account is created if none
		/// exists. The editor and saves from update 26 or older use a custom ID; otherwise iOS uses
		/// the iOS device login and every other platform uses the Android one. Any failure reports
		/// the state and closes the game.
		/// </summary>
		public void LoginWithDeviceID() {
			String localDeviceID = GetDeviceID();

			if(Application.isEditor || GameVersionUtils.IsSavedGameFromUpdate26OrOlderVersion()) {

				LoginWithCustomIDRequest request = new LoginWithCustomIDRequest () {
					TitleId = PlayFabSettings.TitleId,
					CreateAccount = true,
					CustomId = localDeviceID
				};

				try {
					PlayFabClientAPI.LoginWithCustomID(request, OnLoginToPlayfabSuccess, OnLoginToPlayfabFailure);
				} catch (Exception) {
					SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
					SocialEventManager.DispatchPlayfabAuthenticated(false);
					SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginWithCustomID");
				}

			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {

				LoginWithIOSDeviceIDRequest request = new LoginWithIOSDeviceIDRequest () {
					TitleId = PlayFabSettings.TitleId,
					CreateAccount = true,
					DeviceId = localDeviceID
				};

				try {
					PlayFabClientAPI.LoginWithIOSDeviceID(request, OnLoginToPlayfabSuccess, OnLoginToPlayfabFailure);
				} catch (Exception) {
					SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
					SocialEventManager.DispatchPlayfabAuthenticated(false);
					SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginWithIOSDeviceID");
				}

			}else {

				LoginWithAndroidDeviceIDRequest request = new LoginWithAndroidDeviceIDRequest () {
					TitleId = PlayFabSettings.TitleId,
					CreateAccount = true,
					AndroidDeviceId = localDeviceID
				};

				try {
					PlayFabClientAPI.LoginWithAndroidDeviceID(request, OnLoginToPlayfabSuccess, OnLoginToPlayfabFailure);
				} catch (Exception) {
					SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
					SocialEventManager.DispatchPlayfabAuthenticated(false);
					SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginWithAndroidDeviceID");
				}
			}
		}

		/// <summary>
		/// The ID is not adopted while onToggleGamingNetworkConnection is pending, because that
		/// login only reveals which account the gaming identity belongs to. Only the first non-null
		/// continuation runs, in the order shown; with none set, the default path links accounts
		/// and completes initialization.
		/// </summary>
		private void OnLoginToPlayfabSuccess(LoginResult result) {
			if (onToggleGamingNetworkConnection == null) {
				PlayerBasicInfo.PlayfabId = result.PlayFabId;
			}
			
			if (onToggleGamingNetworkConnectionCallback != null) {
				onToggleGamingNetworkConnectionCallback();
			} else if (onToggleGamingNetworkConnection != null) {
				onToggleGamingNetworkConnection(result.PlayFabId);
			} else if (onServerSaveGameTaken != null) {
				onServerSaveGameTaken();
			} else if (onLocalSaveGameTaken != null) {
				onLocalSaveGameTaken();
			} else {
				SocialAccountLinkingManager.LinkAllSocialAccounts(CompleteInitialization);
			}
			
			SocialEventManager.DispatchPlayfabAuthenticated(true);
			SendGameVersionEvent();
		}

		/// <summary>
		/// Drops the Facebook state and continues with the device login.
		/// </summary>
		private void OnLoginToFacebookFailure(PlayFabError error) {
			DisconnectFacebook();
			LoginWithDeviceID();
		}
		
		/// <summary>
		/// Re-registers the sign-in handlers before signing out, then continues with the device
		/// login.
		/// </summary>
		private void OnLoginToGamingNetworkFailure (PlayFabError error) {
			RegisterGamingNetworkEvents();
			SignOut();
			LoginWithDeviceID();
		}

		/// <summary>
		/// A failed device login cannot be recovered from, so the game is closed with an error
		/// message.
		/// </summary>
		private void OnLoginToPlayfabFailure(PlayFabError error) {
			SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			SocialEventManager.DispatchPlayfabAuthenticated(false);
			SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginWithDeviceID");
		}
		
		/// <summary>
		/// Fire-and-forget PlayFab player event recording the running version; its result callbacks
		/// do nothing and a thrown exception is swallowed.
		/// </summary>
		private void SendGameVersionEvent() {
			var request = new WriteClientPlayerEventRequest() {
				EventName = "player_loaded_game",
				Body = new Dictionary<String, object>() {
					{ "GameVersion", Application.version }
				}
			};
			
			try {
				PlayFabClientAPI.WritePlayerEvent(request, OnSendGameVersionEventSuccess, OnSendGameVersionEventFail);
			} catch (Exception) { }
		}
		
		private void OnSendGameVersionEventSuccess(WriteEventResponse eventResult) {}
		private void OnSendGameVersionEventFail(PlayFabError eventError) {}

		/// <summary>
		/// Keeps the local progress: links the device, then deletes every server key.
		/// OnUpdateUserDataSuccess then uploads the local saves and finally runs
		/// deleteServerPlayerDataCallback.
		/// </summary>
		private void OnLocalSaveGameTaken() {
			onLocalSaveGameTaken -= OnLocalSaveGameTaken;
			SocialAccountLinkingManager.LinkDeviceToPlayfab(false);
			DeleteServerPlayerData();
		}

		/// <summary>
		/// Keeps the server progress: deletes the local saves and clears the stored checksum and
		/// timestamp. With both empty, ContinueLoadUserData finds no local match and downloads the
		/// server save after the park reload.
		/// </summary>
		private void OnServerSaveGameTaken() {
			onServerSaveGameTaken -= OnServerSaveGameTaken;
			SocialAccountLinkingManager.LinkDeviceToPlayfab(false);
			SaveManager.DeleteAllSaves();
			
			PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, string.Empty);
			PlayerPrefs.SetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY, string.Empty);

			AllowSaving = false;
			canManageFacebookConnection = true;
			
			//reload
			EventSystem.Dispatch(GameStateEvent.ReloadParkRequested, null);			
		}

		/// <summary>
		/// First reads all of the account's keys so that they can be deleted; any failure goes to
		/// OnUpdateUserDataFailure, which abandons the connection change.
		/// </summary>
		private void DeleteServerPlayerData() {
			if (IsPlayfabConnected()) {
				GetUserDataRequest request = new GetUserDataRequest();
				try {
					PlayFabClientAPI.GetUserData(request, OnGetUserDataSuccess, OnGetUserDataFailure);
				} catch (Exception) {
					OnUpdateUserDataFailure();
				}
			} else {
				OnUpdateUserDataFailure();
			}
		}

		/// <summary>
		/// Collects every returned key; with nothing stored, it moves straight to the local upload.
		/// </summary>
		private void OnGetUserDataSuccess(GetUserDataResult result) {
			if (IsPlayfabConnected()) {
				var keysToRemove = new List<String>();

				foreach (var dicItem in result.Data) {
					keysToRemove.Add(dicItem.Key);
				}

				if (keysToRemove.Count > 0) {
					CoroutineRunner.RunCoroutine(DeleteServerPlayerDataCoroutine(keysToRemove));	
				} else {
					OnUpdateUserDataSuccess();
				}
			} else {
				OnUpdateUserDataFailure();
			}
		}
		
		private void OnGetUserDataFailure(PlayFabError error) {
			OnUpdateUserDataFailure();
		}

		/// <summary>
		/// Drops any queued uploads, waits once for the update throttle, then sends the deletions
		/// in chunks of at most MAX_NUM_PACKAGES_SUPPORTED keys, starting each chunk only when no
		/// request is in flight. OnUpdateUserDataSuccess runs after the last chunk is sent, without
		/// waiting for its response.
		/// </summary>
		private IEnumerator DeleteServerPlayerDataCoroutine(List<String> keysToRemove) {
			if (IsPlayfabConnected()) {
				playfabPublicData.Clear();
				playfabPrivateData.Clear();

				float currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
				while (currentWaitBetweenUpdateUserDataCalled <= waitBetweenUpdateUserDataCalled) {
					yield return new WaitForSeconds(waitBetweenUpdateUserDataCalled - currentWaitBetweenUpdateUserDataCalled);
					currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
				}
				lastTimeUpdateUserDataCalled = Time.unscaledTime;

				var sublist = SocialPlatformsUtil.splitList(keysToRemove, SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED);
				for (int i = 0; i < sublist.Count; i++) {
					while (isUploadingData) {
						yield return null;
					}
					SetPlayfabUserData(null, sublist[i]);
				}
				OnUpdateUserDataSuccess();
			} else {
				OnUpdateUserDataFailure();
			}
		}

		/// <summary>
		/// Reloads every local save into localUserSavegame and queues it for upload;
		/// deleteServerPlayerDataCallback runs when that upload finishes, or at once if uploading
		/// is not possible.
		/// </summary>
		private void OnUpdateUserDataSuccess () {
			SaveManager.GetAllLocalSaves (ref localUserSavegame);
			ForceLocalGameUpload(deleteServerPlayerDataCallback);
		}

		/// <summary>
		/// Abandons the connection change: reports the status change as finished, allows connection
		/// management again and removes the blocker view.
		/// </summary>
		private void OnUpdateUserDataFailure() {
			SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			canManageFacebookConnection = true;
			ViewManager.Instance.RemoveView(ViewEnum.SocialBlocker);
		}

		/// <summary>
		/// Records the success so that Initialize keeps trying the gaming network automatically on
		/// later launches.
		/// </summary>
		private void OnGamingNetworkPlayerConnected (bool success) {			
			AllowSaving = true;
			PlayerPrefsX.SetBool(GAMINGNETWORK_CONNECTION_DONE, true);
			gamingNetworkConnected = true;
			isConnectingToGamingNetwork = false;

			GamingNetworkPostConnectionHandling();
			SocialEventManager.DispatchGamingCenterAuthenticated(true);
		}

		/// <summary>
		/// Records the failure persistently, which stops automatic attempts in Initialize, and
		/// clears the last-session flag in the user settings.
		/// </summary>
		private void OnGamingNetworkPlayerFailedConnection () {
			AllowSaving = true;
			if(isConnectingToGamingNetwork) {				
				isConnectingToGamingNetwork = false;
			}
			PlayerPrefsX.SetBool(GAMINGNETWORK_CONNECTION_DONE, false);
			gamingNetworkConnected = false;
			
			UserSettingsData settingsData = Settings.Instance.UserSettingsData;
			settingsData.gamingNetworkAuthenticatedLastSession = false;
			settingsData.SaveSettings();

			GamingNetworkPostConnectionHandling();
			SocialEventManager.DispatchGamingCenterAuthenticated(false);
		}

		/// <summary>
		/// Unregisters the sign-in handlers so that each outcome is handled once. Before the first
		/// park load, it continues the login chain through Facebook or its fallbacks. Afterwards, a
		/// connected network is checked through the linking manager, whose result arrives through
		/// the two link events; otherwise the flags are restored and the blocker removed.
		/// </summary>
		private void GamingNetworkPostConnectionHandling() {
			UnregisterGamingNetworkEvents();

			if (!HasLoadedAtLeastOnce) {
				if (!IsFacebookConnected()) {
					AttemptFacebookInit();
				} else {
					LoginWithFacebook();
				}
			} else if (IsGamingNetworkConnected()) {
				SocialAccountLinkingManager.OnGamingNetworkAccountLinked += OnGamingNetworkAccountLinked;
				SocialAccountLinkingManager.OnGamingNetworkAccountLinkFailed += OnGamingNetworkAccountLinkFailed;
				SocialAccountLinkingManager.GetAccountInfo(false, null);
			} else {
				AllowSaving = true;
				canManageFacebookConnection = true;
				ViewManager.Instance.RemoveView(ViewEnum.SocialBlocker);
			}
		}

		/// <summary>
		/// Also removes itself from deleteServerPlayerDataCallback, where
		/// TakeLocalSaveGameOnGamingNetworkConnected may have added it, then reruns initialization
		/// with the linked account.
		/// </summary>
		private void OnGamingNetworkAccountLinked() {
			deleteServerPlayerDataCallback -= OnGamingNetworkAccountLinked;
			SocialAccountLinkingManager.OnGamingNetworkAccountLinked -= OnGamingNetworkAccountLinked;
			SocialAccountLinkingManager.OnGamingNetworkAccountLinkFailed -= OnGamingNetworkAccountLinkFailed;
			
			CompleteInitialization();
			canManageFacebookConnection = true;
		}

		/// <summary>
		/// On a link failure, logs into PlayFab with the gaming identity; the pending
		/// onToggleGamingNetworkConnection makes OnLoginToPlayfabSuccess pass that account's ID
		/// here instead of adopting it.
		/// </summary>
		private void OnGamingNetworkAccountLinkFailed() {
			SocialAccountLinkingManager.OnGamingNetworkAccountLinked -= OnGamingNetworkAccountLinked;
			SocialAccountLinkingManager.OnGamingNetworkAccountLinkFailed -= OnGamingNetworkAccountLinkFailed;
			onToggleGamingNetworkConnection += OnToggleGamingNetworkConnection;

			LoginWithGamingNetwork();
		}

		/// <summary>
		/// Keeps the other account's ID, then logs back in by device ID. That login's success
		/// reaches OnToggleGamingNetworkConnectionCallback, and because this delegate is now empty,
		/// the device account's ID is adopted.
		/// </summary>
		private void OnToggleGamingNetworkConnection(String onlinePlayfabID) {
			onToggleGamingNetworkConnection -= OnToggleGamingNetworkConnection;

			onlinePlayfabIDGP = onlinePlayfabID;
			
			onToggleGamingNetworkConnectionCallback += OnToggleGamingNetworkConnectionCallback;
			LoginWithDeviceID();
		}
		
		/// <summary>
		/// Without a captured ID, links the gaming network to the current account; otherwise it
		/// fetches the other account's basic info for the PlayerBasicInfoRetrieved view.
		/// </summary>
		private void OnToggleGamingNetworkConnectionCallback() {
			onToggleGamingNetworkConnectionCallback -= OnToggleGamingNetworkConnectionCallback;
			
			if (onlinePlayfabIDGP == null) {
				SocialAccountLinkingManager.OnGamingNetworkAccountLinked += OnGamingNetworkAccountLinked;
				SocialAccountLinkingManager.LinkGamingNetworkToPlayfab(false);
			} else {
				GetPlayfabBasicUserInformation(onlinePlayfabIDGP, false);
			}
		}

		/// <summary>
		/// Adding a handler twice makes it run twice, so callers pair this with
		/// UnregisterGamingNetworkEvents, which GamingNetworkPostConnectionHandling calls on every
		/// outcome.
		/// </summary>
		private void RegisterGamingNetworkEvents() {
			socialNetwork.onSignInCompleted += OnGamingNetworkPlayerConnected;
			socialNetwork.onFailedConnection += OnGamingNetworkPlayerFailedConnection;
		}

		private void UnregisterGamingNetworkEvents() {
			socialNetwork.onSignInCompleted -= OnGamingNetworkPlayerConnected;
			socialNetwork.onFailedConnection -= OnGamingNetworkPlayerFailedConnection;
		}

		/// <summary>
		/// When connected, iOS shows an information dialog only, while other platforms ask for
		/// confirmation and disconnect on accept. When not connected, iOS shows a dialog after an
		/// earlier attempt; otherwise the connection starts after an internet check.
		/// </summary>
		public void ToggleGamingNetworkConnectionStatus() {
			if(IsGamingNetworkConnected()) {
				Localization localization = Localization.Instance;
				GameDialog gameDialog;

				if(Application.platform == RuntimePlatform.IPhonePlayer) {
					gameDialog = new GameDialog(localization.GetLocalizedString("popup__gamecenter_disconnect__message")) {
						title = localization.GetLocalizedString("popup__gamecenter_disconnect__title"),
						shouldDismissOnButtonClicked = true,
						acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyOk),
						closeButtonEnabled = false,
						viewId = (int)ViewEnum.CommonDialog
					};
				} else {
					gameDialog = new GameDialog(localization.GetLocalizedString("popup__googleplaygames_disconnect__message")) {
						title = localization.GetLocalizedString("popup__googleplaygames_disconnect__title"),
						acceptButtonCallback = AcceptToggleGamingNetworkConnectionStatus,
						acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyYes),
						viewId = (int)ViewEnum.CommonDialog
					};
				}

				ViewManager.Instance.AddView(ViewEnum.CommonDialog, gameDialog);
			} else {
				if (hasTriedToConnectOnce && Application.platform == RuntimePlatform.IPhonePlayer) {
					Localization localization = Localization.Instance;

					GameDialog gameDialog = new GameDialog(localization.GetLocalizedString("popup__gamecenter_connect__message")) {
						title = localization.GetLocalizedString("popup__gamecenter_connect__title"),
						shouldDismissOnButtonClicked = true,
						acceptButtonString = localization.GetLocalizedString(ParkConstants.LocalizationKeyOk),
						closeButtonEnabled = false,
						viewId = (int)ViewEnum.CommonDialog
					};

					ViewManager.Instance.AddView(ViewEnum.CommonDialog, gameDialog);
				} else {
					CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleGamingNetworkConnectionStatus());
				}
			}
		}

		private void AcceptToggleGamingNetworkConnectionStatus(System.Object data) {
			CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleGamingNetworkConnectionStatus());
		}

		/// <summary>
		/// If the last check failed, keeps asking ConnectionManager to start a check until it
		/// accepts, then waits until it is done. Still being offline closes the game.
		/// </summary>
		private IEnumerator CheckInternetConnectionAndToggleGamingNetworkConnectionStatus() {
			if (!ConnectionManager.GetLastInternetConnectionCheckResult()) {
				while (!ConnectionManager.StartCheckForInternetConnection(string.Empty)) {
					yield return null;
				}
				while (!ConnectionManager.checkingDone) {
					yield return null;
				}
			}

			if (!ConnectionManager.GetLastInternetConnectionCheckResult()) {
				SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "SocialPlatformsManager:CheckInternetConnectionAndToggleGamingNetworkConnectionStatus");
			} else {
				DoToggleGamingNetworkConnectionStatus();
			}
		}

		/// <summary>
		/// Ignored during the loading screen. It blocks the UI and turns off saving and connection
		/// management until the change finishes. Disconnecting unlinks the account and then signs
		/// out; connecting starts init, whose outcome reaches GamingNetworkPostConnectionHandling.
		/// </summary>
		private void DoToggleGamingNetworkConnectionStatus() {
			if (IsInLoadingScreen) {
				return;
			}

			ViewManager viewManager = ViewManager.Instance;
			if (!viewManager.IsActiveView(ViewEnum.SocialBlocker)) {
				viewManager.AddView(ViewEnum.SocialBlocker);
			}
			AllowSaving = false;
				canManageFacebookConnection = false;

			if(IsGamingNetworkConnected()) {
				SocialAccountLinkingManager.UnLinkGamingNetworkAccountToPlayfab(OnGamingNetworkAccountUnLinked);
			} else {
				AttemptGamingNetworkInit();
			}
		}

		/// <summary>
		/// Re-registers the sign-in handlers before signing out, so any sign-in event that follows
		/// reaches this class.
		/// </summary>
		private void OnGamingNetworkAccountUnLinked () {
			RegisterGamingNetworkEvents();
			SignOut();
		}

		/// <summary>
		/// Signs out and drops pending link handlers; on iOS it then runs the failure handler
		/// directly to restore the flags and continue the login chain.
		/// </summary>
		public void CancelGamingNetworkConnection () {
			RegisterGamingNetworkEvents();

			SignOut();

			SocialAccountLinkingManager.OnGamingNetworkAccountLinked -= OnGamingNetworkAccountLinked;
			SocialAccountLinkingManager.OnGamingNetworkAccountLinkFailed -= OnGamingNetworkAccountLinkFailed;

			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				OnGamingNetworkPlayerFailedConnection();
			}
		}

		private void SignOut() {
			if (socialNetwork != null) {
				socialNetwork.SignOut();
			}
		}

		/// <summary>
		/// Keeps the local progress for a newly connected gaming account. During loading it only
		/// links the network to the current account. Otherwise it logs into the gaming account;
		/// OnLocalSaveGameTaken then wipes that account's server data and uploads the local saves,
		/// and OnGamingNetworkAccountLinked runs last.
		/// </summary>
		public void TakeLocalSaveGameOnGamingNetworkConnected() {
			ViewManager viewManager = ViewManager.Instance;
			if (!viewManager.IsActiveView(ViewEnum.SocialBlocker)) {
				viewManager.AddView(ViewEnum.SocialBlocker);
			}
			AllowSaving = true;
			canManageFacebookConnection = false;
			
			if (IsInLoadingScreen) {
				SocialAccountLinkingManager.OnGamingNetworkAccountLinked += OnGamingNetworkAccountLinked;
				SocialAccountLinkingManager.LinkGamingNetworkToPlayfab(false);
			} else {
				deleteServerPlayerDataCallback += OnGamingNetworkAccountLinked;
				onLocalSaveGameTaken += OnLocalSaveGameTaken;
				LoginWithGamingNetwork();
			}
		}

		/// <summary>
		/// Keeps the server progress. During loading it links, deletes the local saves, clears the
		/// stored checksum and timestamp, and reinitializes, which downloads the server save.
		/// Otherwise it logs in and OnServerSaveGameTaken reloads the park.
		/// </summary>
		public void TakeServerSaveGameOnGamingNetworkConnected() {
			if (IsInLoadingScreen) {
				SocialAccountLinkingManager.LinkGamingNetworkToPlayfab(false);
				SaveManager.DeleteAllSaves();
				
				PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, string.Empty);
				PlayerPrefs.SetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY, string.Empty);
				CompleteInitialization();
			} else {
				onServerSaveGameTaken += OnServerSaveGameTaken;
				LoginWithGamingNetwork();
			}
		}

		/// <summary>
		/// Any exception from the PlayFab client is treated as not logged in.
		/// </summary>
		public bool IsPlayfabConnected() {
			try {
				return PlayFabClientAPI.IsClientLoggedIn();
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Asks PlayFab for the friends list including Facebook friends; does nothing when not
		/// logged in.
		/// </summary>
		public void StartPlayfabFriendsRetrieval() {
			if (IsPlayfabConnected()) {
				GetFriendsListRequest request = new GetFriendsListRequest {
					IncludeFacebookFriends = true
				};
				try {
					PlayFabClientAPI.GetFriendsList(request, GetFriendsListSuccess, GetFriendsListFailure);
				} catch (Exception) { }
			}
		}

		/// <summary>
		/// Removes both Facebook and gaming network entries, then rebuilds the list with every
		/// friend tagged as Facebook and named from its Facebook info. Each friend starts its own
		/// data and picture loads, and the achievement goal receives the new count.
		/// </summary>
		private void GetFriendsListSuccess(GetFriendsListResult result) {
			CleanFriendsList(SocialNetworkType.Facebook);
			CleanFriendsList(SocialNetworkType.GamingNetwork);
			
			for (int e = 0; e < result.Friends.Count; e++) {
				FriendInfo friend = new FriendInfo();

				PlayFab.ClientModels.FriendInfo friendInfo = result.Friends[e];

				friend.Name = friendInfo.FacebookInfo.FullName;
				friend.PlayfabInfo = friendInfo;
				friend.SocialNetworkOrigin = SocialNetworkType.Facebook;
				friend.GetPlayfabUserData(null);
				friend.LoadProfileImage();
				
				friendsList.Add(friend);
			}
			
			EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.FriendsCount, friendsList.Count);
			
			SocialEventManager.DispatchFriendsRetrieved();
		}

		private void GetFriendsListFailure(PlayFabError error) {}

		/// <summary>
		/// This action is highly destructive by erasing the user playfab cloud save. 
		/// Please only use it with appropriate feedback to the player
		/// </summary>
		/// <param name="OnSuccessAction">The callback Action which will be invoked at the end of the successful save</param>
		private void ForceLocalGameUpload(Action OnSuccessAction, bool overrideLoadingScreen = false) {
			// Queues every cached local save, as private unless keyIsPublic says otherwise, then
			// runs a server save. When upload is not possible the callback runs at once;
			// PrepareToSaveGame also drops entries while AllowSaving is false.
			if (CanUploadData(overrideLoadingScreen)) {
				foreach(KeyValuePair<String, String> data in localUserSavegame) {
					PrepareToSaveGame(data.Key, data.Value, !SocialPlatformsUtil.keyIsPublic(data.Key.ToString()), overrideLoadingScreen);
				}

				DoServerSave(OnSuccessAction);
			} else if (OnSuccessAction != null) {
				OnSuccessAction();
			}
		}

		/// <summary>
		/// A call made while a reset is running is ignored, and its callback is dropped.
		/// </summary>
		public void ResetAllSaves(Action CallbackAction = null) {
			if (!isResettingAllSaves) {
				ResetAllSavesCallbackAction = CallbackAction;
				CoroutineRunner.RunCoroutine(AsyncResetAllSaves());
			}
		}

		/// <summary>
		/// Waits for any batch upload, clears the local checksum and timestamp, and deletes server
		/// keys in throttled chunks, including the checksum and timestamp keys. Local saves are
		/// deleted even without a PlayFab login. The callback runs only once the last request has
		/// returned.
		/// </summary>
		private IEnumerator AsyncResetAllSaves() {
			while (isInUploadingProcess) {
				yield return null;
			}
			isInUploadingProcess = true;
			isResettingAllSaves = true;
			
			PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, string.Empty);
			PlayerPrefs.SetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY, string.Empty);

			if (IsPlayfabConnected()) {
				if (userSaveGameKeys == null || userSaveGameKeys.Count == 0) {
					userSaveGameKeys = new List<string>();
					SaveManager.GetAllSaveGameNames (userSaveGameKeys, "0");
				}
				userSaveGameKeys.Add(PLAYER_SAVE_GAME_CHECKSUM_KEY);
				userSaveGameKeys.Add(PLAYER_SAVE_GAME_TIMESTAMP_KEY);

				playfabPublicData.Clear();
				playfabPrivateData.Clear();

				float currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
				while (currentWaitBetweenUpdateUserDataCalled <= waitBetweenUpdateUserDataCalled) {
					yield return new WaitForSeconds(waitBetweenUpdateUserDataCalled - currentWaitBetweenUpdateUserDataCalled);
					currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
				}
				lastTimeUpdateUserDataCalled = Time.unscaledTime;

				var sublist = SocialPlatformsUtil.splitList(userSaveGameKeys, SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED);
				for (int i = 0; i < sublist.Count; i++) {
					while (isUploadingData) {
						yield return null;
					}
					SetPlayfabUserData(null, sublist[i]);
				}

				userSaveGameKeys.Clear();
			}

			SaveManager.DeleteAllSaves();

			if (ResetAllSavesCallbackAction != null) {
				while (isUploadingData) {
					yield return null;
				}
				ResetAllSavesCallbackAction();
			}			
			ResetAllSavesCallbackAction = null;

			isResettingAllSaves = false;
			isInUploadingProcess = false;
		}

		/// <summary>
		/// Sends the private queue first, then the public one. Before each pass, pending changes
		/// refresh the checksum, timestamp and version in the public queue, so they go out in the
		/// public pass. Each round moves up to MAX_NUM_PACKAGES_SUPPORTED keys into
		/// currentPlayfabPackage; with a limit of 10, 25 pending keys go out as 10, 10 and 5. A
		/// package that was not cleared by a successful send is sent again instead of taking new
		/// keys.
		/// </summary>
		private IEnumerator UploadInBatchesAsynch(Action callbackAction = null) {
			while (isInUploadingProcess) {
				yield return null;
			}
			isInUploadingProcess = true;
			
			for (int privacyIndex = 0; privacyIndex < 2; privacyIndex++) {
				if (hasChangedSinceLastChecksumSet) {
					String checksum, timestamp;
					CalculatePlayerSaveGameInfo(true, out checksum, out timestamp);
					CalculateAndSetPlayerSaveGameInfo(true, checksum, timestamp, true);
				}

				bool isPrivate = privacyIndex == 0;
				Dictionary<String, String> saveDictionary = (isPrivate ? playfabPrivateData : playfabPublicData);

				while (saveDictionary.Count > 0) {
					while (isUploadingData) {
						yield return null;
					}
					
					if (currentPlayfabPackage.Count == 0) {
						keyList.Clear();
						keyList.AddRange(saveDictionary.Keys);
						for (int i = 0, size = keyList.Count; i < SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED && i < size; i++) {
							String key = keyList[i];
							currentPlayfabPackage.Add(key, saveDictionary[key]);
							saveDictionary.Remove(key);
						}
					}

					float currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
					while (currentWaitBetweenUpdateUserDataCalled <= waitBetweenUpdateUserDataCalled) {
						yield return new WaitForSeconds(waitBetweenUpdateUserDataCalled - currentWaitBetweenUpdateUserDataCalled);
						currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
					}
					lastTimeUpdateUserDataCalled = Time.unscaledTime;

					UploadDataWithRetries(currentPlayfabPackage, isPrivate, MAX_RETRIES_COUNT);
				}
			}

			while (isUploadingData) {
				yield return null;
			}

			if(callbackAction != null) {
				callbackAction();
			}
			isInUploadingProcess = false;
		}

		/// <summary>
		/// Each failed send retries with one fewer attempt and shows the wifi warning unless
		/// notifications are delayed. Starting from 3, at most three sends are made; at 0 only the
		/// warning is shown. If SetPlayfabUserData refuses because another request is in flight,
		/// nothing is sent and no callback runs.
		/// </summary>
		private void UploadDataWithRetries(Dictionary<String, String> playfabPackage, bool IsPrivate, int retries) {
			if (retries > 0) {
				SetPlayfabUserData(playfabPackage, null, null, () => {
					UploadDataWithRetries(playfabPackage, IsPrivate, --retries);
					if (!ConnectionManager.NotificationIsDelayed) {
						CoroutineRunner.RunCoroutine(ShowWifiWarning());
					}
				}, IsPrivate);
			} else if (!ConnectionManager.NotificationIsDelayed) {
				CoroutineRunner.RunCoroutine(ShowWifiWarning());
			}
		}

		/// <summary>
		/// Returns false without sending when a request is in flight, PlayFab is not logged in, or
		/// there is nothing to write or remove. A non-null key list makes it a private deletion
		/// with no data. isUploadingData is cleared in both callbacks and on exception, and a
		/// success also empties currentPlayfabPackage. It returns true once the call was attempted,
		/// even if it threw.
		/// </summary>
		private Boolean SetPlayfabUserData(Dictionary<String, String> playfabData, List<String> keysToRemove = null, Action OnSuccessAction = null, Action OnFailAction = null, bool IsPrivate = false) {
			if (isUploadingData || !IsPlayfabConnected() || ((playfabData == null || playfabData.Count == 0) && (keysToRemove == null || keysToRemove.Count == 0))) {
				return false;
			}
			isUploadingData = true;

			// Prepare Request & dictionary for when the server gets called back
			UpdateUserDataRequest request = null;
			if (keysToRemove != null) {
				request = updateUserDataRequest;
				request.KeysToRemove = keysToRemove;
				request.Data = null;
				request.Permission = UserDataPermission.Private;
			} else {
				request = updateUserDataRequest;
				request.KeysToRemove = null;
				request.Data = playfabData;
				request.Permission = (IsPrivate ? UserDataPermission.Private : UserDataPermission.Public);
			}

			try {
				PlayFabClientAPI.UpdateUserData(request, result => {
					isUploadingData = false;
					currentPlayfabPackage.Clear();
					if(OnSuccessAction != null) {
						OnSuccessAction();
					}
				}, error => {
					isUploadingData = false;
					if(OnFailAction != null) {
						OnFailAction();
					}
				});
			} catch (Exception) {
				isUploadingData = false;
			}

			return true;
		}

		/// <summary>
		/// Stores the target ID and the Facebook flag in fields, because the coroutine and its
		/// callbacks read them later.
		/// </summary>
		public void GetPlayfabBasicUserInformation(String userPlayfabID, Boolean isForFacebookSave) {
			this.isForFacebookSave = isForFacebookSave;
			
			onlinePlayfabId = userPlayfabID;

			CoroutineRunner.RunCoroutine(GetPlayfabBasicUserInformationCoroutine());
		}
		
		/// <summary>
		/// When not logged in it yields one frame and continues. It requests only the basic info
		/// key, for onlinePlayfabId or, when that is empty, the player's own ID.
		/// </summary>
		private IEnumerator GetPlayfabBasicUserInformationCoroutine() {
			if (!IsPlayfabConnected()) {
				yield return null;
			}

			List<String> basicInfoKey = new List<String>();
			basicInfoKey.Add(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab);
			
			var request = new GetUserDataRequest {
				PlayFabId = onlinePlayfabId == null || onlinePlayfabId.Length == 0 ? PlayerBasicInfo.PlayfabId : onlinePlayfabId,
				Keys = basicInfoKey
			};

			float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			while (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
				yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
				currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			}
			lastTimeGetUserDataCalled = Time.unscaledTime;
			
			try {
				PlayFabClientAPI.GetUserData(request, GetPlayfabBasicUserInformationSuccess, GetPlayfabBasicUserInformationFailure);
			} catch (Exception) {
				GetPlayfabBasicUserInformationFailure(null);
			}
		}

		/// <summary>
		/// With no data, shows a fresh record carrying only the ID. Otherwise the value is read
		/// from its second character, decompressed and parsed as JSON into the online info. Saving
		/// is then turned off, and the HUD is cleared only in the park with no connection change in
		/// progress.
		/// </summary>
		private void GetPlayfabBasicUserInformationSuccess(GetUserDataResult result) {			
			if(result.Data == null || result.Data.Count == 0) {
				OnlinePlayerBasicInfo = new PlayerBasicInfo();
				OnlinePlayerBasicInfo.PlayfabId = onlinePlayfabId;
			} else {
				PlayerBasicInfoSaveData friendPlayerBasicInfo = new PlayerBasicInfoSaveData ();

				var playerBasicInfo = result.Data[PlayerBasicInfo.PlayerBasicInfoKeyPlayfab].Value.Substring(1);
				JsonUtility.FromJsonOverwrite (SaveFileUtils.DecompressSaveFileString(playerBasicInfo), friendPlayerBasicInfo);
				OnlinePlayerBasicInfo.PlayfabId = onlinePlayfabId;
				OnlinePlayerBasicInfo.Level = friendPlayerBasicInfo.playerLevel;
				OnlinePlayerBasicInfo.VIP = friendPlayerBasicInfo.VIP;
				OnlinePlayerBasicInfo.ParkValue = friendPlayerBasicInfo.GetParkValue();
				OnlinePlayerBasicInfo.MiniGamesScore = friendPlayerBasicInfo.miniGamesScore;
				OnlinePlayerBasicInfo.Coins = friendPlayerBasicInfo.GetCoins();
				OnlinePlayerBasicInfo.Tickets = friendPlayerBasicInfo.GetTickets();
				OnlinePlayerBasicInfo.SetPlayerName(friendPlayerBasicInfo.playerName, false);
			}
			
			ViewManager.Instance.AddView(ViewEnum.PlayerBasicInfoRetrieved, isForFacebookSave);
			AllowSaving = false;
			if (hasEnteredPark && canManageFacebookConnection) {
				MainHUDView.ClearScreen();
			}
		}

		/// <summary>
		/// Restores saving and connection management, reports the Facebook status change as
		/// finished when this was a Facebook flow, and removes the blocker view.
		/// </summary>
		private void GetPlayfabBasicUserInformationFailure(PlayFabError error) {
			AllowSaving = true;
			canManageFacebookConnection = true;
			if (isForFacebookSave) {
				SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			}
			ViewManager.Instance.RemoveView(ViewEnum.SocialBlocker);
		}
		
		/// <summary>
		/// Refuses the visit with a toast while a connection change is in progress, without
		/// changing views.
		/// </summary>
		public bool CanVisitFriendPark () {
			if (canManageFacebookConnection) {
				return true;
			}
			ShowUnableToVisitWarning(VisitingError, false);
			return false;
		}

		/// <summary>
		/// Adds the toast only if none is showing; by default it also returns from the results view
		/// to the details view.
		/// </summary>
		private void ShowUnableToVisitWarning (String messageId, bool shouldSendGiftCloseDialog = true) {
			ViewManager viewManager = ViewManager.Instance;
			if (!viewManager.IsActiveView(ViewEnum.CommonToast)) {
				viewManager.AddView(ViewEnum.CommonToast, Localization.Instance.GetLocalizedString(messageId));
			}
			if (shouldSendGiftCloseDialog) {
				viewManager.RemoveView(ViewEnum.SocialDetailsResults);
				viewManager.AddView(ViewEnum.SocialDetails);
			}
		}

		/// <summary>
		/// Keys is null, so the request returns all of the friend's user data.
		/// </summary>
		public void InitializeFriendVisit (String friendPlayfabID, SocialViewFilters selectedFilter, Action onFriendDataReady) {
			currentFriendPlayfabID = friendPlayfabID;
			currentSelectedFilter = selectedFilter;
			this.onFriendDataReady = onFriendDataReady;
			
			GetUserDataRequest request = new GetUserDataRequest { PlayFabId = friendPlayfabID, Keys = null };

			try {
				PlayFabClientAPI.GetUserData(request, GetFriendUserDataSuccess, GetFriendUserDataFailure);
			} catch (Exception) { }
		}

		/// <summary>
		/// Records the visited friend after LoadDataForFriendVisit has run, including when the
		/// visit was aborted.
		/// </summary>
		private void GetFriendUserDataSuccess(GetUserDataResult result) {
			LoadDataForFriendVisit(result.Data, currentSelectedFilter, onFriendDataReady);
			VisitingGiftManager.Instance.visitedFriendId = currentFriendPlayfabID;
		}
		
		private void GetFriendUserDataFailure(PlayFabError error) {
			DebugTools.LogError("GetFriendUserDataSuccess -- There was an error while trying to gather the friend's data.");
		}

		private void LoadDataForFriendVisit(Dictionary<String, UserDataRecord> friendlyData, SocialViewFilters selectedFilter, Action onFriendDataReady) {
			// Aborts unless the basic info, park, expansion, world and simulation keys are all
			// present; a missing version key does not block the visit.
			if (!friendlyData.ContainsKey(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab) 
			    || !friendlyData.ContainsKey(ParkKeyPlayfab) 
			    || !friendlyData.ContainsKey(ParkExpansionKeyPlayfab)
			    || !friendlyData.ContainsKey(WorldKeyPlayfab) 
			    || !friendlyData.ContainsKey(SimulationKeyPlayfab)) {
				DebugTools.LogError("There was an error while getting the friend's playfab data, aborting the visit.");
				ShowUnableToVisitWarning(VisitingError);
				return;
			}
			
			UserDataRecord friendPlayfabVersion;
			if (friendlyData.TryGetValue(PLAYER_SAVE_GAME_VERSION_KEY, out friendPlayfabVersion) && GameVersionUtils.IsFriendVersionIncompatible(friendPlayfabVersion.Value)) {
				ShowUnableToVisitWarning(VisitingVersionError);
				return;
			}

			PlayerBasicInfoSaveData friendPlayerBasicInfo = new PlayerBasicInfoSaveData ();
			
			// Every stored value is read from its second character on before decompression. Each
			// part is written as a friendly save and removed from the dictionary, so only extra
			// files remain afterwards. A decoding failure stops the visit after the earlier parts
			// were already written.
			var playerBasicInfo = friendlyData[PlayerBasicInfo.PlayerBasicInfoKeyPlayfab].Value.Substring(1);
			try {
				JsonUtility.FromJsonOverwrite (SaveFileUtils.DecompressSaveFileString(playerBasicInfo), friendPlayerBasicInfo);
			} catch {
				DebugTools.LogError("Unable to decipher the friend's PlayerBasicInfoSaveData playfab JSON.");
				ShowUnableToVisitWarning(VisitingError);
				return;
			}
			friendPlayerBasicInfo.FriendlySave();
			FriendlyName = friendPlayerBasicInfo.playerName;
			FriendlyLevel = friendPlayerBasicInfo.playerLevel;
			FriendlyVIP = friendPlayerBasicInfo.VIP;
			FriendlyParkValue = friendPlayerBasicInfo.GetParkValue();
			friendlyData.Remove(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab);
			
			ParkSaveData friendPlayfabPark = new ParkSaveData();
			
			var parkSave = friendlyData[ParkKeyPlayfab].Value.Substring(1);
			try {
				JsonUtility.FromJsonOverwrite (SaveFileUtils.DecompressSaveFileString(parkSave), friendPlayfabPark);
			} catch {
				DebugTools.LogError("Unable to decipher the friend's ParkSaveData playfab JSON.");
				ShowUnableToVisitWarning(VisitingError);
				return;
			}
			friendPlayfabPark.FriendlySave();
			friendlyData.Remove(ParkKeyPlayfab);
			
			ParkExpansionManagerSaveData friendPlayfabParkExp = new ParkExpansionManagerSaveData ();
			
			parkSave = friendlyData[ParkExpansionKeyPlayfab].Value.Substring(1);
			try {
				JsonUtility.FromJsonOverwrite (SaveFileUtils.DecompressSaveFileString(parkSave), friendPlayfabParkExp);
			} catch {
				DebugTools.LogError("Unable to decipher the friend's ParkExpansionManagerSaveData playfab JSON.");
				ShowUnableToVisitWarning(VisitingError);
				return;
			}
			friendPlayfabParkExp.FriendlySave();
			friendlyData.Remove(ParkExpansionKeyPlayfab);
			
			WorldSaveData friendPlayfabWorld = new WorldSaveData ();
			
			parkSave = friendlyData[WorldKeyPlayfab].Value.Substring(1);
			try {
				JsonUtility.FromJsonOverwrite (SaveFileUtils.DecompressSaveFileString(parkSave), friendPlayfabWorld);
			} catch {
				DebugTools.LogError("Unable to decipher the friend's WorldSaveData playfab JSON.");
				ShowUnableToVisitWarning(VisitingError);
				return;
			}
			friendPlayfabWorld.FriendlySave();
			friendlyData.Remove(WorldKeyPlayfab);
			
			SimulationManagerSaveData friendPlayfabSimulation = new SimulationManagerSaveData ();
			
			parkSave = friendlyData[SimulationKeyPlayfab].Value.Substring(1);
			try {
				JsonUtility.FromJsonOverwrite (SaveFileUtils.DecompressSaveFileString(parkSave), friendPlayfabSimulation);
			} catch {
				DebugTools.LogError("Unable to decipher the friend's SimulationManagerSaveData playfab JSON.");
				ShowUnableToVisitWarning(VisitingError);
				return;
			}
			friendPlayfabSimulation.FriendlySave();
			friendlyData.Remove(SimulationKeyPlayfab);
			
			// Only keys containing "BYO" are loaded as coaster saves. The last character, the
			// package index, is removed to get the save path: a key ending in "0" yields the path
			// without that "0". A failure to decode aborts the whole visit, while any other
			// exception skips just that entry.
			if(friendlyData.Count > 0) {
				foreach (KeyValuePair<String, UserDataRecord> dataEntry in friendlyData) {
					String entryKey = dataEntry.Key;

					if (!entryKey.Contains("BYO")) {
						continue;
					}

					try {
						CoasterSaveData extraSavePlayfab = new CoasterSaveData();

						parkSave = dataEntry.Value.Value.Substring(1);

						try {
							JsonUtility.FromJsonOverwrite(SaveFileUtils.DecompressSaveFileString(parkSave), extraSavePlayfab);
						} catch {
							DebugTools.LogError("Unable to decipher the friend's Coaster playfab JSON.");
							ShowUnableToVisitWarning(VisitingError);
							return;
						}
						extraSavePlayfab.SetFriendlySavePath(entryKey.Remove(entryKey.Length - 1));
						extraSavePlayfab.FriendlySave();
					} catch (Exception) { }
				}
			}

			AnalyticsWrapper.SendEvent(AnalyticsConstants.ParkVisitEventName, new Dictionary<string, object>() {
				{ "parkVisitLevel", FriendlyLevel },
				{ "parkVisitType", selectedFilter.ToString() }
			});
			
			// Reached only when every part loaded.
			onFriendDataReady();
		}

		/// <summary>
		/// Needs both an initialized Facebook SDK and the connection flag.
		/// </summary>
		public bool IsFacebookConnected() {
			return SPFacebook.Instance.IsInited && IsFacebookConnectionActive;
		}

		/// <summary>
		/// Disconnecting asks for confirmation first; connecting starts straight away after an
		/// internet check.
		/// </summary>
		public void ToggleFacebookConnectionStatus()
		{
			if (IsFacebookConnectionActive) {
				GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString("popup__facebook_disconnect__message"));

				gameDialog.title = Localization.Instance.GetLocalizedString("popup__facebook_disconnect__title");
				gameDialog.acceptButtonCallback = AcceptToggleFacebookConnectionStatus;
				gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes);
				gameDialog.closeButtonCallback = RefuseToggleFacebookConnectionStatus;

				ViewManager.Instance.AddView(ViewEnum.CommonDialog, gameDialog);
			} else {
				CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleFacebookConnectionStatus());
			}
		}

		/// <summary>
		/// Leaves the results view for the details view, closes the dialog, then starts the
		/// disconnect after an internet check.
		/// </summary>
		private void AcceptToggleFacebookConnectionStatus(System.Object data) {
			ViewManager viewManager = ViewManager.Instance;
			if (viewManager.IsActiveView(ViewEnum.SocialDetailsResults)) {
				viewManager.RemoveView(ViewEnum.SocialDetailsResults);
				viewManager.AddView(ViewEnum.SocialDetails);
			}
			viewManager.RemoveView(ViewEnum.CommonDialog);
			
			CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleFacebookConnectionStatus());
		}

		/// <summary>
		/// Same view cleanup as accepting, without changing the connection.
		/// </summary>
		private void RefuseToggleFacebookConnectionStatus(System.Object data) {
			ViewManager viewManager = ViewManager.Instance;
			if (viewManager.IsActiveView(ViewEnum.SocialDetailsResults)) {
				viewManager.RemoveView(ViewEnum.SocialDetailsResults);
				viewManager.AddView(ViewEnum.SocialDetails);
			}
			viewManager.RemoveView(ViewEnum.CommonDialog);
		}

		/// <summary>
		/// Same check as the gaming network version: waits for a completed internet check and
		/// closes the game if still offline.
		/// </summary>
		private IEnumerator CheckInternetConnectionAndToggleFacebookConnectionStatus() {
			if (!ConnectionManager.GetLastInternetConnectionCheckResult()) {
				while (!ConnectionManager.StartCheckForInternetConnection(string.Empty)) {
					yield return null;
				}
				while (!ConnectionManager.checkingDone) {
					yield return null;
				}
			}

			if (!ConnectionManager.GetLastInternetConnectionCheckResult()) {
				SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "SocialPlatformsManager:CheckInternetConnectionAndToggleFacebookConnectionStatus");
			} else {
				DoToggleFacebookConnectionStatus();
			}
		}

		/// <summary>
		/// Ignored during the loading screen. It blocks the UI, announces the change and turns off
		/// saving until the flow ends. Connecting runs the SDK login; disconnecting unlinks the
		/// PlayFab account first.
		/// </summary>
		private void DoToggleFacebookConnectionStatus()
		{
			if (IsInLoadingScreen) {
				return;
			}

			ViewManager viewManager = ViewManager.Instance;
			if (!viewManager.IsActiveView(ViewEnum.SocialBlocker)) {
				viewManager.AddView(ViewEnum.SocialBlocker);
			}
			canManageFacebookConnection = false;
			SocialEventManager.DispatchFacebookStatusChangeInitiated(true);
			AllowSaving = false;

			if (!IsFacebookConnectionActive) {
				InitFacebook();
			} else {
				SocialAccountLinkingManager.UnLinkFacebookAccountToPlayfab(OnFacebookAccountUnLinked);
			}
		}

		/// <summary>
		/// Clears the local Facebook state and restores every flag and view that
		/// DoToggleFacebookConnectionStatus changed.
		/// </summary>
		private void OnFacebookAccountUnLinked() {
			DisconnectFacebook();
			AllowSaving = true;
			canManageFacebookConnection = true;
			SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			ViewManager.Instance.RemoveView(ViewEnum.SocialBlocker);
		}

		/// <summary>
		/// Drops a pending link handler, then restores the same state as OnFacebookAccountUnLinked.
		/// </summary>
		public void CancelFacebookConnection() {
			SocialAccountLinkingManager.OnFacebookAccountLinked -= OnFacebookAccountLinked;
			
			DisconnectFacebook();
			AllowSaving = true;
			canManageFacebookConnection = true;
			SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			ViewManager.Instance.RemoveView(ViewEnum.SocialBlocker);
		}

		/// <summary>
		/// Clears local state only: the active flag, the saved Facebook file, Facebook friends, and
		/// an authenticated(false) event.
		/// </summary>
		private void DisconnectFacebook() {
			IsFacebookConnectionActive = false;
			SaveManager.SetFacebookFile(false);
			CleanFriendsList(SocialNetworkType.Facebook);
			SocialEventManager.DispatchFacebookAuthenticated(false);
		}

		/// <summary>
		/// Initializes the SDK once; afterwards it goes straight to OnInitFacebook.
		/// </summary>
		public void InitFacebook() {
			if(!SPFacebook.Instance.IsInited) {
				SPFacebook.OnInitCompleteAction += OnInitFacebook;
				SPFacebook.Instance.Init ();
			} else {
				OnInitFacebook();
			}
		}

		/// <summary>
		/// If already logged in, the token is checked with a Graph API "/me?fields=id" call; an
		/// exception there means no usable token, so the user logs out and logs in again.
		/// </summary>
		private void OnInitFacebook() {
			AllowSaving = true;
			SPFacebook.OnInitCompleteAction -= OnInitFacebook;
			
			if(!SPFacebook.Instance.IsLoggedIn) {
				SPFacebook.OnAuthCompleteAction += OnAuthFacebook;	
				SPFacebook.Instance.Login();
			} else {
				try {
					SPFacebook.Instance.FB.API("/me?fields=id", FB_HttpMethod.GET, CheckAccessTokenValidity);
				} catch { //no token exist yet
					SPFacebook.Instance.Logout();
					SPFacebook.OnAuthCompleteAction += OnAuthFacebook;	
					SPFacebook.Instance.Login();
				}
			}
		}

		/// <summary>
		/// Logs in again if the check failed, or if Facebook was not saved as connected and has not
		/// authenticated this session; otherwise it proceeds as authenticated with no result.
		/// </summary>
		private void CheckAccessTokenValidity(FB_Result callback) {
			if ((callback != null && callback.IsFailed) || (!SaveManager.FacebookControlIsConnected && !facebookAuthenticatedEarlier)) {
				SPFacebook.Instance.Logout();
				SPFacebook.OnAuthCompleteAction += OnAuthFacebook;
				SPFacebook.Instance.Login();
			} else {
				OnAuthFacebook(null);
			}
		}

		/// <summary>
		/// Only a failed result while not logged in shows the error popup; accepting it calls
		/// FinishFacebookConnection with the same result.
		/// </summary>
		private void OnAuthFacebook(FB_Result result) {
			SPFacebook.OnAuthCompleteAction -= OnAuthFacebook;
			bool isLoggedIn = SPFacebook.Instance.IsLoggedIn;
			if (!isLoggedIn && result != null && result.IsFailed) {
				ShowFacebookFailedConnectionPopup(result);
				return;
			}
			
			FinishFacebookConnection(result);
		}
		
		/// <summary>
		/// Fetches the user data when logged in, and on a cancelled or failed login re-allows
		/// connection management and removes the blocker. The login state is saved and broadcast
		/// either way. Before the first park load it logs into PlayFab with Facebook; afterwards it
		/// asks the linking manager, whose success reaches OnFacebookAccountLinked.
		/// </summary>
		private void FinishFacebookConnection(System.Object data) {
			ViewManager viewManager = ViewManager.Instance;
			if (!IsInLoadingScreen && !viewManager.IsActiveView(ViewEnum.SocialBlocker)) {
				viewManager.AddView(ViewEnum.SocialBlocker);
			}

			FB_Result callback = null;
			
			if (data is FB_Result) {
				callback = (FB_Result)data;
			}
			
			bool isLoggedIn = SPFacebook.Instance.IsLoggedIn;
			if (isLoggedIn) {
				IsFacebookConnectionActive = true;
				GetFacebookUserData();
			}
			if(callback != null && (((FB_LoginResult)callback).IsCanceled || callback.IsFailed)) { 
				canManageFacebookConnection = true;
				viewManager.RemoveView(ViewEnum.SocialBlocker);
			}

			facebookAuthenticatedEarlier = true;
			SaveManager.SetFacebookFile(isLoggedIn);
			SocialEventManager.DispatchFacebookAuthenticated(isLoggedIn);
			
			if (!HasLoadedAtLeastOnce) {
				LoginWithFacebook();
			} else {
				SocialAccountLinkingManager.OnFacebookAccountLinked += OnFacebookAccountLinked;
				SocialAccountLinkingManager.GetAccountInfo(true, null);
			}
		}
		
		/// <summary>
		/// Reinitializes with the linked account, refreshes leaderboard statistics and ranks, and
		/// shows the new-rank popup once the rank data has arrived.
		/// </summary>
		private void OnFacebookAccountLinked() {
			deleteServerPlayerDataCallback -= OnFacebookAccountLinked;
			SocialAccountLinkingManager.OnFacebookAccountLinked -= OnFacebookAccountLinked;
			
			CompleteInitialization();
			LeaderboardsManager.Instance.UpdateUserLeaderboardStatistics();
			LeaderboardsManager.Instance.IsRetrievingPlayerRankData = true;
			LeaderboardsManager.Instance.RequestCurrentUserLeaderboards(IsFacebookConnected());
			CoroutineRunner.RunCoroutine(ShowNewRankPopup());
			
			SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			canManageFacebookConnection = true;
		}

		/// <summary>
		/// Keeps the local progress: after the Facebook login, OnLocalSaveGameTaken wipes that
		/// account's server data and uploads the local saves, and OnFacebookAccountLinked runs
		/// last.
		/// </summary>
		public void TakeLocalSaveGameOnFacebookConnected() {
			ViewManager viewManager = ViewManager.Instance;
			if (!viewManager.IsActiveView(ViewEnum.SocialBlocker)) {
				viewManager.AddView(ViewEnum.SocialBlocker);
			}
			AllowSaving = true;
			canManageFacebookConnection = false;
			
			deleteServerPlayerDataCallback += OnFacebookAccountLinked;
			onLocalSaveGameTaken += OnLocalSaveGameTaken;
			LoginWithFacebook();
		}

		/// <summary>
		/// Drops the link handler so that the login ends in OnServerSaveGameTaken, which reloads
		/// the park with the server save.
		/// </summary>
		public void TakeServerSaveGameOnFacebookConnected() {
			SocialAccountLinkingManager.OnFacebookAccountLinked -= OnFacebookAccountLinked;
			
			onServerSaveGameTaken += OnServerSaveGameTaken;
			LoginWithFacebook();
		}

		/// <summary>
		/// When a result is given, accepting the dialog calls FinishFacebookConnection with it, so
		/// the flow still reaches its cleanup.
		/// </summary>
		private void ShowFacebookFailedConnectionPopup(System.Object data = null) {
			Localization localization = Localization.Instance;
			GameDialog gameDialog = new GameDialog(localization.GetLocalizedString(FacebookConnectionErrorMessage)) {
				title = localization.GetLocalizedString(FacebookConnectionErrorTitle),
				acceptButtonString = localization.GetLocalizedString(GenericOkMessage),
				closeButtonEnabled = false
			};
			
			if(data != null) {
				gameDialog.acceptButtonCallbackData = data;
				gameDialog.acceptButtonCallback = FinishFacebookConnection;
			}
			
			ViewManager viewManager = ViewManager.Instance;
			viewManager.RemoveView(ViewEnum.SocialBlocker);
			viewManager.AddView(ViewEnum.SocialDetailsNoConnection, gameDialog);
		}

		/// <summary>
		/// OnUserDataLoaded removes itself when it runs, so each call handles one response.
		/// </summary>
		public void GetFacebookUserData() {
			SPFacebook.OnUserDataRequestCompleteAction += OnUserDataLoaded;
			SPFacebook.Instance.LoadUserData();
		}

		/// <summary>
		/// On success it starts loading the profile picture and sets the player name, updating it
		/// in the park only once the park has been entered.
		/// </summary>
		private void OnUserDataLoaded(FB_Result result) {
			SPFacebook.OnUserDataRequestCompleteAction -= OnUserDataLoaded;
			if(result.IsSucceeded) {
				SPFacebook.Instance.userInfo.LoadProfileImage(FB_ProfileImageSize.normal);
				SPFacebook.Instance.userInfo.OnProfileImageLoaded += OnProfilePictureLoaded;
				PlayerBasicInfo.SetPlayerName(SPFacebook.Instance.userInfo.FirstName, hasEnteredPark);
			}
		}

		/// <summary>
		/// Broadcasts the picture only when one was loaded.
		/// </summary>
		private void OnProfilePictureLoaded(FB_UserInfo userInfo) {
			SPFacebook.Instance.userInfo.OnProfileImageLoaded -= OnProfilePictureLoaded;
			Texture2D profilePicture = userInfo.GetProfileImage(FB_ProfileImageSize.normal);
			if(profilePicture != null) {				
				SocialEventManager.DispatchPlayerProfileLoaded (profilePicture);
			}
		}

		/// <summary>
		/// Creates a new centered sprite on each call from the whole texture; returns null when no
		/// picture is loaded.
		/// </summary>
		public Sprite GetPlayerProfilePicture () {
			Sprite sprite = null;
			if (SPFacebook.Instance != null && SPFacebook.Instance.userInfo != null) {
				Texture2D texture = SPFacebook.Instance.userInfo.GetProfileImage ();
				if(texture != null) {
					Rect spriteRect = new Rect(0, 0, texture.width, texture.height);
					sprite = Sprite.Create (texture, spriteRect, new Vector2(0.5f, 0.5f));
				}
			}
			return sprite;
		}

		/// <summary>
		/// Opens the page in the installed app if it is present, otherwise in the browser.
		/// </summary>
		public void OnFacebookLikeButtonPressed () {
			if (CheckIfPackageAppIsPresent(FacebookAppPackageName)) {
				Application.OpenURL("fb://page/100000000000000");
			} else {
				Application.OpenURL("https://www.facebook.com/100000000000000");
			}
		}

		public void OnTwitterButtonPressed () {
			if (CheckIfPackageAppIsPresent(TwitterAppPackageName)) {
				Application.OpenURL("twitter://user?user_id=100000000000000000");
			} else {
				Application.OpenURL("https://twitter.com/ExampleParkGame");
			}
		}

		/// <summary>
		/// Walks the Android PackageManager's installed packages through JNI and compares each
		/// package name exactly; it relies on Android Java classes.
		/// </summary>
		private bool CheckIfPackageAppIsPresent(String package) {
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
			AndroidJavaObject installedPackages = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
			int count = installedPackages.Call<int>("size");
			for (int i = 0; i < count; i++) {
				AndroidJavaObject androidPackage = installedPackages.Call<AndroidJavaObject>("get", i);
				String packageName = androidPackage.Get<String>("packageName");
				if(packageName.CompareTo(package) == 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Iterates over a copy so that removing entries from friendsList does not shift the loop
		/// index.
		/// </summary>
		private void CleanFriendsList(SocialNetworkType socialNetworkLost) {
			List<FriendInfo> duplicatedList = new List<FriendInfo>(friendsList);
			for (int i = 0; i < duplicatedList.Count; i++) {
				if(socialNetworkLost == duplicatedList[i].SocialNetworkOrigin) {
					friendsList.Remove(duplicatedList[i]);
				}
			}
		}

		/// <summary>
		/// ParkBeingEntered sets HasLoadedAtLeastOnce only after StartAnalytics, whose one-time
		/// setup checks that flag. ParkEntered uploads the saves except during a friend visit and
		/// restarts the periodic coroutines.
		/// </summary>
		public void HandleEvent(IComparable gameEvent, System.Object data)
		{
			if (gameEvent is GameStateEvent) {
				switch ((GameStateEvent) gameEvent) {
					case GameStateEvent.ParkLoading:
						SaveManager.isAllowedToSave = false;
						IsInLoadingScreen = true;
						break;
					case GameStateEvent.ParkBeingEntered:
						SaveManager.isAllowedToSave = true;
						IsInLoadingScreen = false;
						StartAnalytics();
						HasLoadedAtLeastOnce = true;
						break;
					case GameStateEvent.ParkEntered:
						hasEnteredPark = true;
						if (!SystemManager.IsVisitingFriendPark()) {
							HandleUploadSavesOnParkEntered();
						}
						StartCoroutines();
						break;
					case GameStateEvent.ParkExited:
						hasEnteredPark = false;
						break;
				}
			}
		}

		/// <summary>
		/// Sends the launch events on every entry; the friend and connection analytics and their
		/// subscriptions are set up on the first entry only.
		/// </summary>
		private void StartAnalytics() {
			AnalyticsWrapper.SendParkLaunchEvents();
			
			if (HasLoadedAtLeastOnce) {
				return;
			}

			if (friendsList.Count > 0) {
				SendFriendsAnalytics();
			}
			SocialEventManager.OnFriendsRetrieved += SendFriendsAnalytics;

			OnAccountFinishedLoading();
			SocialEventManager.OnFacebookAuthenticated += SendFacebookConnectionAnalytics;
			SocialEventManager.OnGamingCenterAuthenticated += SendGameCenterConnectionAnalytics;
		}

		/// <summary>
		/// Each of the two sends is skipped unless its network is connected.
		/// </summary>
		public void OnAccountFinishedLoading() {
			if(HasLoadedAtLeastOnce) {
				return;
			}
			SendGameCenterConnectionAnalytics(true);
			SendFacebookConnectionAnalytics(true);
		}

		/// <summary>
		/// The first-time flag comes from the account; iOS sends it as a string and Android as a
		/// bool. The account is then marked as connected.
		/// </summary>
		public void SendGameCenterConnectionAnalytics(bool success) {
			if (IsGamingNetworkConnected()) {
				bool isFirstTimeConnect = !Account.Instance.HasConnectedToGamingNetwork;

				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					AnalyticsWrapper.SendEvent(AnalyticsConstants.GamingCenterConnectedEventName, new Dictionary<string, object>() {
						{ "gCConnectFirstTime", isFirstTimeConnect.ToString() }
					});
				} else if (Application.platform == RuntimePlatform.Android) {
					AnalyticsWrapper.SendEvent(AnalyticsConstants.GooglePlayConnectedEventName, new Dictionary<string, object>() {
						{ "gPConnectFirstTime", isFirstTimeConnect }
					});
				}
				
				Account.Instance.HasConnectedToGamingNetwork = true;
			}
		}

		/// <summary>
		/// Also reports the current friend count, then marks the account as having connected to
		/// Facebook.
		/// </summary>
		public void SendFacebookConnectionAnalytics(bool isFbLoggedIn) {
			if (IsFacebookConnected()) {
				bool isFirstTimeConnect = !Account.Instance.HasConnectedToFacebook;
				AnalyticsWrapper.SendEvent(AnalyticsConstants.FacebookConnectedEventName, new Dictionary<string, object>() {
					{ "fBConnectFirstTime", isFirstTimeConnect },
					{ "fBFriendCount", friendsList.Count }
				});

				Account.Instance.HasConnectedToFacebook = true;
			}
		}

		private void SendFriendsAnalytics() {
			AnalyticsWrapper.SendEvent(AnalyticsConstants.SocialFriendsEventName, new Dictionary<string, object>() {
				{ "friendCount", friendsList.Count }
			});
		}

		/// <summary>
		/// Checks the local saves, loads them all into the cache and queues them for upload.
		/// </summary>
		private void HandleUploadSavesOnParkEntered() {
			SaveManager.CheckLocalSavesBeforeUpload();
			SaveManager.GetAllLocalSaves (ref localUserSavegame);
			ForceLocalGameUpload(null);
		}

		public void SavePlayerBasicInfo() {
			PlayerBasicInfo.Save();
		}

		/// <summary>
		/// The current news is cleared before the request, so a failure leaves none to show.
		/// </summary>
		private void GetTitleNews() {
			var request = new GetTitleNewsRequest();
			this.titleNews = null;

			try {
				PlayFabClientAPI.GetTitleNews(request, GetTitleNewsSuccess, GetTitleNewsFailure);
			} catch (Exception) { }
		}
		
		/// <summary>
		/// Keeps the last non-dev item in list order; for the titles "dev_a", "B", "C" it keeps
		/// "C".
		/// </summary>
		private void GetTitleNewsSuccess(GetTitleNewsResult result) {
			for (int i = 0, len = result.News.Count; i < len; i++) {
				TitleNewsItem title = result.News[i];
				if (title.Title.ToLower().StartsWith(TitleNewsDevPrefix)) {
					continue;
				}
				this.titleNews = title;
			}
		}
		private void GetTitleNewsFailure(PlayFabError error) {}

		/// <summary>
		/// Polls every frame until the rank request finishes.
		/// </summary>
		private IEnumerator ShowNewRankPopup () {
			while (LeaderboardsManager.Instance.IsRetrievingPlayerRankData) {
				yield return null;
			}
			if (LeaderboardsManager.Instance.ShouldShowNewRankPopup()) {
				ViewManager.Instance.AddView(ViewEnum.PopupNewRank, LeaderboardsManager.Instance.NewRankData);
			}
		}

		/// <summary>
		/// A null or empty checksum leaves the stored value unchanged.
		/// </summary>
		public void OnPlayerChecksumChanged(String checksum) {
			if(checksum != null && checksum.Length > 0) {
				PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, checksum);
			}
		}

		/// <summary>
		/// Success and error both continue to LoadUserData; after an error the server checksum and
		/// timestamp stay empty, so the local comparison decides.
		/// </summary>
		private void ContinuePlayerSaveGameLoading() {
			CoroutineRunner.RunCoroutine(RetrievePlayerSaveGameInfo(LoadUserData, LoadUserData));
		}

		/// <summary>
		/// A save written by a newer major version stops loading with a popup instead of
		/// continuing.
		/// </summary>
		private void LoadUserData() {
			if (GameVersionUtils.IsSavedGameFromNewerMajorVersion()) {
				GameVersionUtils.ShowVersionImcompatibilityPopup("popup__newer_version__title", "popup__newer_version__message", "SocialPlatformsManager::LoadUserData");
			} else {
				ContinueLoadUserData();
			}
		}
		
		/// <summary>
		/// Decides between the server save and the local one. Coming back from a visit, or the
		/// settings asking for local saves, keeps the local data.
		/// </summary>
		private void ContinueLoadUserData() {
			EventSystem.Dispatch(LoadingEvents.SaveGameLoading, null);
			bool playfabBasicInfoToLoad = true;

			if (SystemManager.IsBackFromVisiting()) {
				playfabBasicInfoToLoad = false;
			} else {
				bool shouldGetFromPlayfab = false;
				
				if (Settings.Instance.UserSettingsData.ShouldUseLocalSaves ()) {
					playfabBasicInfoToLoad = false;
				} else {
					String saveGamePlayerId = PlayerPrefs.GetString(PLAYER_SAVE_GAME_PLAYER_ID_KEY);
					// A non-empty stored player ID that differs from the current one means another
					// account's save is on disk. An empty stored ID does not count as a switch.
					if(saveGamePlayerId == null || (saveGamePlayerId.Length > 0 && saveGamePlayerId != this.PlayerBasicInfo.PlayfabId)) {
						shouldGetFromPlayfab = true;
					}
					
					String checksum = SaveManager.CalculateSaveGameChecksum();
					// With server info and a local timestamp, the local save is kept if it is not
					// older than the server's and its checksum matches. Example: server 10:00,
					// local 10:05, equal checksums keep the local save, while local 09:55
					// downloads. shouldGetFromPlayfab then skips the checksum-only test below.
					if (!shouldGetFromPlayfab && playerSaveGameInfo[PlayerSaveGameKeyType.Checksum].Length > 0 && playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp].Length > 0) {
						String savedChecksum = PlayerPrefs.GetString(PLAYER_SAVE_GAME_CHECKSUM_KEY);
						String savedTimestamp = PlayerPrefs.GetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY);
						// With no local checksum stored, the server checksum is used for the
						// comparison.
						if(savedChecksum == null || savedChecksum.Length == 0) {
							savedChecksum = playerSaveGameInfo[PlayerSaveGameKeyType.Checksum];
						}
						
						if (savedTimestamp != null && savedTimestamp.Length > 0) {
							DateTime? lastUpdatePlayfab = JsonUtilityX.String2DateTime(playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp]);
							DateTime? lastUpdateLocal = JsonUtilityX.String2DateTime(savedTimestamp);
							
							if(lastUpdateLocal != null && lastUpdatePlayfab != null && DateTime.Compare(lastUpdateLocal.Value, lastUpdatePlayfab.Value) >= 0) {
								if (checksum.Length > 0) {
									if (checksum == savedChecksum || GameVersionUtils.IsSavedGameFromOlderVersion()) {
										playfabBasicInfoToLoad = false;
									}
								}
							}
							
							shouldGetFromPlayfab = true;
						}
					}
					
					// Without a usable timestamp pair, only the computed checksum is compared with
					// the stored one.
					if(playfabBasicInfoToLoad && !shouldGetFromPlayfab) {
						String savedChecksum = PlayerPrefs.GetString(PLAYER_SAVE_GAME_CHECKSUM_KEY);
						if(savedChecksum != null && savedChecksum.Length > 0) {
							if (checksum.Length > 0) {
								if (checksum == savedChecksum || GameVersionUtils.IsSavedGameFromOlderVersion()) {
									playfabBasicInfoToLoad = false;
								}
							}
						}
					}
				}
			}
			
			// Downloads the server save, or copies the basic info from the local save and reports
			// the save as loaded.
			if (playfabBasicInfoToLoad) {
				CoroutineRunner.RunCoroutine(GetPlayfabUserData());
			} else {
				CopyPlayerBasicInfoFromUserSave();
				
				AllowSaving = true;
				SocialEventManager.DispatchPlayerSaveGameLoaded(true);
			}
			SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
			GetTitleNews();
		}
		
		/// <summary>
		/// Requests all keys. On success it merges the packets, replaces the local saves, copies
		/// the basic info and uploads a fresh checksum and timestamp; merge errors are swallowed,
		/// and the save is still reported loaded. Each failure retries with one fewer try: starting
		/// from 3, calls with 2, 1 and 0 follow, so at most four requests are made before the save
		/// is reported as not loaded.
		/// </summary>
		private IEnumerator GetPlayfabUserData(String userPlayfabID = null, int numberOfTries = 3) {
			if (!IsPlayfabConnected()) {
				yield return null;
			}
			
			var request = new GetUserDataRequest {
				PlayFabId = String.IsNullOrEmpty(userPlayfabID) ? PlayerBasicInfo.PlayfabId : userPlayfabID,
				Keys = null
			};

			float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			while (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
				yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
				currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			}
			lastTimeGetUserDataCalled = Time.unscaledTime;
			
			try {
				PlayFabClientAPI.GetUserData(request, result => {
					if(result.Data != null && result.Data.Count > 0) {
						try {
							Dictionary<String, String> serverSave = new Dictionary<String, String> (SocialPlatformsUtil.MergeDownloadedPackets (result.Data));
							SaveManager.ReplaceAllLocalSaves (serverSave);
							CopyPlayerBasicInfoFromUserSave();
							CalculateAndSetPlayerSaveGameInfo(false);
						} catch (Exception) { }
					}
					AllowSaving = true;
					SocialEventManager.DispatchPlayerSaveGameLoaded(true);
				}, error => {
					if (numberOfTries > 0) {
						CoroutineRunner.RunCoroutine(GetPlayfabUserData(userPlayfabID, --numberOfTries));
					} else {
						AllowSaving = true;
						SocialEventManager.DispatchPlayerSaveGameLoaded(false);
					}
				});
			} catch (Exception) {
				if (numberOfTries > 0) {
					CoroutineRunner.RunCoroutine(GetPlayfabUserData(userPlayfabID, --numberOfTries));
				} else {
					AllowSaving = true;
					SocialEventManager.DispatchPlayerSaveGameLoaded(false);
				}
			}
		}

		/// <summary>
		/// An empty stored value leaves PlayerBasicInfo unchanged.
		/// </summary>
		private void CopyPlayerBasicInfoFromUserSave() {
			PlayerBasicInfoSaveData tmpPlayerBasicInfo = new PlayerBasicInfoSaveData();
			String playerBasicInfoJson = SaveManager.LoadBySaveDataName(PlayerBasicInfo.PlayerBasicInfoSaveKey);
			if (playerBasicInfoJson.Length > 0) {
				JsonUtility.FromJsonOverwrite(playerBasicInfoJson, tmpPlayerBasicInfo);

				this.PlayerBasicInfo.Level = tmpPlayerBasicInfo.playerLevel;
				this.PlayerBasicInfo.VIP = tmpPlayerBasicInfo.VIP;
				this.PlayerBasicInfo.ParkValue = tmpPlayerBasicInfo.GetParkValue();
				this.PlayerBasicInfo.WaterParkValue = tmpPlayerBasicInfo.waterParkValueUL;
				this.PlayerBasicInfo.MiniGamesScore = tmpPlayerBasicInfo.miniGamesScore;
				this.PlayerBasicInfo.Coins = tmpPlayerBasicInfo.GetCoins();
				this.PlayerBasicInfo.Tickets = tmpPlayerBasicInfo.GetTickets();
				this.PlayerBasicInfo.SetPlayerName(tmpPlayerBasicInfo.playerName, false);
			}
		}

		/// <summary>
		/// Fetches only the timestamp, checksum and version keys, after the get throttle. Only
		/// present, non-null values are stored, and the version is passed to GameVersionUtils. The
		/// success callback runs even when no data came back.
		/// </summary>
		private IEnumerator RetrievePlayerSaveGameInfo(Action successCallback = null, Action errorCallback = null) {
			EventSystem.Dispatch(LoadingEvents.AccountLoading, null);
			
			playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp] = string.Empty;
			playerSaveGameInfo[PlayerSaveGameKeyType.Checksum] = string.Empty;

			var request = new GetUserDataRequest { 
				PlayFabId = this.PlayerBasicInfo.PlayfabId,
				Keys = new List<String> { PLAYER_SAVE_GAME_TIMESTAMP_KEY, PLAYER_SAVE_GAME_CHECKSUM_KEY, PLAYER_SAVE_GAME_VERSION_KEY }
			};

			float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			while (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
				yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
				currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
			}
			lastTimeGetUserDataCalled = Time.unscaledTime;
			
			try {
				PlayFabClientAPI.GetUserData(request, result => {
					if (result.Data != null && result.Data.Count > 0) {
						UserDataRecord tmpValue;
						result.Data.TryGetValue(PLAYER_SAVE_GAME_CHECKSUM_KEY, out tmpValue);
						if(tmpValue != null && tmpValue.Value != null) {
							playerSaveGameInfo[PlayerSaveGameKeyType.Checksum] = tmpValue.Value;
						}
						
						result.Data.TryGetValue(PLAYER_SAVE_GAME_TIMESTAMP_KEY, out tmpValue);
						if(tmpValue != null && tmpValue.Value != null) {
							playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp] = tmpValue.Value;
						}
						
						result.Data.TryGetValue(PLAYER_SAVE_GAME_VERSION_KEY, out tmpValue);
						if(tmpValue != null && tmpValue.Value != null) {
							GameVersionUtils.SetCurrentSaveGameValues(tmpValue.Value);
						}
					}
					
					if(successCallback != null) {
						successCallback();
					}
				}, error => {
					if (errorCallback != null) {
						errorCallback();
					}
				});
			} catch (Exception) {
				if (errorCallback != null) {
					errorCallback();
				}
			}
		}
		
		/// <summary>
		/// The timestamp comes from the last known time. When it is empty, the checksum is empty
		/// and neither value is written to PlayerPrefs. The player ID is recorded only when known,
		/// and PlayerPrefs is flushed in every case.
		/// </summary>
		private void CalculatePlayerSaveGameInfo(bool doVersionSetting, out String checksum, out String timestamp) {
			timestamp = JsonUtilityX.DateTime2String(TimeManager.Instance.GetLastKnownDateTime());
			
			if(timestamp.Length > 0) {
				checksum = SaveManager.CalculateSaveGameChecksum();
				PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, checksum);
				PlayerPrefs.SetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY, timestamp);
			} else {
				checksum = string.Empty;
			}
			
			String playfabId = this.PlayerBasicInfo.PlayfabId;
			if(playfabId != null && playfabId != PlayerBasicInfo.UnknownPlayerId) {
				PlayerPrefs.SetString(PLAYER_SAVE_GAME_PLAYER_ID_KEY, playfabId);
			}
			PlayerPrefs.Save();

			if (doVersionSetting) {
				GameVersionUtils.SetCurrentSaveGameValues();
			}
		}

		/// <summary>
		/// Recomputes both values unless both were given. They are either queued into the public
		/// upload or written by their own throttled request.
		/// </summary>
		private void CalculateAndSetPlayerSaveGameInfo(bool doVersionSetting = true, String checksum = null, String timestamp = null, bool addToDictionary = false) {
			if(checksum == null || checksum.Length == 0 || timestamp == null || timestamp.Length == 0) {
				CalculatePlayerSaveGameInfo(doVersionSetting, out checksum, out timestamp);
			}

			if (addToDictionary) {
				playfabPublicData[PLAYER_SAVE_GAME_CHECKSUM_KEY] = checksum;
				playfabPublicData[PLAYER_SAVE_GAME_TIMESTAMP_KEY] = timestamp;
				playfabPublicData[PLAYER_SAVE_GAME_VERSION_KEY] = GameVersionUtils.GetGameVersionValueToSave();
			} else {
				CoroutineRunner.RunCoroutine(DoSetPlayerSaveGameInfo(checksum, timestamp));
			}
		}

		/// <summary>
		/// Writes the three values as public data once the update throttle and any in-flight
		/// request allow.
		/// </summary>
		private IEnumerator DoSetPlayerSaveGameInfo(String checksum, String timestamp) {
			Dictionary<String, String> dataToSave = new Dictionary<String, String>();
			dataToSave[PLAYER_SAVE_GAME_CHECKSUM_KEY] = checksum;
			dataToSave[PLAYER_SAVE_GAME_TIMESTAMP_KEY] = timestamp;
			dataToSave[PLAYER_SAVE_GAME_VERSION_KEY] = GameVersionUtils.GetGameVersionValueToSave();

			float currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
			while (currentWaitBetweenUpdateUserDataCalled <= waitBetweenUpdateUserDataCalled) {
				yield return new WaitForSeconds(waitBetweenUpdateUserDataCalled - currentWaitBetweenUpdateUserDataCalled);
				currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
			}
			lastTimeUpdateUserDataCalled = Time.unscaledTime;

			while (isUploadingData) {
				yield return null;
			}

			SetPlayfabUserData(dataToSave);
		}

		/// <summary>
		/// Prefixes the path with the scenario folder or the water park folder unless it already
		/// contains it, then builds the package keys. One file gives "park0"; multiple files with a
		/// limit of 3 give "park0", "park1" and "park2". The path's public-key registration is
		/// removed as well.
		/// </summary>
		public void DeleteDataFromServer(String saveFilePath, bool isMoreThanOneFile = false) {
			String providedPath = saveFilePath;
			if (providedPath != null && providedPath.Length > 0) {
				if (SystemManager.IsPlayingScenario()) {
					String friendlyScenarioFolder = ScenarioManager.Instance.GetCurrentScenarioIdentificationName ();
					if (!String.IsNullOrEmpty(friendlyScenarioFolder) && !providedPath.Contains(friendlyScenarioFolder)) { //if the provided path doesn't already contain the scenario folder name
						providedPath = System.IO.Path.Combine(friendlyScenarioFolder, providedPath);
					}
				} else if (SystemManager.IsPlayingWaterPark() && !providedPath.Contains(SaveManager.WATER_PARK_SAVE_FOLDER_PATH)) { //if the provided path doesn't already contain the water park save folder name and we're playing water park
					providedPath = System.IO.Path.Combine(SaveManager.WATER_PARK_SAVE_FOLDER_PATH, providedPath);
				}
				
				List<String> saveFilesToRemove = new List<String>();
				StringBuilder sb = new StringBuilder (providedPath);
				int length = sb.Length;
				int fileCount = isMoreThanOneFile ? SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED : 1;
				for (int i = 0; i < fileCount; i++) {
					saveFilesToRemove.Add(sb.Append(i).ToString());
					sb.Remove(length, sb.Length - length);
				}
				SocialPlatformsUtil.RemovePublicKey(providedPath);
				
				CoroutineRunner.RunCoroutine(DoDeleteDataFromServer(saveFilesToRemove));
			}
		}
		
		/// <summary>
		/// After the throttle and any in-flight request, sends the deletion, then refreshes the
		/// server checksum and timestamp through a separate request.
		/// </summary>
		private IEnumerator DoDeleteDataFromServer(List<String> saveFiles) {
			float currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
			while (currentWaitBetweenUpdateUserDataCalled <= waitBetweenUpdateUserDataCalled) {
				yield return new WaitForSeconds(waitBetweenUpdateUserDataCalled - currentWaitBetweenUpdateUserDataCalled);
				currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
			}
			lastTimeUpdateUserDataCalled = Time.unscaledTime;
			
			while (isUploadingData) {
				yield return null;
			}
			
			SetPlayfabUserData(null, saveFiles);
			CalculateAndSetPlayerSaveGameInfo(true, null, null);
		}

		/// <summary>
		/// Only the first package key of each scenario file, with the "0" suffix, is deleted.
		/// </summary>
		public void DeleteScenarioDataFromServer(List<String> scenarioFiles, Action callbackAction = null) {
			CoroutineRunner.RunCoroutine(DoDeleteScenarioDataFromServer(scenarioFiles, callbackAction));
		}
		
		/// <summary>
		/// The callback is passed as both success and failure, so it runs after each chunk's
		/// request completes, whatever its result. Without a PlayFab login nothing is done, and the
		/// callback does not run.
		/// </summary>
		private IEnumerator DoDeleteScenarioDataFromServer(List<String> scenarioFiles, Action callbackAction = null) {
			if (IsPlayfabConnected()) {
				List<String> saveFiles = new List<String>();
				foreach (String scenarioFile in scenarioFiles) {
					saveFiles.Add(scenarioFile + "0");
				}

				playfabPublicData.Clear();
				playfabPrivateData.Clear();

				float currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
				while (currentWaitBetweenUpdateUserDataCalled <= waitBetweenUpdateUserDataCalled) {
					yield return new WaitForSeconds(waitBetweenUpdateUserDataCalled - currentWaitBetweenUpdateUserDataCalled);
					currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
				}
				lastTimeUpdateUserDataCalled = Time.unscaledTime;

				var sublist = SocialPlatformsUtil.splitList(saveFiles, SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED);
				for (int i = 0; i < sublist.Count; i++) {
					while (isUploadingData) {
						yield return null;
					}
					SetPlayfabUserData(null, sublist[i], callbackAction, callbackAction);
				}
				CalculateAndSetPlayerSaveGameInfo(true, null, null);
			}
		}

		/// <summary>
		/// Stores both IDs for TrackPlayfabIdChangesSuccess, then reads the new account's list.
		/// </summary>
		private void OnPlayfabIdChanged(String oldValue, String newValue) {
			oldPlayfabIDValue = oldValue;
			newPlayfabIDValue = newValue;
			CoroutineRunner.RunCoroutine(TrackPlayfabIdChanges(oldValue, newValue));
		}
		
		/// <summary>
		/// Runs only when both IDs are known; it reads the associated-IDs key of the new account
		/// after the get throttle.
		/// </summary>
		private IEnumerator TrackPlayfabIdChanges(String oldValue, String newValue) {
			if(oldValue != PlayerBasicInfo.UnknownPlayerId && newValue != PlayerBasicInfo.UnknownPlayerId) {
				
				float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
				while (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled) {
					yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
					currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
				}
				lastTimeGetUserDataCalled = Time.unscaledTime;
				
				List<String> playerIdsKey = new List<String>();
				playerIdsKey.Add(PLAYFAB_ASSOCIATED_IDS_KEY);
				
				var request = new GetUserDataRequest {
					PlayFabId = newValue,
					Keys = playerIdsKey
				};
				
				try {
					PlayFabClientAPI.GetUserData(request, TrackPlayfabIdChangesSuccess, TrackPlayfabIdChangesFailure);
				} catch (Exception) {}
			}
		}
		
		/// <summary>
		/// Adds the old ID to the new account's list. Example: stored "A,B" with old ID "C" gives
		/// "A,B,C"; old ID "B" writes nothing; no stored list gives just "C".
		/// </summary>
		private void TrackPlayfabIdChangesSuccess(GetUserDataResult result) {
			String newPackage = null;
			if(result.Data != null && result.Data.Count > 0) {
				newPackage = result.Data[PLAYFAB_ASSOCIATED_IDS_KEY].Value;
			} else {
				//undiscovered PlayFab ID
			}
			
			if(newPackage == null) {
				newPackage = oldPlayfabIDValue;
			} else {
				Boolean IdAlreadyAssociated = false;
				String[] associatedIDs = newPackage.Split(',');
				if(associatedIDs != null && associatedIDs.Length > 0) {
					for(int i = 0, size = associatedIDs.Length; i < size; i++) {
						if(oldPlayfabIDValue == associatedIDs[i]) {
							IdAlreadyAssociated = true;
							break;
						}
					}
					
					if(!IdAlreadyAssociated) {
						newPackage = newPackage + ',' + oldPlayfabIDValue;
					} else {
						newPackage = null;
					}
				} else {
					newPackage = oldPlayfabIDValue;
				}
			}
			
			if(newPackage != null) {
				CoroutineRunner.RunCoroutine(FinishTrackPlayfabIdChanges(newPackage));
			}
		}
		
		private void TrackPlayfabIdChangesFailure(PlayFabError error) {}

		/// <summary>
		/// Waits for the update throttle, any in-flight request and any batch upload, then writes
		/// the list as private data.
		/// </summary>
		private IEnumerator FinishTrackPlayfabIdChanges(String payload) {
			Dictionary<String, String> newLinkedPlayerIds = new Dictionary<String, String>();
			newLinkedPlayerIds[PLAYFAB_ASSOCIATED_IDS_KEY] = payload;
			
			float currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
			while (currentWaitBetweenUpdateUserDataCalled <= waitBetweenUpdateUserDataCalled) {
				yield return new WaitForSeconds(waitBetweenUpdateUserDataCalled - currentWaitBetweenUpdateUserDataCalled);
				currentWaitBetweenUpdateUserDataCalled = Time.unscaledTime - lastTimeUpdateUserDataCalled;
			}
			lastTimeUpdateUserDataCalled = Time.unscaledTime;

			while (isUploadingData) {
				yield return null;
			}
			while (isInUploadingProcess) {
				yield return null;
			}
			
			SetPlayfabUserData(newLinkedPlayerIds, null, null, null, true);
		}

		/// <summary>
		/// No server save is started while the park is in editor mode, and the callback then does
		/// not run.
		/// </summary>
		public void DoServerSave(Action callbackAction = null) {
			if (global::ParkEditor.GetCurrentParkState() != global::ParkEditor.ParkState.EditorMode) {
				CoroutineRunner.RunCoroutine(RunSaveGame(callbackAction));
			}
		}

		/// <summary>
		/// Shows the warning for two seconds.
		/// </summary>
		private IEnumerator ShowWifiWarning() {
			ViewManager.Instance.AddView(ViewEnum.WifiWarning);
			yield return new WaitForSeconds(2f);
			ViewManager.Instance.RemoveView(ViewEnum.WifiWarning);
		}

		/// <summary>
		/// Stops the periodic coroutines, then uploads the queued data at once, without an internet
		/// check, when saving is allowed and this is not a friend visit.
		/// </summary>
		public void OnAppQuitting() {
			StopCoroutines();
			
			if(CanSaveGame() && !SystemManager.IsVisitingFriendPark()) {
				RunSaveGameDirectly(null);
			}
		}

		/// <summary>
		/// Ignored during the loading screen unless overridden, and whenever AllowSaving is false.
		/// An entry stored under the same key is removed before SaveFileUtils splits the data into
		/// packages, and the change flag is set for the next checksum pass.
		/// </summary>
		public void PrepareToSaveGame(String userKey, String userData, Boolean isPrivate = false, bool overrideLoadingScreen = false) {
			if (overrideLoadingScreen || !IsInLoadingScreen) {
				if (AllowSaving) {
					
					if(isPrivate) {
						if(playfabPrivateData.ContainsKey(userKey)) {
							playfabPrivateData.Remove(userKey);
						}
						SaveFileUtils.AddPackagesToDictionary(playfabPrivateData, new StringBuilder(userKey), new StringBuilder(userData), SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED, true, MAX_PACKAGE_SIZE);
					} else {
						if(playfabPublicData.ContainsKey(userKey)) {
							playfabPublicData.Remove(userKey);
						}
						SaveFileUtils.AddPackagesToDictionary(playfabPublicData, new StringBuilder(userKey), new StringBuilder(userData), SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED, true, MAX_PACKAGE_SIZE);
					}
					
					hasChangedSinceLastChecksumSet = true;
				}
			}
		}
		
		/// <summary>
		/// Stops any running pair first, so entering the park again does not run them twice. The
		/// timed save is skipped during friend visits, while the checksum coroutine always runs.
		/// </summary>
		private void StartCoroutines() {
			StopCoroutines();
			if (!SystemManager.IsVisitingFriendPark()) {
				internetConnectionCheckCoroutine = CheckInternetConnectionAndSave();
				CoroutineRunner.RunCoroutine(internetConnectionCheckCoroutine);
			}

			checksumSetCoroutine = SetChecksumCoroutine();
			CoroutineRunner.RunCoroutine(checksumSetCoroutine);
		}

		private void StopCoroutines() {
			if (internetConnectionCheckCoroutine != null) {
				CoroutineRunner.StopCoroutine(internetConnectionCheckCoroutine);
				internetConnectionCheckCoroutine = null;
			}
			if (checksumSetCoroutine != null) {
				CoroutineRunner.StopCoroutine(checksumSetCoroutine);
				checksumSetCoroutine = null;
			}
		}

		private IEnumerator CheckInternetConnectionAndSave() {
			// doing half the delay time to make sure that the save will happen before the timer delay goes over
			float secondsToWait = SimulationParameters.GetInternetConnectionCheckTimeInMinutes() / 2f * 60f;
			
			WaitForSeconds waitForParameterSecondsInstance = new WaitForSeconds(secondsToWait);
			
			while(true) {
				if(ConnectionManager.GetLastInternetConnectionCheckResult()) {
					CoroutineRunner.RunCoroutine(RunSaveGame(null));
					yield return waitForParameterSecondsInstance;
				} else {
					while (!ConnectionManager.StartCheckForInternetConnection(RetryConnectionMessage)) {
						yield return null;
					}
					while (!ConnectionManager.checkingDone) {
						yield return null;
					}
				}
			}
		}

		/// <summary>
		/// Every half second, writes a fresh checksum to PlayerPrefs if anything was queued since
		/// the last one.
		/// </summary>
		private IEnumerator SetChecksumCoroutine() {
			var waitTime = new WaitForSeconds(0.5f);
			
			while (true) {
				yield return waitTime;
				
				if (hasChangedSinceLastChecksumSet) {
					Instance.OnPlayerChecksumChanged(SaveManager.CalculateSaveGameChecksum());
					hasChangedSinceLastChecksumSet = false;
				}
			}
		}
		
		/// <summary>
		/// Makes sure an internet check has completed, then saves whatever its result.
		/// </summary>
		private IEnumerator RunSaveGame(Action callbackAction = null) {
			if (!ConnectionManager.GetLastInternetConnectionCheckResult()) {
				while (!ConnectionManager.StartCheckForInternetConnection(RetryConnectionMessage)) {
					yield return null;
				}
				while (!ConnectionManager.checkingDone) {
					yield return null;
				}
			}
			RunSaveGameDirectly(callbackAction);
		}
		
		/// <summary>
		/// With nothing queued, the callback runs at once and no upload starts.
		/// </summary>
		private void RunSaveGameDirectly(Action callbackAction = null) {
			if (playfabPrivateData.Count > 0 || playfabPublicData.Count > 0) {
				CoroutineRunner.RunCoroutine(UploadInBatchesAsynch(callbackAction));
			} else if (callbackAction != null) {
				callbackAction();
			}
		}

		/// <summary>
		/// Returns the unknown-player ID while PlayFab is not logged in.
		/// </summary>
		public String GetPlayfabPlayerID() {
			return IsPlayfabConnected() ? this.PlayerBasicInfo.PlayfabId : PlayerBasicInfo.UnknownPlayerId;
		}
	}
}
