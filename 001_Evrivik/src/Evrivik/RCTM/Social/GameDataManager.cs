/*
 * Loads game database lists from JSON, and reads and writes compressed save strings under the
 * app's persistent data folder. GetListFromDatabase picks a source by game mode: scenario or water
 * park folders bundled in Resources, then a server-downloaded copy in the save folder, then the
 * default embedded JSONFiles folder. The downloaded copy is used only when the server version
 * stored in ServerDbVersionLocal is newer than EmbeddedDatabaseVersion. StartGameDataManager must
 * run first, because it sets savePath, which Load and Save combine with file names. Save writes
 * through BinaryFormatter, and ReadSerializedString reads that same single-string layout back by
 * hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Utils;
using UnityEngine;

namespace Evrivik.RCTM.Social
{
    public class GameDataManager
    {
        #region Constants
        /// <summary>
        /// Resources folder for the default embedded database; also the default filePath of
        /// GetListFromJSONDatabaseLocal.
        /// </summary>
        private const string JSON_FILES_PATH = "JSONFiles/";
        /// <summary>
        /// Shared scenario folder, tried when the current scenario has no file of its own.
        /// </summary>
        private const string JSON_FILES_PATH_SCENARIO_ALL = "JSONFilesScenario/Scenario/";
        /// <summary>
        /// Prefix combined with the current scenario's IdentificationName to form a per-scenario
        /// folder.
        /// </summary>
        private const string JSON_FILES_PATH_SCENARIO = "JSONFilesScenario/";
        private const string JSON_FILES_PATH_WATER_PARK = "JSONFilesWP/";

        /// <summary>
        /// Compared against the server version to decide whether downloaded database files replace
        /// the embedded ones.
        /// </summary>
        public static readonly string EMBEDDED_DATABASE_VERSION = "26.0";
        #endregion

        #region Properties
        public static Version EmbeddedDatabaseVersion = new Version(EMBEDDED_DATABASE_VERSION);

        /// <summary>
        /// Server Db version in memory during the current game session
        /// </summary>
        static readonly string ServerDbVersionLocalKey = "ServerDbVersionLocal";

        /// <summary>
        /// Stays null until set or restored; while null, GetListFromJSONDatabaseOnline never uses
        /// downloaded files.
        /// </summary>
        public static Version ServerDbVersionLocal = null;
        #endregion

        #region API
        public static void SetServerDbVersionLocal(Version serverDownloadedDbVersion)
        {
            // Keeps the in-memory value in step with the PlayerPrefs copy, so
            // LoadServerDbVersionLocal restores it in a later session.
            ServerDbVersionLocal = serverDownloadedDbVersion;

            if(serverDownloadedDbVersion != null)
            {
                PlayerPrefs.SetString(ServerDbVersionLocalKey, ServerDbVersionLocal.ToString());
            }
            else
            {
                PlayerPrefs.SetString(ServerDbVersionLocalKey, null);
            }
        }

        /* Gets the version sent by last login */
        public static string GetLocalDBVersion()
        {
            // Returns the raw stored string, which PlayerPrefs gives as empty when the key was
            // never set.
            return PlayerPrefs.GetString(ServerDbVersionLocalKey);
        }

        public static void LoadServerDbVersionLocal()
        {
            string value = PlayerPrefs.GetString(ServerDbVersionLocalKey);
            // An empty or missing stored value leaves ServerDbVersionLocal unchanged instead of
            // parsing it.
            if(value != null && value.Length > 0)
            {
                ServerDbVersionLocal = new Version(value);
            }
        }

        public static void StartGameDataManager()
        {
            // Runs the setup only once; later calls keep the existing savePath.
            if(savePath == null)
            {
                savePath = Path.Combine(Application.persistentDataPath, SAVE_FOLDER_PATH);

                // Create game data directory if necessary
                if(!Directory.Exists(savePath))
                {
                    try
                    {
                        Directory.CreateDirectory(savePath);
                    }
                    catch(Exception e)
                    {
                        // A failure to create the folder ends the game with the out-of-storage
                        // message.
                        SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "GameDataManager:StartGameDataManager:" + e.GetType());
                    }
                }
            }
        }

        public static List<T> GetListFromDatabase<T>(string targetFileName, bool fallbackToDefaultPath = true, GameStatus gameStatusToLoad = GameStatus.MainPark)
        {
            List<T> targetList = null;

            // An explicit gameStatusToLoad can force scenario loading even when no scenario is
            // playing, but ScenarioManager must still hold a currentScenario for its name.
            if(SystemManager.IsPlayingScenario() || gameStatusToLoad == GameStatus.Scenario)
            {

                string scenarioIdName = Path.Combine(JSON_FILES_PATH_SCENARIO, ScenarioManager.Instance.currentScenario.IdentificationName);
                //Try to load scenario especifc db
                targetList = GetListFromJSONDatabaseLocal<T>(targetFileName, scenarioIdName);
                //If not load the scenario default db
                if(targetList == null)
                {
                    scenarioIdName = JSON_FILES_PATH_SCENARIO_ALL;
                    targetList = GetListFromJSONDatabaseLocal<T>(targetFileName, scenarioIdName);
                }


                //If dont exist any db on Jsonfiles scenario or there is no file search in JSONFiles
                if(targetList == null && fallbackToDefaultPath)
                {
                    // Skips the downloaded database while in the editor outside play mode; in play
                    // mode or on device it is tried.
                    if(!(Application.isEditor && !Application.isPlaying))
                    {
                        targetList = GetListFromJSONDatabaseOnline<T>(targetFileName);
                    }

                    //Load from JSONFiles folder from embedded
                    if(targetList == null)
                    {
                        targetList = GetListFromJSONDatabaseLocal<T>(targetFileName);
                    }
                }
                else
                {
                    return targetList;
                }
            }
            else if(SystemManager.IsPlayingWaterPark() || gameStatusToLoad == GameStatus.WaterPark)
            {
                targetList = GetListFromJSONDatabaseLocal<T>(targetFileName, JSON_FILES_PATH_WATER_PARK);
                // Same order as the scenario branch: water park folder, then the downloaded copy,
                // then the embedded defaults.
                if(targetList == null && fallbackToDefaultPath)
                {
                    if(!(Application.isEditor && !Application.isPlaying))
                    {
                        targetList = GetListFromJSONDatabaseOnline<T>(targetFileName);
                    }

                    //Load from JSONFiles folder from embedded
                    if(targetList == null)
                    {
                        targetList = GetListFromJSONDatabaseLocal<T>(targetFileName);
                    }
                }
                else
                {
                    return targetList;
                }
            }
            else
            {
                if(!(Application.isEditor && !Application.isPlaying))
                {
                    targetList = GetListFromJSONDatabaseOnline<T>(targetFileName);
                }

                if(targetList == null)
                {
                    //Load from JSONFiles folder from embedded
                    targetList = GetListFromJSONDatabaseLocal<T>(targetFileName);
                }
            }

            // Only reached when the fallback ran, or in main-park mode; a list still null at this
            // point is treated as fatal.
            if(targetList == null)
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_database_problem"), "GameDataManager:GetListFromDatabase " + targetFileName);
            }

            return targetList;
        }

        public static T GetInstanceFromDatabase<T>(string targetFileName, GameStatus gameStatusToLoad = GameStatus.MainPark)
        {
            // Fallback is always on here, so a missing database closes the game rather than
            // returning default.
            var list = GetListFromDatabase<T>(targetFileName, true, gameStatusToLoad);

            // Returns only the first element; any further entries in the file are ignored.
            if(list != null && list.Count > 0)
                return list[0];
            else return default(T);
        }


        #endregion

        #region Json Implementation
        private static List<T> GetListFromJSONDatabaseLocal<T>(string targetFileName, string filePath = JSON_FILES_PATH)
        {
            // Any exception, including AddRange on a null array, is swallowed and turns into a
            // null result, which callers read as "try the next source".
            try
            {
                TextAsset targetFile = Resources.Load<TextAsset>(Path.Combine(filePath, targetFileName));

                if(targetFile != null)
                {
                    //Adding json arraywrapper to parseautomatically the objects
                    T[] objects = GetJsonArray<T>(targetFile.text);

                    List<T> target = new List<T>();
                    target.AddRange(objects);
                    return target;
                }

            }
            catch
            {
            }
            return null;
        }

        [Serializable]
        private class Wrapper<T>
        {
            /// <summary>
            /// Must be public and the class [Serializable] so JsonUtility can fill it.
            /// </summary>
            public T[] array;
        }

        /// <summary>
        /// JsonUtility can't parse a top-level JSON array, so the text is wrapped as an object
        /// field. For example "[{…},{…}]" becomes "{ \"array\": [{…},{…}]}", and the two elements
        /// land in wrapper.array.
        /// </summary>
        private static T[] GetJsonArray<T>(string json)
        {
            string newJson = "{ \"array\": " + json + "}";
            Wrapper<T> wrapper = new Wrapper<T>();
            JsonUtility.FromJsonOverwrite(newJson, wrapper);
            return wrapper.array;
        }
        #endregion JsonImplementation

        #region Saving
        private static readonly string SAVE_FOLDER_PATH = "GameData";
        private static string savePath = null;

        public static string GetSavePath()
        {
            return savePath;
        }

        public static string Load(string filename)
        {
            // savePath must already be set by StartGameDataManager; with a null savePath,
            // Path.Combine throws.
            string targetPath = Path.Combine(savePath, filename);
            string jsonString = string.Empty;

            if(File.Exists(targetPath))
            {
                FileStream file = File.Open(targetPath, FileMode.Open);

                // An empty file leaves jsonString as string.Empty, the same as a missing file.
                if(file.Length > 0)
                {
                    jsonString = ReadSerializedString(file);
                }

                file.Close();
            }

            // The stored string is the compressed form written by Save, so it is always passed
            // through decompression here.
            return SaveFileUtils.DecompressSaveFileString(jsonString);
        }

        /// <summary>
        /// Reads a single string stored in the binary serialization format without deserializing arbitrary types
        /// </summary>
        private static string ReadSerializedString(Stream stream)
        {
            // BinaryReader.ReadString expects a 7-bit encoded length prefix followed by UTF-8
            // bytes, which matches how the binary format stores a string value.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            // Stream header record: type, root id, header id, major and minor version
            if(reader.ReadByte() != 0)
            {
                // A header mismatch propagates out of Load; GetListFromJSONDatabaseOnline catches
                // it and logs the file name.
                throw new SerializationException("Invalid save file header");
            }
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();

            // String object record: type, object id, length prefixed UTF-8 value
            if(reader.ReadByte() != 6)
            {
                throw new SerializationException("Save file does not contain a string");
            }
            reader.ReadInt32();
            return reader.ReadString();
        }

        private static List<T> GetListFromJSONDatabaseOnline<T>(string targetFileName)
        {
            try
            {
                // Uses downloaded data only if the user setting allows it and the stored version
                // is strictly newer. For example, a stored 3.2 against an embedded 3.1 gives
                // CompareTo > 0, while equal versions keep the embedded files.
                if((Settings.Instance.UserSettingsData != null) && Settings.Instance.UserSettingsData.ShouldUseDbFromServer() && (ServerDbVersionLocal != null) && ServerDbVersionLocal.CompareTo(EmbeddedDatabaseVersion) > 0)
                {
                    // Downloaded database files live in the save folder under the same name as the
                    // Resources asset.
                    string targetFile = Load(targetFileName);

                    // An empty Load result means no usable download, so null is returned and the
                    // caller falls back to the embedded files.
                    if(targetFile != null && targetFile != string.Empty)
                    {
                        //Adding json arraywrapper to parse automatically the objects
                        T[] objects = GetJsonArray<T>(targetFile);

                        List<T> target = new List<T>();
                        target.AddRange(objects);
                        return target;
                    }
                }
            }
            catch
            {
                Debug.Log(targetFileName);
            }
            return null;
        }

        #region Save
        public static void Save(string jsonString, string saveFilePath, bool alreadyCompressed)
        {
            // Callers that already hold a compressed string pass true to avoid compressing it
            // twice; Load always decompresses.
            string contentToSave = alreadyCompressed ? jsonString : SaveFileUtils.CompressSaveFileString(jsonString);

            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Create(Path.Combine(savePath, saveFilePath));

                // Serializing a single string produces the header record plus one string record
                // that ReadSerializedString expects.
                bf.Serialize(file, contentToSave);

                file.Close();
            }
            catch(Exception e)
            {
                // Any write failure, including a null savePath before StartGameDataManager, ends
                // the game with the storage error.
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "GameDataManager:Save:" + e.GetType());
            }
        }
        #endregion
        #endregion Saving
    }
}
