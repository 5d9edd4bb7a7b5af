/*
 * Stores each piece of game state as its own file under the app's persistent data folder. SaveJSON
 * turns save data into JSON, compresses it, and writes it as a single string through a
 * BinaryFormatter; GetJsonFileAsString reverses those steps. Save, ForceSave, Load, DeleteFile and
 * DoesFileExist decide between the root, a subfolder named after the current scenario, or the
 * water park folder from the game mode and from whether the file's name hash is in one of two
 * lists. StartSaveManager must run first, because it sets the root folder and fills those lists.
 * Load falls back to BackupManager when a file cannot be read, and the Checksum region lists,
 * hashes, replaces or recompresses the stored strings across the root and its subfolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using UnityEngine;

namespace Evrivik.RCTM.DataManager {
	/// <summary>
	/// All state is static, so every caller shares one root folder, one friend folder, one Facebook
	/// control path and one pair of hash lists.
	/// </summary>
	public class SaveManager {

		/// <summary>
		/// Joined to Application.persistentDataPath in StartSaveManager to form defaultPath, the
		/// root that every relative save path below is combined with.
		/// </summary>
		private static readonly string SAVE_FOLDER_PATH = "SaveFolder";
		/// <summary>
		/// Joined to Application.persistentDataPath only inside SaveFriend, which is where
		/// friendSavePath gets its value.
		/// </summary>
		private static readonly string FRIEND_SAVE_FOLDER_PATH = "FriendSaveFolder";
		/// <summary>
		/// Subfolder of defaultPath. GetScenarioSaveFiles also matches directory names against it
		/// with Contains, not equality.
		/// </summary>
		public static readonly string WATER_PARK_SAVE_FOLDER_PATH = "WaterPark";
		/// <summary>
		/// Suffix for player blueprints. For example, "Full_Tower" + "_Custom" + ".gd" gives
		/// "Full_Tower_Custom.gd".
		/// </summary>
		private static readonly string BLUEPRINT_ID = "_Custom";
		private static readonly string FILE_TYPE = ".gd";
		/// <summary>
		/// Inserted before BLUEPRINT_ID in custom blueprint names. A coaster type "X" reads from
		/// "X_BYO_Custom.gd".
		/// </summary>
		public static readonly string BYO_ID = "_BYO";
		/// <summary>
		/// Folder under Resources that holds the built-in blueprint recipes read by
		/// LoadCoasterBlueprintData.
		/// </summary>
		private static readonly string BLUEPRINT_PATH = "Blueprints";
		/// <summary>
		/// LoadCoasterBlueprintData sends any blueprint whose identificationName contains this text
		/// to the custom-file path instead of Resources.
		/// </summary>
		private static readonly string CUSTOM_PATH = "Custom";
		/// <summary>
		/// Resources.Load paths take forward slashes on every platform, so this joins
		/// BLUEPRINT_PATH and the name instead of Path.Combine.
		/// </summary>
		private static readonly string divider = "/";
		/// <summary>
		/// Only Save checks this flag. ForceSave, SaveFriend and the bulk writers in this class
		/// write regardless of it.
		/// </summary>
		public static bool isAllowedToSave = true;
		
		// save file names
		public static readonly string FILENAME_ACCOUNT = "Account.gd";
		/// <summary>
		/// The values below double as SAVE_PATH names. Their GetHashCode values fill the
		/// mode-specific lists, so a SaveData's SAVE_PATH must equal one of them exactly to be
		/// routed into a subfolder.
		/// </summary>
		public static readonly string FILENAME_ACHIEVEMENTS = "Achievements.gd";
		public static readonly string FILENAME_CARD_INVENTORY = "CardInventory.gd";
		public static readonly string FILENAME_CHALLENGE = "Challenge.gd";
		public static readonly string FILENAME_MARKETING = "Marketing.gd";
		public static readonly string FILENAME_MISSION = "Mission.gd";
		/// <summary>
		/// Park.gd is in both mode lists, so while a scenario is running it lives under that
		/// scenario's folder, and in the water park it lives under WaterPark.
		/// </summary>
		public static readonly string FILENAME_PARK = "Park.gd";
		public static readonly string FILENAME_PARK_EXPANSIONS_STATES = "ParkExpansionStates.gd";
		public static readonly string FILENAME_PLAYER_BASIC_INFO_SAVE_DATA = "PlayerBasicInfoSaveData.gd";
		public static readonly string FILENAME_PLAYER_GIFTING_INFO_SAVE_DATA = "PlayerGiftingInfoSaveData.gd";
		public static readonly string FILENAME_CUSTOM_GIFT = "CustomGift.gd";
		public static readonly string FILENAME_SHOP = "Shop.gd";
		public static readonly string FILENAME_SIMULATION = "Simulation.gd";
		public static readonly string FILENAME_TUTORIAL = "Tutorial.gd";
		public static readonly string FILENAME_WALLET = "Wallet.gd";
		public static readonly string FILENAME_WORLD = "World.gd";
		public static readonly string FILENAME_LANDMARKS = "Landmarks.gd";
		
		/// <summary>
		/// Not in either list nor in CreateAllEmptyFiles, so it is always read and written at the
		/// root unless Load is given an explicit path.
		/// </summary>
		public static readonly string FILENAME_MALL = "Mall.gd";

		//Scenario files
		public static readonly string FILENAME_SCENARIO_GOAL = "ScenarioGoal.gd";
		/// <summary>
		/// These three names are matched by IsScenarioSaveFile, which makes Save and ForceSave
		/// prefix them with the scenario name even when no scenario is being played.
		/// </summary>
		public static readonly string FILENAME_SCENARIO = "Scenario.gd";
		public static readonly string FILENAME_SCENARIO_RESEARCH = "ScenarioResearch.gd";

		//Facebook file
		public static bool FacebookControlIsConnected = false;

		//Mini Game - Ridin' On A Train
		public static readonly string FILENAME_MINIGAMES = "MiniGames.gd";
		 
		/// <summary>
		/// One shared instance created at type initialisation. The property hands out the same
		/// object each time, so changes made by one caller are seen by all.
		/// </summary>
		private static CoasterSaveData temporaryCoasterData = new CoasterSaveData();
		public static CoasterSaveData TemporaryCoasterData {
			get { return temporaryCoasterData; }
		}

		/// <summary>
		/// Fills the scenario list once. The null check makes repeated StartSaveManager calls
		/// harmless. It holds 16 hashes: everything except Account, Tutorial, Wallet,
		/// PlayerBasicInfo, Mall and MiniGames.
		/// </summary>
		private static void InitializeListOfScenarioSpecificFileStatus() {

			// The list stays null until this runs, and IsScenarioSpecific would then throw
			// NullReferenceException on IndexOf.
			if(listOfScenarioSpecificFiles == null) {
				listOfScenarioSpecificFiles = new List<int>();
				listOfScenarioSpecificFiles.Add(FILENAME_ACHIEVEMENTS.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_CHALLENGE.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_MISSION.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_PARK.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_PARK_EXPANSIONS_STATES.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_PLAYER_GIFTING_INFO_SAVE_DATA.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_CUSTOM_GIFT.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_SHOP.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_SIMULATION.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_WORLD.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_CARD_INVENTORY.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_SCENARIO_GOAL.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_SCENARIO.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_SCENARIO_RESEARCH.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_LANDMARKS.GetHashCode());
				listOfScenarioSpecificFiles.Add(FILENAME_MARKETING.GetHashCode());
			}
		}

		/// <summary>
		/// Same pattern for the water park: 12 hashes, which is the scenario list minus
		/// ScenarioGoal, Scenario, ScenarioResearch and Marketing.
		/// </summary>
		private static void InitializeListOfWaterParkSpecificFileStatus() {

			if(listOfWaterParkSpecificFiles == null) {
				listOfWaterParkSpecificFiles = new List<int>();
				listOfWaterParkSpecificFiles.Add(FILENAME_ACHIEVEMENTS.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_CHALLENGE.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_MISSION.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_PARK.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_PARK_EXPANSIONS_STATES.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_PLAYER_GIFTING_INFO_SAVE_DATA.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_CUSTOM_GIFT.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_SHOP.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_SIMULATION.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_WORLD.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_CARD_INVENTORY.GetHashCode());
				listOfWaterParkSpecificFiles.Add(FILENAME_LANDMARKS.GetHashCode());
			}
		}

		/// <summary>
		/// Absolute root folder, assigned only in StartSaveManager. Every relative path in this
		/// class is combined with it.
		/// </summary>
		private static string defaultPath;
		/// <summary>
		/// Set only when SaveFriend runs. Friend reads in GetJsonFileAsString and SaveJSON combine
		/// with it, so they depend on SaveFriend having been called first.
		/// </summary>
		private static string friendSavePath;

		#region Start Save Manager
		/// <summary>
		/// Must be called before any other save method. It builds both hash lists, creates the root
		/// and water park folders, and syncs FacebookControlIsConnected with the control file.
		/// </summary>
		public static void StartSaveManager() {

			// The lists must exist before any routing check, because IsScenarioSpecific and
			// IsWaterParkSpecific dereference them directly.
			InitializeListOfScenarioSpecificFileStatus();
			InitializeListOfWaterParkSpecificFileStatus();

			// defaultPath has to be set before CreateSaveFolder below, which combines its argument
			// with it.
			defaultPath = Path.Combine(Application.persistentDataPath, SAVE_FOLDER_PATH);

			if(!Directory.Exists(defaultPath)) {
				try {
					Directory.CreateDirectory(defaultPath);
				} catch(Exception exception) {
					// Failing to create the root folder is treated as a storage problem: the game
					// is closed with a localised message and the exception type for diagnostics.
					Evrivik.RCTM.GameSystem.SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "SaveManager:StartSaveManager:" + exception.GetType().ToString());
				}
			}

			// The water park folder is created up front so later writes into it do not fail on a
			// missing directory.
			CreateSaveFolder(WATER_PARK_SAVE_FOLDER_PATH);

			// Check if can connect with Facebook via control file.
			facebookPath = Path.Combine(Application.persistentDataPath, "fb");

			// The control file's length alone encodes the state. SetFacebookFile writes a
			// one-character marker for connected and an empty file otherwise, so any non-zero
			// length reads as connected.
			if(File.Exists(facebookPath)) {
				var fileStream = File.OpenRead(facebookPath);
				FacebookControlIsConnected = fileStream.Length > 0;
				fileStream.Close();
			} else {
				// On first run an empty file is created, which both records "not connected" and
				// makes later SetFacebookFile writes target an existing path.
				File.WriteAllText(facebookPath, String.Empty);
				FacebookControlIsConnected = false;
			}
		}
		
		/// <summary>
		/// Takes a folder name relative to defaultPath, so it only works after StartSaveManager has
		/// set defaultPath.
		/// </summary>
		public static void CreateSaveFolder(string path) {
			
			path = Path.Combine(defaultPath, path);

			if(!Directory.Exists(path)) {
				try {
					Directory.CreateDirectory(path);
				} catch {
					Evrivik.RCTM.GameSystem.SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "SaveManager:StartSaveManager");
				}
			}
		}

		#endregion

		/// <summary>
		/// Strips every occurrence of the current scenario name from the key. For example, key
		/// "S1Park.gd" with scenario "S1" gives "Park.gd". With no scenario the key is returned
		/// unchanged.
		/// </summary>
		public static string GetUserDataKey(string userKey) {
			string currentScenario = ScenarioManager.Instance.GetCurrentScenarioIdentificationName();

			if(string.IsNullOrEmpty(currentScenario)) {
				return userKey;
			} else {
				return userKey.Replace(currentScenario, string.Empty);
			}
		}

		/// <summary>
		/// Callers pass SAVE_PATH.GetHashCode(), so matching is by string hash of the bare file
		/// name.
		/// </summary>
		public static bool IsScenarioSpecific(int hashCode) {
			return listOfScenarioSpecificFiles.IndexOf(hashCode) >= 0;
		}

		public static bool IsWaterParkSpecific(int hashCode) {
			return listOfWaterParkSpecificFiles.IndexOf(hashCode) >= 0;
		}

		/// <summary>
		/// Independent of the lists: it is true only for the three Scenario*.gd names.
		/// </summary>
		public static bool IsScenarioSaveFile(int hashCode) {
			return hashCode == FILENAME_SCENARIO.GetHashCode() || hashCode == FILENAME_SCENARIO_GOAL.GetHashCode() ||
				hashCode == FILENAME_SCENARIO_RESEARCH.GetHashCode();
		}

		private static List<int> listOfScenarioSpecificFiles;
		private static List<int> listOfWaterParkSpecificFiles;

		/// <summary>
		/// Runs only if the PlayerPrefs key exists, then makes the control file agree with the
		/// stored authentication flag.
		/// </summary>
		public static void InitializeFacebookFile() {

			//Check if there's control file. Facebook file will be necessary to connected players do not lose all their progress while facebook is down.

			if(PlayerPrefs.HasKey("FacebookAuthenticated")) {
				UserSettingsData settings = Settings.Instance.UserSettingsData;
				SaveManager.SetFacebookFile(settings.facebookAuthenticated);
				// Settings are saved again only for the logged-out case, after the control file
				// has been cleared.
				if(!settings.facebookAuthenticated) {
					settings.SaveSettings();
				}
			}
		}

		private static string facebookPath;
		/// <summary>
		/// Writes only when the requested state differs from FacebookControlIsConnected, so
		/// repeated calls with the same value do not touch the disk. It needs facebookPath, which
		/// StartSaveManager sets.
		/// </summary>
		public static void SetFacebookFile(bool isFbLoggedIn) {
				if(isFbLoggedIn) {
					if(!FacebookControlIsConnected) {
						File.WriteAllText(facebookPath, FACEBOOK_CONTROL_IS_CONNECTED_MARKER);
						FacebookControlIsConnected = true;
					}
				} else {
					if(FacebookControlIsConnected) {
						File.WriteAllText(facebookPath, String.Empty);
						FacebookControlIsConnected = false;
					}
				}
		}

		private static readonly string GenericErrorTitle = "generic__error";
		private static readonly string LostFilesError = "error__lost_files";
		private static readonly string GenericOk = "generic__ok";
		/// <summary>
		/// One character, so the control file's length becomes 1, which StartSaveManager reads as
		/// connected.
		/// </summary>
		private static readonly string FACEBOOK_CONTROL_IS_CONNECTED_MARKER = ".";

		#region Files Generation/Reset methods
		/// <summary>
		/// Main save path. It returns early in three cases: saving is disabled, SAVE_PATH is null,
		/// or the player is visiting a friend's park with data other than card inventory, wallet or
		/// gifting info. Otherwise it writes the file locally and may queue the same compressed
		/// string for remote storage.
		/// </summary>
		public static void Save<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new() {
			if(!isAllowedToSave) {
				return;
			}
			if(saveData.SAVE_PATH == null) {
				return;
			}
			if(SystemManager.IsVisitingFriendPark() && !(saveData is CardInventorySaveData || saveData is WalletSaveData || saveData is PlayerGiftingInfoSaveData)) {
				return;
			}
			string savePath = saveData.SAVE_PATH;
			// Scenario routing wins over water park routing. For example, SAVE_PATH "Park.gd" in
			// scenario "S1" becomes "S1" combined with "Park.gd". "Scenario.gd" is prefixed in any
			// mode when a scenario name is available.
			if((SystemManager.IsPlayingScenario() && IsScenarioSpecific(savePath.GetHashCode())) || IsScenarioSaveFile(savePath.GetHashCode())) {
				string scenarioIDName = ScenarioManager.Instance.GetCurrentScenarioIdentificationName();
				// With no current scenario name the file falls back to the root folder instead of
				// an empty subfolder.
				if(!string.IsNullOrEmpty(scenarioIDName)) {
					savePath = Path.Combine(scenarioIDName, savePath);
				}
			} else if(SystemManager.IsPlayingWaterPark() && IsWaterParkSpecific(savePath.GetHashCode())) {
				savePath = Path.Combine(WATER_PARK_SAVE_FOLDER_PATH, savePath);
			}

			// SaveJSON compresses the JSON. Its return value, the compressed string, is what gets
			// forwarded below, so remote copies hold the same bytes as the local file.
			string jsonString = SaveJSON(JsonUtility.ToJson(saveData), savePath, false, false,saveData.IsShared);

			if(saveData.SaveToPlayfab) {
				SocialPlatformsManager.Instance.PrepareToSaveGame(savePath, jsonString, saveData.IsPrivate, false);
			}
		}

		/// <summary>
		/// Writes into the friend folder, creating it on demand. This is also where friendSavePath
		/// is set for later friend reads and ResetVisitingData.
		/// </summary>
		public static void SaveFriend<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new() {
			friendSavePath = Path.Combine(Application.persistentDataPath, FRIEND_SAVE_FOLDER_PATH);

			if(!Directory.Exists(friendSavePath)) {
				Directory.CreateDirectory(friendSavePath);
			}

			if(saveData.SAVE_PATH == null) {
				return;
			}
			
			// No scenario or water park routing is applied: friend files sit flat under the friend
			// folder by SAVE_PATH.
			SaveJSON(JsonUtility.ToJson(saveData), saveData.SAVE_PATH, false, true,false);
		}

		/// <summary>
		/// Forces a save on the specified save data. Ignoring allowance to save and visiting, used for default CardInventory / Wallet / Gifts when visiting friend.
		/// </summary>
		/// <param name="saveData">Save data.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		/// <typeparam name="S">The 2nd type parameter.</typeparam>
		public static void ForceSave<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new() {
			// Uses the same routing as Save but never forwards the data for remote saving.
			if(saveData.SAVE_PATH == null) {
				return;
			}
			string savePath = saveData.SAVE_PATH;

			if((SystemManager.IsPlayingScenario() && IsScenarioSpecific(savePath.GetHashCode())) || IsScenarioSaveFile(savePath.GetHashCode())) {
				string scenarioIDName = ScenarioManager.Instance.GetCurrentScenarioIdentificationName();
				if(!string.IsNullOrEmpty(scenarioIDName)) {
					savePath = Path.Combine(scenarioIDName, savePath);
				}
			} else if(SystemManager.IsPlayingWaterPark() && IsWaterParkSpecific(savePath.GetHashCode())) {
				savePath = Path.Combine(WATER_PARK_SAVE_FOLDER_PATH, savePath);
			}

			string json = JsonUtility.ToJson(saveData);
			SaveJSON(json, savePath, false, false,false);
		}

		/// <summary>
		/// Saves coaster blueprint.
		/// </summary>
		/// <param name="entity"> Coaster entity whose instance save file is stored as custom blueprint.</param>
		public static void SaveCoasterBlueprint(ParkEntity entity) {
			// The instance file is found by identificationName plus instanceNumber. For example,
			// "Full_Tower" instance 3 reads "Full_Tower3.gd" and writes "Full_Tower_Custom.gd".
			string coasterName = entity.parkEntityData.identificationName + BLUEPRINT_ID + FILE_TYPE;
			string instanceName = entity.parkEntityData.identificationName + entity.instanceNumber + FILE_TYPE;

			if(SystemManager.IsPlayingWaterPark()) {
				coasterName = Path.Combine(WATER_PARK_SAVE_FOLDER_PATH, coasterName);
				instanceName = Path.Combine(WATER_PARK_SAVE_FOLDER_PATH, instanceName);
			}

			// Both paths are made absolute here. GetJsonFileAsString and SaveJSON combine them
			// with defaultPath again, and Path.Combine returns its second argument unchanged when
			// that argument is rooted.
			string savePath = Path.Combine(defaultPath, coasterName);
			instanceName = Path.Combine(defaultPath, instanceName);

			CoasterSaveData saveData = new CoasterSaveData();
			// A missing instance file yields an empty string. The blueprint is then written from a
			// fresh CoasterSaveData with only creationDate set.
			string json = GetJsonFileAsString(instanceName, true);
			JsonUtility.FromJsonOverwrite(json, saveData);
			saveData.creationDate = JsonUtilityX.DateTime2String(TimeManager.Instance.GetDateTime());
			json = JsonUtility.ToJson(saveData);

			string jsonString = SaveJSON(json, savePath, false, false, false);
			// Called after the write so the recipe computation can see the new custom file for
			// this coaster type.
			BlueprintCoasterData.ComputeCustomRecipe(entity.parkEntityData.GetCoasterType());
			if(saveData.SaveToPlayfab) {
				// The remote key is the relative coasterName, not the absolute savePath used
				// locally.
				SocialPlatformsManager.Instance.PrepareToSaveGame(coasterName, jsonString, saveData.IsPrivate, false);
			}
			AnalyticsWrapper.SendEvent(AnalyticsConstants.CoasterBlueprintSavedEventName, new Dictionary<string, object>
				{
					{
						"blueprintSavedPlayerLevel", Account.Instance.PlayerLevel
					},
					{
						"blueprintSavedParkContext", SystemManager.Instance.CurrentGameStatus.ToString()
					}
				}, false);
		}

		/// <summary>
		/// Checks weather the custom player blueprint exists or not by coasterSaveData name.
		/// </summary>
		/// <param name="entity">Coaster Entity</param>
		/// <remarks> It is different from LoadCoasterBlueprintData it is user for custom BluePrint.</remarks>
		public static bool CheckCustomCoasterBlueprintExistence(ParkEntity entity) {

			// Existence is decided by a successful load of "<coasterType>_BYO_Custom.gd", so a
			// file that exists but fails to parse counts as absent.
			var saveData = LoadCustomCoasterBlueprintData(entity.construction.GetBrick<CoasterBrick>().baseCoasterData.coasterType.ToString());
			return saveData != null;
		}

		/// <summary>
		/// Loads the coaster blueprint data.
		/// </summary>
		/// <returns> Coaster save data with all info preloaded. </returns>
		/// <param name="bpData"> Coaster save data. Containing the coaster name to be preloaded (eg.: Full_Tower.gd) </param>
		public static CoasterSaveData LoadCoasterBlueprintData(BlueprintCoasterData bpData) {
			// Three outcomes: a custom-named blueprint is delegated to the player file, a bundled
			// recipe is read from Resources/Blueprints, and null is returned when neither is
			// found.
			CoasterSaveData saveData = new CoasterSaveData();
			if(bpData.identificationName.Contains(CUSTOM_PATH)) {
				return LoadCustomCoasterBlueprintData(bpData.coasterType.ToString());
			}

			// For a TextAsset, ToString returns the asset's text, which is taken here as the
			// blueprint JSON.
			UnityEngine.Object loadedRecipe = Resources.Load(BLUEPRINT_PATH + divider + bpData.identificationName);

			if(loadedRecipe != null) {
				string json = loadedRecipe.ToString();
				JsonUtility.FromJsonOverwrite(json, saveData);
				return saveData;
			}
			return null;
		}

		/// <summary>
		/// Loads the custom coaster blueprint data.
		/// </summary>
		/// <returns> Coaster save data with all info preloaded. </returns>
		/// <param name="coasterType"> Coaster type whose custom blueprint is to be preloaded. </param>
		public static CoasterSaveData LoadCustomCoasterBlueprintData(string coasterType) {
			CoasterSaveData saveData = new CoasterSaveData();
			// Built from the coaster type, not an entity name, so a blueprint saved by
			// SaveCoasterBlueprint is found here only if its identificationName was coasterType +
			// "_BYO".
			string coasterName = coasterType + BYO_ID + BLUEPRINT_ID + FILE_TYPE;

			if(SystemManager.IsPlayingWaterPark()) {
				coasterName = Path.Combine(WATER_PARK_SAVE_FOLDER_PATH, coasterName);
			}

			string json = GetJsonFileAsString(coasterName, true);
			// An empty string means the file is missing or was refused, so null is returned
			// without parsing.
			if(json != string.Empty) {
				try {
					JsonUtility.FromJsonOverwrite(json, saveData);
					return saveData;
				} catch(Exception) {
					DebugTools.LogError("SaveManager - error loading custom coaster blueprint data for " + coasterType);
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Loads a new save data of the given type.
		/// </summary>
		/// <param name="friendlyLoad">If set to <c>true</c> loads from the friend save folder.</param>
		/// <param name="path">Optional subfolder.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static S Load<T, S>(bool friendlyLoad = false, string path = null) where S : SaveData<T, S>, new() {
			// Creates a fresh instance so the overload below can fill it. A missing or empty file
			// returns null rather than this default object.
			S saveData = new S();
			return Load<T, S>(saveData, friendlyLoad, path);
		}

		/// <summary>
		/// Load save data based in user-set options
		/// </summary>
		/// <returns>The load.</returns>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		/// <param name="saveData">Save data.</param>
		/// <param name="friendlyLoad">If set to <c>true</c> friendly load.</param>
		public static S Load<T, S>(S saveData, bool friendlyLoad = false, string path = null) where S : SaveData<T, S>, new() {
			// An explicit path overrides mode-based routing. Unlike Save, the three Scenario*.gd
			// files get a subfolder here only while a scenario is being played.
			string subfolder = null;
			string savePath = saveData.SAVE_PATH;
			if(path != null) {
				subfolder = path;
			} else if(SystemManager.IsPlayingScenario() && IsScenarioSpecific(savePath.GetHashCode())) {
				// If the current scenario name is null, subfolder stays null and the root copy is
				// read.
				subfolder = ScenarioManager.Instance.GetCurrentScenarioIdentificationName();
			} else if(SystemManager.IsPlayingWaterPark() && IsWaterParkSpecific(savePath.GetHashCode())) {
				subfolder = WATER_PARK_SAVE_FOLDER_PATH;
			} 
			if(subfolder != null) {
				// We need to know the scenario to load the scenario-specific save file.
				// Hacky business to avoid modifying code that calls SaveManager.Load().
				savePath = Path.Combine(subfolder, savePath);
			}
			
			string json;
			try {
				json = GetJsonFileAsString(savePath, true, friendlyLoad, saveData.IsShared);
				// A missing file yields an empty string, and the method then returns null instead
				// of a default-filled object.
				if(json.Length == 0) {
					return null;
				}
				JsonUtility.FromJsonOverwrite(json, saveData);
			} catch(Exception) {
				//If the file cannot be read or its JSON cannot be serialized, it has become corrupted somehow.
				DebugTools.LogError("SaveManager: Exception reading json for " + savePath + "; possibly it's corrupted! Will try to find backup now.");
				
				//Try to get content from current backup if available... 
				string backupPath = defaultPath;
				// The backup lookup is pointed at the same subfolder the failed file was in, for
				// example the scenario folder.
				if(subfolder != null) {
					backupPath = Path.Combine(backupPath, subfolder);
				}
				// If no backup is available, the method skips to the end and returns saveData in
				// whatever state the failed read left it.
				if(BackupManager.TryGetContentFromBackup<T, S>(backupPath, saveData)) {
					// Re-reads from the local folder, not the friend folder, even when
					// friendlyLoad was set. This relies on TryGetContentFromBackup having restored
					// the file there.
					json = GetJsonFileAsString(savePath, true,false, saveData.IsShared);
					if(json.Length == 0){
						GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString("error__lost_files"));
						gameDialog.title = Localization.Instance.GetLocalizedString("generic__error");
						gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString("generic__ok");
						gameDialog.closeButtonEnabled = false;
						ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.GAME_DIALOG.GetHashCode(), gameDialog);
						AnalyticsWrapper.SendCorruptedSaveEvent(savePath, AnalyticsConstants.NoBackupEventValue);
						// Restored but empty: the player is warned, the event is tagged as having
						// no backup, and null is returned.
						return null;
					}
					try{
						JsonUtility.FromJsonOverwrite(json, saveData);
						GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString("error__lost_files"));
						gameDialog.title = Localization.Instance.GetLocalizedString("generic__error");
						gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString("generic__ok");
						gameDialog.closeButtonEnabled = false;
						ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.GAME_DIALOG.GetHashCode(), gameDialog);
						// Recovery worked, but the player is still told files were lost, and the
						// event records the backup as recovered.
						AnalyticsWrapper.SendCorruptedSaveEvent(savePath, AnalyticsConstants.BackupRecoveredEventValue);
					}catch(Exception){
						GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString("error__lost_files"));
						gameDialog.title = Localization.Instance.GetLocalizedString("generic__error");
						gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString("generic__ok");
						gameDialog.closeButtonEnabled = false;
						ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.GAME_DIALOG.GetHashCode(), gameDialog);
						// The backup itself would not parse. The player is warned and saveData,
						// possibly partly filled, is still returned below.
						AnalyticsWrapper.SendCorruptedSaveEvent(savePath, AnalyticsConstants.BackupCorruptedEventValue);
					}
				}
			}
			return saveData;
		}

		public static void LoadCoasterData(CoasterSaveData coasterSaveData, bool isFriendly, string path) {
			coasterSaveData = Load<ParkEntity, CoasterSaveData>(coasterSaveData, isFriendly, path);
		}

		/// <summary>
		/// Reads by a name relative to defaultPath with no routing. Null or empty names
		/// short-circuit to an empty string.
		/// </summary>
		public static string LoadBySaveDataName(string saveDataName) {
			if(string.IsNullOrEmpty(saveDataName)) {
				return string.Empty;
			}

			return GetJsonFileAsString(saveDataName, true);
		}

		/// <summary>
		/// Deletes only the root copy at SAVE_PATH. Scenario and water park copies are not
		/// considered.
		/// </summary>
		public static void ResetSaveFile<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new() {
			string savePath = Path.Combine(defaultPath, saveData.SAVE_PATH);

			if(!File.Exists(savePath)) {
				DebugTools.LogError("SaveManager: Tried to reset a save file that does not exist");
				return;
			}
			File.Delete(savePath);
			return;
		}

		/// <summary>
		/// Removes every file at the root, then every file one level down in each subfolder,
		/// including the water park folder, and finally their backups. The folders themselves
		/// remain.
		/// </summary>
		public static void DeleteAllSaves() {
			DirectoryInfo directoryInfos = new DirectoryInfo(defaultPath);
			FileInfo[] saveFileInfos = directoryInfos.GetFiles();
			//first delete files of the current scenario
			for(int i = 0; i < saveFileInfos.Length; i++) {
				saveFileInfos[i].Delete();
			}
			//then delete files of other scenarios
			var scenarioFiles = GetScenarioSaveFiles(true);
			if(scenarioFiles != null && scenarioFiles.Count > 0) {
				DeleteScenarioSaveFiles(scenarioFiles, true);
			}
		}

		/// <summary>
		/// Resets all saves, deleting all single file
		/// </summary>
		public static void ResetAllSaves() {
			// Root files and files in each immediate subfolder are first truncated to zero length.
			// The subfolder files are then deleted by DeleteScenarioSaveFiles, so only the root
			// keeps truncated files before CreateAllEmptyFiles runs.
			DirectoryInfo directoryInfos = new DirectoryInfo(defaultPath);
			FileInfo[] saveFileInfos = directoryInfos.GetFiles();
			DirectoryInfo[] scenarioDirectories = directoryInfos.GetDirectories();
			for(int i = 0; i < saveFileInfos.Length; i++) {
				File.WriteAllText(saveFileInfos[i].FullName, string.Empty);
			}
			foreach(DirectoryInfo scenarioDir in scenarioDirectories) {
				FileInfo[] fileInfos = scenarioDir.GetFiles();
				foreach(FileInfo fileInfo in fileInfos) {
					File.WriteAllText(fileInfo.FullName, string.Empty);
				}
			}
			//then delete files of other scenarios
			var scenarioFiles = GetScenarioSaveFiles(true);
			if(scenarioFiles != null && scenarioFiles.Count > 0) {
				DeleteScenarioSaveFiles(scenarioFiles, true);
			}
			
			CreateAllEmptyFiles();
		}
		
		/// <summary>
		/// Writes 17 zero-length files into the current scenario's folder when a scenario is
		/// playing and its name is not null, otherwise into the root. Mall, Marketing and the
		/// Scenario*.gd files are not among them.
		/// </summary>
		public static void CreateAllEmptyFiles(){
			string pathChosen = defaultPath;
			if(SystemManager.IsPlayingScenario()) {
				if(ScenarioManager.Instance.GetCurrentScenarioIdentificationName() != null) {
					pathChosen = Path.Combine(defaultPath, ScenarioManager.Instance.GetCurrentScenarioIdentificationName());
				}
			} 
			
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_ACCOUNT), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_ACHIEVEMENTS), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_CARD_INVENTORY), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_CHALLENGE), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_MISSION), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_PARK), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_PARK_EXPANSIONS_STATES), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_PLAYER_BASIC_INFO_SAVE_DATA), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_PLAYER_GIFTING_INFO_SAVE_DATA), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_CUSTOM_GIFT), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_SHOP), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_SIMULATION), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_TUTORIAL), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_WALLET), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_WORLD), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_LANDMARKS), string.Empty);
			File.WriteAllText(Path.Combine(pathChosen, FILENAME_MINIGAMES), string.Empty);
		}

		/// <summary>
		/// Removes only top-level files from the friend folder. If SaveFriend never ran,
		/// friendSavePath is null and Directory.Exists returns false, so nothing happens.
		/// </summary>
		public static void ResetVisitingData() {
			if(!Directory.Exists(friendSavePath)) {
				return;
			}
			DirectoryInfo directoryInfos = new DirectoryInfo(friendSavePath);
			FileInfo[] saveFileInfos = directoryInfos.GetFiles();
			for(int i = 0; i < saveFileInfos.Length; i++) {
				saveFileInfos[i].Delete();
			}
		}
		#endregion


		//Returns a list of files for ALL scenarios (folder hierarchy is flattened)
		public static List<string> GetScenarioSaveFiles(bool includeWaterParkFiles = false) {
			// Looks only one level deep. Each entry is "folder" combined with "file", relative to
			// defaultPath, and top-level files are excluded.
			DirectoryInfo parkSaveFilesInfo = new DirectoryInfo(defaultPath);
			DirectoryInfo[] parkSaveDirInfos = parkSaveFilesInfo.GetDirectories();
			FileInfo[] parkSaveFileInfos;
			List<string> scenarioFiles = new List<string>();
			if(parkSaveDirInfos != null && parkSaveDirInfos.Length > 0) {
				for(int i = 0, count = parkSaveDirInfos.Length; i < count; i++) {
					// Matched with Contains, so any folder name that includes "WaterPark" is
					// skipped when the flag is false.
					if(!includeWaterParkFiles && parkSaveDirInfos[i].Name.Contains(WATER_PARK_SAVE_FOLDER_PATH)) {
						continue;
					}
					parkSaveFileInfos = parkSaveDirInfos[i].GetFiles();
					if(parkSaveFileInfos != null && parkSaveFileInfos.Length > 0) {
						foreach(FileInfo saveFileInfo in parkSaveFileInfos) {
							scenarioFiles.Add(Path.Combine(parkSaveDirInfos[i].Name, saveFileInfo.Name));
						}
					}

				}
			}

			return scenarioFiles;
		}

		public static void DeleteScenarioSaveFiles(List<string> scenarioFiles, bool includeWaterParkFiles = false) {
			// Walks the list from last to first. File.Delete does not throw for a file that is
			// already gone, so stale entries are harmless.
			for(int i = scenarioFiles.Count - 1, j = 0; i >= j; i--) {
				string scenarioPath = Path.Combine(defaultPath, scenarioFiles[i]);
				File.Delete(scenarioPath);
			}

			//Eventually, there's a backup folder that also needs to have their scenario saves deleted!
			//We do it afterwards so we don't mismatch between original & backup save files.
			BackupManager.DeleteScenarioSaveFilesBackup(includeWaterParkFiles);
		}

		/// <summary>
		/// Unlike Save, every path gets the scenario or water park prefix in those modes, not only
		/// listed files. The Contains check stops a path such as "S1/Park.gd" from being prefixed
		/// twice.
		/// </summary>
		public static void DeleteFile(string filePath) {
			string savePath = filePath;

			if(SystemManager.IsPlayingScenario()) {
				string scenarioIDName = ScenarioManager.Instance.GetCurrentScenarioIdentificationName();
				if(!string.IsNullOrEmpty(scenarioIDName) && !savePath.Contains(scenarioIDName)) {
					savePath = Path.Combine(scenarioIDName, savePath);
				}
			} else if(SystemManager.IsPlayingWaterPark() && !savePath.Contains(WATER_PARK_SAVE_FOLDER_PATH)) {
				savePath = Path.Combine(WATER_PARK_SAVE_FOLDER_PATH, savePath);
			}

			string fullPath = Path.Combine(defaultPath, savePath);
			// The existence check makes deleting a missing file a silent no-op.
			if(File.Exists(fullPath)) {
				File.Delete(fullPath);
			}
		}

		/// <summary>
		/// Uses the same prefixing as DeleteFile, so a true result here means DeleteFile on the
		/// same argument would find the file.
		/// </summary>
		public static bool DoesFileExist(string filePath) {
			string savePath = filePath;

			if(SystemManager.IsPlayingScenario()) {
				string scenarioIDName = ScenarioManager.Instance.GetCurrentScenarioIdentificationName();
				if(!string.IsNullOrEmpty(scenarioIDName) && !savePath.Contains(scenarioIDName)) {
					savePath = Path.Combine(scenarioIDName, savePath);
				}
			} else if(SystemManager.IsPlayingWaterPark() && !savePath.Contains(WATER_PARK_SAVE_FOLDER_PATH)) {
				savePath = Path.Combine(WATER_PARK_SAVE_FOLDER_PATH, savePath);
			}

			string fullPath = Path.Combine(defaultPath, savePath);
			return File.Exists(fullPath);
		}

		/// <summary>
		/// Returns an empty string when the name contains "/." or the file is missing. A
		/// zero-length file skips deserialization. Only after that is the stored string optionally
		/// decompressed.
		/// </summary>
		private static string GetJsonFileAsString(string fileName, bool shouldDecompress,bool isFriendData = false, bool isShared = false) {
			string saveFilePath = string.Empty;
			if(!fileName.Contains("/.")){
				if(isFriendData) {
					saveFilePath = Path.Combine(friendSavePath, fileName);
				} else {
					// Callers pass either names relative to the root or absolute paths;
					// Path.Combine returns an absolute second argument as it is.
					saveFilePath = Path.Combine(defaultPath, fileName);
				}

				if(!File.Exists(saveFilePath)) {
					return string.Empty;
				}

				BinaryFormatter bf = new BinaryFormatter();
				// Any SerializationException thrown by the binder leaves this method, so Load's
				// catch treats the file as corrupted and turns to the backup.
				bf.Binder = new StringOnlySaveBinder();
				string returnJson = string.Empty;
				using(FileStream saveFileStream = File.Open(saveFilePath, FileMode.Open)) {
					if(saveFileStream.Length > 0)
						returnJson = (string) bf.Deserialize(saveFileStream).ToString();
				}

				// The Checksum methods pass false here, so they see the stored compressed text
				// rather than JSON.
				if(shouldDecompress) {
					return Evrivik.RCTM.Utils.SaveFileUtils.DecompressSaveFileString(returnJson);
				} else {
					return returnJson;
				}
			}
			return string.Empty;
		}

		// Save files only hold a serialized string; any other type is refused.
		private sealed class StringOnlySaveBinder : SerializationBinder {
			public override Type BindToType(string assemblyName, string typeName) {
				throw new SerializationException("Unexpected type in save file: " + typeName);
			}
		}

		#region Checksum
		/// <summary>
		/// Fills the dictionary with raw, still-compressed contents. Keys are root file names and
		/// "folder" combined with "file" for files one level down. A null argument is replaced by a
		/// new dictionary, which the caller sees through ref.
		/// </summary>
		public static void GetAllLocalSaves(ref Dictionary<string, string> allLocalSaves) {
			if(allLocalSaves == null) {
				allLocalSaves = new Dictionary<string, string>();
			} else if(allLocalSaves.Count > 0) {
				allLocalSaves.Clear();
			}

			string[] saveFilesPaths = System.IO.Directory.GetFiles(defaultPath);
			if(saveFilesPaths != null && saveFilesPaths.Length > 0) {
				for(int i = 0; i < saveFilesPaths.Length; i++) {
					// The absolute path from GetFiles is passed directly. Path.Combine inside
					// GetJsonFileAsString keeps it as it is.
					allLocalSaves[Path.GetFileName(saveFilesPaths[i])] = GetJsonFileAsString(saveFilesPaths[i], false);
				}
			}

			DirectoryInfo parkSaveFilesInfo = new DirectoryInfo(defaultPath);
			DirectoryInfo[] parkSaveDirInfos = parkSaveFilesInfo.GetDirectories();
			if(parkSaveDirInfos != null && parkSaveDirInfos.Length > 0) {
				FileInfo[] parkSaveFileInfos;
				
				for(int i = 0, count = parkSaveDirInfos.Length; i < count; i++) {
					parkSaveFileInfos = parkSaveDirInfos[i].GetFiles();
					if(parkSaveFileInfos != null && parkSaveFileInfos.Length > 0) {
						int scenarioFileIndex = 0;
						foreach(FileInfo saveFileInfo in parkSaveFileInfos) {
							scenarioFileIndex++;
							allLocalSaves[Path.Combine(parkSaveDirInfos[i].Name, saveFileInfo.Name)] =
								GetJsonFileAsString(saveFileInfo.FullName, false);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads every root and first-level file without decompressing. Any content that
		/// SaveFileUtils does not report as compressed is written back through SaveJSON, which
		/// compresses it.
		/// </summary>
		public static void CheckLocalSavesBeforeUpload() {
			string[] saveFilesPaths = System.IO.Directory.GetFiles(defaultPath);
			if(saveFilesPaths != null && saveFilesPaths.Length > 0) {
				for(int i = 0; i < saveFilesPaths.Length; i++) {
					string saveFilePath = saveFilesPaths[i];
					string localSave = GetJsonFileAsString(saveFilePath, false);
					if(!Evrivik.RCTM.Utils.SaveFileUtils.IsStringCompressed(localSave)) {
						SaveJSON(localSave, Path.GetFileName(saveFilePath), false);
					}
				}
			}

			DirectoryInfo saveFilesInfo = new DirectoryInfo(defaultPath);
			DirectoryInfo[] saveDirInfos = saveFilesInfo.GetDirectories();
			if(saveDirInfos != null && saveDirInfos.Length > 0) {
				FileInfo[] parkSaveFileInfos;

				for(int i = 0, count = saveDirInfos.Length; i < count; i++) {
					parkSaveFileInfos = saveDirInfos[i].GetFiles();
					if(parkSaveFileInfos != null && parkSaveFileInfos.Length > 0) {
						foreach(FileInfo saveFileInfo in parkSaveFileInfos) {
							string saveFilePath = saveFileInfo.FullName;
							string localSave = GetJsonFileAsString(saveFilePath, false);
							if(!Evrivik.RCTM.Utils.SaveFileUtils.IsStringCompressed(localSave)) {
								SaveJSON(localSave, Path.Combine(saveDirInfos[i].Name, saveFileInfo.Name), false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each key is a path relative to defaultPath, such as "S1" combined with "Park.gd". Values
		/// are written with alreadyCompressed true, so they must already be in the compressed form
		/// GetJsonFileAsString expects.
		/// </summary>
		public static void ReplaceAllLocalSaves(Dictionary<string, string> newSaves) {
			if(newSaves == null) {
				return;
			}

			foreach(KeyValuePair<string, string> savePair in newSaves) {
				string saveSubPath = savePair.Key;
				string saveData = savePair.Value;
				SaveJSON(saveData, saveSubPath,true);
			}
		}

		/// <summary>
		/// Hashes only root files, not subfolders. Their raw stored strings are concatenated in the
		/// order Directory.GetFiles returns them. Any exception, or no content at all, gives an
		/// empty string.
		/// </summary>
		public static string CalculateSaveGameChecksum() {

			try {
				// Get the checksum of whole game save.
				string[] allSaveGameFilesPath = System.IO.Directory.GetFiles(defaultPath);
				if(allSaveGameFilesPath == null || allSaveGameFilesPath.Length == 0) {
					// There are no save game files.
					return string.Empty;
				}

				// Merge all save game files into one string.
				StringBuilder allSaveGameFilesContent = new StringBuilder();
				for(int i = 0; i < allSaveGameFilesPath.Length; i++) {
					allSaveGameFilesContent.Append(GetJsonFileAsString(allSaveGameFilesPath[i], false));
				}
				if(allSaveGameFilesContent.Length == 0) {
					// There are no save game files.
					return string.Empty;
				}

				// Get the checksum of whole game save.
				MD5CryptoServiceProvider md5SumProvider = new MD5CryptoServiceProvider();
				// The text is ASCII-encoded before hashing. MD5 gives 16 bytes, and with the "x2"
				// format each becomes two lowercase hex digits, so the result is 32 characters
				// long.
				byte[] md5Sum = md5SumProvider.ComputeHash(Encoding.ASCII.GetBytes(allSaveGameFilesContent.ToString()));
				StringBuilder md5SumUpperString = new StringBuilder();
				for(int i = 0; i < md5Sum.Length; i++) {
					md5SumUpperString.Append(md5Sum[i].ToString(MD5SUM_STRING_CONVERSION_PARAMETER).ToLowerInvariant());
				}

				return md5SumUpperString.ToString();
			} catch(Exception) {
				return string.Empty;
			}
		}

		private static readonly string MD5SUM_STRING_CONVERSION_PARAMETER = "x2";

		/// <summary>
		/// Appends root file names, then "folder" combined with "file" for each first-level file,
		/// each followed by appendToName. It returns before listing subfolders when the root holds
		/// no files.
		/// </summary>
		public static void GetAllSaveGameNames(List<string> saveGameNames, string appendToName = "") {
			DirectoryInfo saveFilesInfo = new DirectoryInfo(defaultPath);
			FileInfo[] saveFileInfos = saveFilesInfo.GetFiles();
			if(saveFileInfos == null || saveFileInfos.Length == 0) {
				return;
			}

			for(int i = 0; i < saveFileInfos.Length; i++) {
				saveGameNames.Add(saveFileInfos[i].Name + appendToName);
			}

			DirectoryInfo[] scenarioDirectoriesInfo = saveFilesInfo.GetDirectories();
			if(scenarioDirectoriesInfo != null && scenarioDirectoriesInfo.Length > 0) {
				FileInfo[] scenarioFiles;
				for(int i = 0, count = scenarioDirectoriesInfo.Length; i < count; i++) {
					scenarioFiles = scenarioDirectoriesInfo[i].GetFiles();
					if(scenarioFiles != null && scenarioFiles.Length > 0) {
						foreach(FileInfo scenarioFile in scenarioFiles) {
							saveGameNames.Add(Path.Combine(scenarioDirectoriesInfo[i].Name, scenarioFile.Name) + appendToName);
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Saves the json string, compressed, to the save file.
		/// </summary>
		/// <param name="jsonString">Json string.</param>
		/// <param name="saveFilePath">Save file path.</param>
		private static string SaveJSON(string jsonString, string saveFilePath, bool alreadyCompressed,bool friendlyData = false,bool isShared = false) {
			// An empty path is only logged. The write still goes ahead against defaultPath itself.
			if(saveFilePath == string.Empty) {
				Debug.LogError("Save Manager exception: save path is empty.");
			}
			//Compress save file
			string compressedContent = alreadyCompressed?jsonString: 
				                           Evrivik.RCTM.Utils.SaveFileUtils.CompressSaveFileString(jsonString);

			string saveFullPath = string.Empty;
			
			if(friendlyData) {
				saveFullPath = Path.Combine(friendSavePath, saveFilePath);
			} else {
				saveFullPath = Path.Combine(defaultPath, saveFilePath);
			}

			// Up to three attempts. A success breaks out of the loop. Each failure logs and asks
			// SystemManager to close the game with a storage message before the next attempt.
			for(int safetyNet = 0; safetyNet < 3; safetyNet++) {
				try {
					BinaryFormatter bf = new BinaryFormatter();
					FileStream saveFileStream = File.Create(saveFullPath);
					bf.Serialize(saveFileStream, compressedContent);
					saveFileStream.Close();
					break;
				} catch(Exception e) {
					Evrivik.RCTM.Debugging.DebugTools.LogError(e.Message);
					Evrivik.RCTM.GameSystem.SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "SaveManager:SaveJSON:" + e.GetType().ToString());
				}
			}
			// Returns the compressed string even when every attempt failed, and Save and
			// SaveCoasterBlueprint forward it for remote saving.
			return compressedContent;
		}
		
		/// <summary>
		/// Backs up the whole root folder. Load later asks BackupManager for content from the same
		/// root or the matching subfolder.
		/// </summary>
		public static void BackupGameSave() {
			BackupManager.BackupGameSave(defaultPath);
		}
	}
}
