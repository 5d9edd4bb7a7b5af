/*
 * Writes and reads objects with BinaryFormatter under a Settings folder in Unity's persistent data
 * path. Save creates any missing folders, and on any failure it closes the game with a localized
 * storage message. Load returns the default value for a missing or empty file.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Data
{
    public class BinarySaveUtility
    {
        private const string SAVE_PATH = "/Settings";

        public static void Save<T>(string filename, T data)
        {
            try
            {
                // The filename may hold subfolders; CreateDirectory builds the whole chain and
                // does nothing if it already exists.
                string savePath = $"{Application.persistentDataPath}{SAVE_PATH}/{filename}";
                string directoryPath = Path.GetDirectoryName(savePath);
                Directory.CreateDirectory(directoryPath);

                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Open(savePath, FileMode.OpenOrCreate);

                bf.Serialize(file, data);
                file.Close();
            }
            catch (System.Exception e)
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), $"BinarySaveUtility:Save:{e.GetType()}");
            }
        }

        public static T Load<T>(string filename)
        {
            string savePath = $"{Application.persistentDataPath}{SAVE_PATH}/{filename}";
            // A missing file gives default(T), which is null for reference types.
            if (!File.Exists(savePath))
            {
                return default(T);
            }

            else
            {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Open(savePath, FileMode.Open);

                T data = default(T);

                // A zero-length file also returns default instead of being deserialized; unlike
                // Save, Load catches no errors, so they reach the caller.
                if (file.Length > 0)
                    data = (T)bf.Deserialize(file);

                file.Close();
                return data;
            }
        }
    }
}
