/*
 * Persists game state as JSON that is compressed and then written, as one serialized string, into
 * one file per save under the app's persistent data folder, with a second folder for a visited
 * friend's data. StartSaveManager has to run first: it sets the save folder path, starts the
 * backup manager and reads the Facebook marker file that other members rely on. Save writes are
 * gated by isAllowedToSave and by visiting state, and the compressed text can be handed to
 * SocialPlatformsManager for remote storage. Load reverses the chain and turns to BackupManager
 * when the JSON cannot be parsed. Bulk helpers list, checksum, replace or empty the stored strings
 * of the whole folder, and coaster blueprints are kept as extra files beside the saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Data;
using Copper.Module.ViewManagerSystem;

using UnityEngine;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.SaveManager
{
    public class SaveManager
    {
        /// <summary>
        /// Folder name under persistentDataPath for the player's own saves; StartSaveManager
        /// combines it into savePath.
        /// </summary>
        private static readonly string SAVE_FOLDER_PATH = "SaveFolder";
        /// <summary>
        /// Folder for a visited friend's data; only SaveFriend combines it into friendSavePath.
        /// </summary>
        private static readonly string FRIEND_SAVE_FOLDER_PATH = "FriendSaveFolder";
        
        // Coaster blueprint id is necessary to differ from raw blueprints
        private static readonly string BLUEPRINT_ID = "_Custom";
        private static readonly string FILE_TYPE = ".gd";
        /// <summary>
        /// Placed before BLUEPRINT_ID in custom blueprint file names, so a coaster type "Wooden"
        /// gives "Wooden_BYO_Custom.gd".
        /// </summary>
        private static readonly string BYO_ID = "_BYO";
        /// <summary>
        /// Resources folder searched by LoadCoasterBlueprintData for blueprints whose name does not
        /// contain "Custom".
        /// </summary>
        private static readonly string BLUEPRINT_PATH = "Blueprints";
        private static readonly string CUSTOM_PATH = "Custom";
        private static readonly string divider = "/";

        /// <summary>
        /// Localization keys for the lost-files dialog that Load shows after a parse failure.
        /// </summary>
        private static readonly string GenericErrorTitle = "generic__error";
        private static readonly string LostFilesError = "error__lost_files";
        private static readonly string GenericOk = "generic__ok";
        /// <summary>
        /// Any content marks the fb file as connected; this one character is enough to give it a
        /// length above zero.
        /// </summary>
        private static readonly string FACEBOOK_CONTROL_IS_CONNECTED_MARKER = ".";
        /// <summary>
        /// Format for each MD5 byte: two lowercase hex digits, so byte 0x0A becomes "0a" and the 16
        /// hash bytes give 32 characters.
        /// </summary>
        private static readonly string MD5SUM_STRING_CONVERSION_PARAMETER = "x2";

        /// <summary>
        /// Until something sets this true, Save drops every request; ForceSave and SaveFriend never
        /// read it.
        /// </summary>
        public static bool isAllowedToSave = false;
        /// <summary>
        /// Set only in StartSaveManager; every member that combines paths with it needs that call
        /// to have run.
        /// </summary>
        private static string savePath;
        /// <summary>
        /// Assigned only by SaveFriend; until then it is null, and ResetVisitingData returns at
        /// once because Directory.Exists gives false for null.
        /// </summary>
        private static string friendSavePath;
        private static string facebookPath;
        private static CoasterSaveData temporaryCoasterData = new CoasterSaveData();

        /// <summary>
        /// Mirrors whether the fb file is non-empty; SetFacebookFile keeps the flag and the file in
        /// step.
        /// </summary>
        public static bool FacebookControlIsConnected;

        public static CoasterSaveData TemporaryCoasterData
        {
            get
            {
                return temporaryCoasterData;
            }
        }

        /// <summary>
        /// Must run before any other member, since it fixes savePath and facebookPath. If the
        /// folder cannot be created, the game is closed with the not-enough-storage message.
        /// </summary>
        public static void StartSaveManager()
        {
            savePath = Path.Combine(UnityEngine.Application.persistentDataPath, SAVE_FOLDER_PATH);



            if (!Directory.Exists(savePath))
            {
                try
                {
                    Directory.CreateDirectory(savePath);
                }
                catch
                {
                    ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "SaveManager:StartSaveManager");
                }
            }

            BackupManager.StartBackupManager();

            // The fb marker file sits directly in persistentDataPath, outside the save folder, so
            // ResetAllSaves and the folder listings below never touch it.
            facebookPath = Path.Combine(UnityEngine.Application.persistentDataPath, "fb");
            if (File.Exists(facebookPath))
            {
                FileStream file = File.OpenRead(facebookPath);
                // Only the length matters: any byte in the file means connected.
                FacebookControlIsConnected = file.Length > 0;
                file.Close();
            }
            else
            {
                // A missing file is created empty, which counts as not connected.
                File.WriteAllText(facebookPath, string.Empty);
                FacebookControlIsConnected = false;
            }
        }

        /// <summary>
        /// Does nothing unless the FacebookAuthenticated PlayerPrefs key exists; then the marker
        /// file follows the stored setting, and when that setting is false the settings are saved
        /// again.
        /// </summary>
        public static void InitializeFacebookFile()
        {
            if (PlayerPrefs.HasKey("FacebookAuthenticated"))
            {
                UserSettingsData settingsData = Settings.Instance.UserSettingsData;
                SetFacebookFile(settingsData.facebookAuthenticated);
                if (!settingsData.facebookAuthenticated)
                {
                    settingsData.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Writes the file only when the state changes, so repeated calls with the same value cause
        /// no disk access.
        /// </summary>
        public static void SetFacebookFile(bool isFbLoggedIn)
        {
            if (isFbLoggedIn)
            {
                if (!FacebookControlIsConnected)
                {
                    File.WriteAllText(facebookPath, FACEBOOK_CONTROL_IS_CONNECTED_MARKER);
                    FacebookControlIsConnected = true;
                }
            }
            else if (FacebookControlIsConnected)
            {
                File.WriteAllText(facebookPath, string.Empty);
                FacebookControlIsConnected = false;
            }
        }

        /// <summary>
        /// Serializes with JsonUtility, compresses and writes to the main save folder, then, when
        /// the data asks for it, hands the same compressed string to SocialPlatformsManager. While
        /// visiting another park only card inventory, wallet and gifting info data get through;
        /// everything else returns silently, as do a null SAVE_PATH and a false isAllowedToSave.
        /// </summary>
        public static void Save<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new()
        {
            if (!isAllowedToSave || saveData.SAVE_PATH == null
                || (ParkManager.IsVisiting() 
                    && !(saveData is CardInventorySaveData) 
                    && !(saveData is WalletSaveData) 
                    && !(saveData is PlayerGiftingInfoSaveData)))
            {
                return;
            }

            string data = JsonUtility.ToJson(saveData);
            // The returned string is the compressed form, and that is what gets uploaded, not the
            // plain JSON.
            string compressedString = SaveJSON(data, saveData.SAVE_PATH, false);
            if(saveData.SaveToPlayfab)
                SocialPlatformsManager.Instance.PrepareToSaveGame(saveData.SAVE_PATH, compressedString, saveData.IsPrivate, false);
        }

        /// <summary>
        /// Writes into the friend folder instead, creating it and setting friendSavePath on every
        /// call; it skips the isAllowedToSave and visiting checks but still uploads when
        /// SaveToPlayfab is set.
        /// </summary>
        public static void SaveFriend<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new()
        {
            friendSavePath = Path.Combine(UnityEngine.Application.persistentDataPath, FRIEND_SAVE_FOLDER_PATH);
            if (!Directory.Exists(friendSavePath))
            {
                Directory.CreateDirectory(friendSavePath);
            }
            if(saveData.SAVE_PATH == null)
            {
                return;
            }
            string data = JsonUtility.ToJson(saveData);
            string compressedString = SaveJSON(data, saveData.SAVE_PATH, false, true);
            if (saveData.SaveToPlayfab)
                SocialPlatformsManager.Instance.PrepareToSaveGame(saveData.SAVE_PATH, compressedString, saveData.IsPrivate, false);
        }

        /// <summary>
        /// Bypasses isAllowedToSave and the visiting filter and never uploads; only a null
        /// SAVE_PATH stops it.
        /// </summary>
        public static void ForceSave<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new()
        {
            if (saveData.SAVE_PATH == null)
            {
                return;
            }

            string data = JsonUtility.ToJson(saveData);
            
            SaveJSON(data, saveData.SAVE_PATH, false);
        }

        /// <summary>
        /// Copies a coaster's own save file into a blueprint file: for identificationName "Wooden"
        /// and instanceNumber 3 it reads "Wooden3.gd" and writes "Wooden_Custom.gd", with
        /// creationDate replaced by the current game time.
        /// </summary>
        public static void SaveCoasterBlueprint(ParkEntity entity)
        {
            string saveCoasterPath = entity.parkEntityData.identificationName + BLUEPRINT_ID + FILE_TYPE;
            // This is already a full path; SaveJSON combines it with savePath again, and
            // Path.Combine returns an absolute second argument unchanged.
            saveCoasterPath = Path.Combine(savePath, saveCoasterPath);

            string entitySavePath = entity.parkEntityData.identificationName + entity.instanceNumber + FILE_TYPE;
            entitySavePath = Path.Combine(savePath, entitySavePath);

            CoasterSaveData data = new CoasterSaveData();
            string jsonString = GetJsonFileAsString(entitySavePath);
            // Because the target is a new CoasterSaveData, fields missing from the JSON keep their
            // defaults.
            JsonUtility.FromJsonOverwrite(jsonString, data);

            data.creationDate = JsonUtilityX.DateTime2String(Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTime());
      
            jsonString = JsonUtility.ToJson(data);
            SaveJSON(jsonString, saveCoasterPath, false);

            BlueprintCoasterData.ComputeCustomRecipe(entity.parkEntityData.GetCoasterType());

            Evrivik.RCTM.Analytic.AnalyticsWrapper.SendEvent(AnalyticsConstants.CoasterBlueprintSavedEventName,
                    new Dictionary<string, object>()
                    {
                        {"blueprintSavedPlayerLevel", Account.Instance.PlayerLevel}
                    }, false);
        }

        /// <summary>
        /// True when a custom blueprint for the coaster's base type has non-empty stored content;
        /// the type comes from the construction's CoasterBrick, not from parkEntityData.
        /// </summary>
        public static bool CheckCustomCoasterBlueprintExistence(ParkEntity entity)
        {
            CoasterSaveData blueprintData = null;
            blueprintData = LoadCustomCoasterBlueprintData(entity.construction.GetBrick<CoasterBrick>().baseCoasterData.coasterType.ToString());

            return blueprintData != null;
        }

        /// <summary>
        /// Names containing "Custom" are looked up on disk by coaster type; all others come from
        /// Resources at "Blueprints/&lt;identificationName&gt;". Either way, null means nothing was
        /// found.
        /// </summary>
        public static CoasterSaveData LoadCoasterBlueprintData(BlueprintCoasterData bpData)
        {
            CoasterSaveData blueprintData = new CoasterSaveData();

            if (bpData.identificationName.Contains(CUSTOM_PATH))
            {
                return LoadCustomCoasterBlueprintData(bpData.coasterType.ToString());
            }
            else
            {
                // Resources.Load takes '/'-separated paths relative to a Resources folder on every
                // platform.
                UnityEngine.Object data = Resources.Load(BLUEPRINT_PATH + divider + bpData.identificationName);

                if (data != null)
                {
                    // ToString on the loaded asset supplies the JSON text.
                    string jsonString = data.ToString();
                    JsonUtility.FromJsonOverwrite(jsonString, blueprintData);
                    return blueprintData;
                }
            }

            return null;
        }

        // Load custom coaster blueprint
        public static CoasterSaveData LoadCustomCoasterBlueprintData(string coasterType)
        {
            CoasterSaveData blueprintData = new CoasterSaveData();
            // No instance number is part of this name, so there is one custom blueprint file per
            // coaster type, looked up in savePath.
            string saveCoasterPath = coasterType + BYO_ID + BLUEPRINT_ID + FILE_TYPE;
            string jsonString = GetJsonFileAsString(saveCoasterPath);
            // An empty result covers both a missing file and an empty one, and gives null rather
            // than a default object.
            if (jsonString != string.Empty)
            {
                JsonUtility.FromJsonOverwrite(jsonString, blueprintData);
                return blueprintData;
            }

            return null;
        }

        // Load SaveData file
        public static S Load<T, S>(bool friendlyLoad = false) where S : SaveData<T, S>, new()
        {
            // A fresh S is used so that its SAVE_PATH decides which file is read.
            S loadedSave = new S();
            return Load<T, S>(loadedSave, friendlyLoad);
        }

        // Load SaveData file
        public static S Load<T, S>(S saveData, bool friendlyLoad = false) where S : SaveData<T, S>, new()
        {
            // friendlyLoad reads from the friend folder; the text is decompressed before parsing,
            // and a missing or empty file makes this method return null.
            string jsonString = GetJsonFileAsString(saveData.SAVE_PATH, true, friendlyLoad);

            if (jsonString.Length == 0)
            {
                return null;
            }
            // Only parsing is guarded here; errors from reading the file itself reach the caller.
            try
            {
                JsonUtility.FromJsonOverwrite(jsonString, saveData);
            }
            catch (System.Exception)
            {
                DebugTools.LogError("SaveManager: Exception reading json for " + saveData.SAVE_PATH + "; possibly it's corrupted! Will try to find backup now.");
                // The backup manager gets the main save folder and the target object; after it
                // reports success, the file is read again from the same SAVE_PATH.
                if (BackupManager.TryGetContentFromBackup<T, S>(savePath, saveData))
                {
                    jsonString = GetJsonFileAsString(saveData.SAVE_PATH, true, friendlyLoad);

                    // No content after restoring: the player is told files were lost, and null is
                    // returned as for a missing save.
                    if (jsonString.Length == 0)
                    {
                        GameDialog recoveryDialog = new GameDialog(Localization.Instance.GetLocalizedString(LostFilesError));
                        recoveryDialog.title = Localization.Instance.GetLocalizedString(GenericErrorTitle);
                        recoveryDialog.acceptButtonString = Localization.Instance.GetLocalizedString(GenericOk);
                        recoveryDialog.closeButtonEnabled = false;
                        ViewManager.Instance.AddView((int)UI.UIViewKeys.ViewKeys.Confirmation, recoveryDialog);
                        
                        AnalyticsWrapper.SendCorruptedSaveEvent(saveData.SAVE_PATH, AnalyticsConstants.NoBackupEventValue);
                        return null;
                    }

                    // Every branch from here shows the same lost-files dialog with no close
                    // button; only the analytics value tells recovery from failure.
                    try
                    {
                        JsonUtility.FromJsonOverwrite(jsonString, saveData);
                        GameDialog recoveryDialog = new GameDialog(Localization.Instance.GetLocalizedString(LostFilesError));
                        recoveryDialog.title = Localization.Instance.GetLocalizedString(GenericErrorTitle);
                        recoveryDialog.acceptButtonString = Localization.Instance.GetLocalizedString(GenericOk);
                        recoveryDialog.closeButtonEnabled = false;
                        ViewManager.Instance.AddView((int)UI.UIViewKeys.ViewKeys.Confirmation, recoveryDialog);
                        
                        AnalyticsWrapper.SendCorruptedSaveEvent(saveData.SAVE_PATH, AnalyticsConstants.BackupRecoveredEventValue);
                    }
                    catch (Exception)
                    {
                        // Even when the backup cannot be parsed, saveData is still returned below,
                        // holding whatever the failed parse left in it.
                        GameDialog recoveryDialog = new GameDialog(Localization.Instance.GetLocalizedString(LostFilesError));
                        recoveryDialog.title = Localization.Instance.GetLocalizedString(GenericErrorTitle);
                        recoveryDialog.acceptButtonString = Localization.Instance.GetLocalizedString(GenericOk);
                        recoveryDialog.closeButtonEnabled = false;
                        ViewManager.Instance.AddView((int)UI.UIViewKeys.ViewKeys.Confirmation, recoveryDialog);
                        

                        AnalyticsWrapper.SendCorruptedSaveEvent(saveData.SAVE_PATH, AnalyticsConstants.BackupCorruptedEventValue);
                    }
                }
            }

            // Reached on success, after a recovery, and also when no backup was found, in which
            // case saveData holds what the failed parse left.
            return saveData;
        }

        public static void LoadCoasterData(CoasterSaveData coasterSaveData, bool isFriendly)
        {
            coasterSaveData = Load<ParkEntity, CoasterSaveData>(coasterSaveData, isFriendly);
        }

        /// <summary>
        /// A null or empty name gives an empty string without touching the disk; otherwise the
        /// stored content comes back decompressed.
        /// </summary>
        public static string LoadBySaveDataName(string saveDataName)
        {
            if (saveDataName == null || saveDataName.Length == 0)
            {
                return string.Empty;
            }
            return GetJsonFileAsString(saveDataName);
        }

        /// <summary>
        /// Deletes only in the main folder; a missing file is just logged.
        /// </summary>
        public static void ResetSaveFile<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new()
        {
            string filePath = Path.Combine(savePath, saveData.SAVE_PATH);

            if (!File.Exists(filePath))
            {
                DebugTools.LogError("SaveManager: Tried to reset a save file that does not exist");
            }
            else
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Empties rather than deletes every file in the save folder, blueprint files included,
        /// then makes sure the standard set of empty files exists.
        /// </summary>
        public static void ResetAllSaves()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(savePath);
            FileInfo[] files = dirInfo.GetFiles();

            for (int i = 0; i < files.Length; i++)
            {
                // An empty file reads back as an empty string, because GetJsonFileAsString skips
                // Deserialize for zero length.
                File.WriteAllText(files[i].FullName, string.Empty);
            }
            
            CreateAllEmptyFiles();
        }

        /// <summary>
        /// Writes the 16 fixed save files as empty, creating any that are missing and overwriting
        /// any content.
        /// </summary>
        public static void CreateAllEmptyFiles()
        {
            File.WriteAllText(Path.Combine(savePath, "Account.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Achievements.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "CardInventory.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Challenge.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Marketing.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Mission.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Park.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "ParkExpansionStates.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "PlayerBasicInfoSaveData.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "PlayerGiftingInfoSaveData.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "CustomGift.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Shop.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Simulation.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Tutorial.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "Wallet.gd"), string.Empty);
            File.WriteAllText(Path.Combine(savePath, "World.gd"), string.Empty);
        }

      /// <summary>
      /// Deletes every file in the friend folder but keeps the folder itself.
      /// </summary>
      public static void ResetVisitingData()
        {
            if (!Directory.Exists(friendSavePath))
            {
                return;
            }
            DirectoryInfo dirInfo = new DirectoryInfo(friendSavePath);
            FileInfo[] files = dirInfo.GetFiles();

            for (int i = 0; i < files.Length; i++)
            {
                files[i].Delete();
            }
        }

        /// <summary>
        /// Compresses unless told the text already is, writes it through BinaryFormatter as one
        /// string object into the chosen folder, and returns the compressed text. File.Create
        /// truncates an existing file, and any error closes the game with the storage message.
        /// </summary>
        private static string SaveJSON(string jsonString, string saveFilePath, bool alreadyCompressed, bool friendlyData = false)
        {
            if (saveFilePath == string.Empty)
            {
                Debug.LogError("Save Manager exception: save path is empty.");
            }

            string compressedJsonString = alreadyCompressed ? jsonString : SaveFileUtils.CompressSaveFileString(jsonString);

            // friendlyData picks friendSavePath; otherwise the main savePath is used.
            string usedSavePath = friendlyData ? friendSavePath : savePath;

            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Create(Path.Combine(usedSavePath, saveFilePath));
                bf.Serialize(file, compressedJsonString);
                file.Close();
            }
            catch (Exception ex)
            {
                DebugTools.LogError(ex.Message);
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "SaveManager:SaveJSON");
            }

            return compressedJsonString;
        }

        /// <summary>
        /// Reverse of SaveJSON: a missing file gives an empty string, a zero-length file skips
        /// deserialization, and shouldDecompress false returns the stored compressed form used for
        /// uploads and checksums.
        /// </summary>
        private static string GetJsonFileAsString(string fileName, bool shouldDecompress = true, bool isFriendData = false)
        {
            // Callers passing a full path from Directory.GetFiles still work, since Path.Combine
            // returns an absolute second argument unchanged.
            string filePath = isFriendData ? Path.Combine(friendSavePath, fileName) : Path.Combine(savePath, fileName);

            if (!File.Exists(filePath))
            {
                return string.Empty;
            }

            BinaryFormatter bf = new BinaryFormatter();
            // The binder is set before Deserialize, so any record that needs a type lookup throws
            // instead of creating an object.
            bf.Binder = new StringOnlyBinder();
            FileStream file = File.Open(filePath, FileMode.Open);

            string jsonString = string.Empty;

            if (file.Length > 0)
            {
                jsonString = bf.Deserialize(file).ToString();
            }

            file.Close();

            return shouldDecompress ? SaveFileUtils.DecompressSaveFileString(jsonString) : jsonString;
        }

        // Save files only ever hold a single string, so any typed object in them is refused.
        private sealed class StringOnlyBinder : SerializationBinder
        {
            /// <summary>
            /// Every lookup fails; a plain string is read without consulting the binder, so save
            /// files that hold only a string still load.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in save file: " + typeName);
            }
        }

        /// <summary>
        /// Fills the dictionary with file name to stored, still compressed content for every file
        /// in the save folder; a null dictionary is replaced and a filled one is cleared first,
        /// hence the ref.
        /// </summary>
        public static void GetAllLocalSaves(ref Dictionary<string, string> allLocalSaves)
        {
            if (allLocalSaves == null)
            {
                allLocalSaves = new Dictionary<string, string>();
            } else if (allLocalSaves.Count > 0)
            {
                allLocalSaves.Clear();
            }

            string[] gameSaves = Directory.GetFiles(savePath);
            if (gameSaves != null && gameSaves.Length > 0)
            {
                for (int i = 0; i < gameSaves.Length; ++i)
                {
                    // Keys are bare file names, matching what ReplaceAllLocalSaves later passes to
                    // SaveJSON.
                    allLocalSaves[Path.GetFileName(gameSaves[i])] = GetJsonFileAsString(gameSaves[i], false);
                }
            }
        }


        /// <summary>
        /// Re-saves any file whose stored content is not compressed, so that afterwards each file
        /// in the folder holds the compressed form.
        /// </summary>
        public static void CheckLocalSavesBeforeUpload()
        {
            string[] gameSaves = Directory.GetFiles(savePath);
            if (gameSaves != null && gameSaves.Length > 0)
            {
                for (int i = 0; i < gameSaves.Length; ++i)
                {
                    string gameSavePath = gameSaves[i];
                    string saveData = GetJsonFileAsString(gameSavePath, false);

                    if (!SaveFileUtils.IsStringCompressed(saveData))
                    {
                        // alreadyCompressed false makes SaveJSON compress the text before writing
                        // it back under the same name.
                        SaveJSON(saveData, Path.GetFileName(gameSavePath), false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the local folder with a downloaded set keyed by file name; the values are
        /// taken as already compressed and written unchanged. Files absent from the set stay empty
        /// after ResetAllSaves, and a null set leaves everything untouched.
        /// </summary>
        public static void ReplaceAllLocalSaves(Dictionary<string, string> newSaves)
        {
            if (newSaves == null)
            {
                return;
            }

            // reset all local saves in order to erase old shit
            ResetAllSaves();

            foreach (KeyValuePair<string, string> saveFile in newSaves)
            {
                string saveFileKey = saveFile.Key;
                SaveJSON(newSaves[saveFileKey], saveFileKey, true, false);
            }
        }

        /// <summary>
        /// Hashes the joined stored (compressed) contents of all save files with MD5 and returns 32
        /// lowercase hex characters; no files, all-empty content or any exception give an empty
        /// string.
        /// </summary>
        public static string CalculateSaveGameChecksum()
        {
            try
            {
                string[] gameSaves = Directory.GetFiles(savePath);
                if (gameSaves == null || gameSaves.Length == 0)
                {
                    return string.Empty;
                }
                // instead of using iteration, use a single super long string to minimize hashcode length
                StringBuilder str = new StringBuilder();
                for (int i = 0; i < gameSaves.Length; ++i)
                {
                    // dump all string data into a big string
                    str.Append(GetJsonFileAsString(gameSaves[i], false));
                }
                if (str.Length == 0) {
                    return string.Empty;
                }

                // throw all string data into the checksome calculator
                MD5CryptoServiceProvider checksum = new MD5CryptoServiceProvider();
                // MD5 yields 16 bytes, and each one is turned into two hex digits below.
                byte[] md5 = checksum.ComputeHash(Encoding.ASCII.GetBytes(str.ToString()));
                StringBuilder md5Str = new StringBuilder();
                for (int i = 0; i < md5.Length; ++i)
                {
                    md5Str.Append(md5[i].ToString(MD5SUM_STRING_CONVERSION_PARAMETER).ToLowerInvariant());
                }

                return md5Str.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds each file name in the save folder plus the suffix to the given list without
        /// clearing it, so "Park.gd" with suffix "_old" becomes "Park.gd_old".
        /// </summary>
        public static void GetAllSaveGameNames(List<string> saveGameNames, string appendToName = "")
        {
            DirectoryInfo dirInfo = new DirectoryInfo(savePath);
            FileInfo[] files = dirInfo.GetFiles();

            if (files == null || files.Length == 0)
            {
                return;
            }

            for (int i = 0; i < files.Length; ++i)
            {
                saveGameNames.Add(files[i].Name + appendToName);
            }
            
        }

        public static void BackupGameSave()
        {
            BackupManager.BackupGameSave(savePath);
        }
    }
}
