// Stand-in for the PlayFab back end's storage: players, their logins and the title data file, kept as JSON files on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using PlayFab.ClientModels;

namespace PlayFab
{
    internal class StoredRecord
    {
        public string Value;
        public UserDataPermission Permission;
    }

    /// <summary>One player of the store: one file players/ID.json.</summary>
    internal class StoredPlayer
    {
        public string PlayFabId;
        public Dictionary<string, StoredRecord> UserData = new Dictionary<string, StoredRecord>();
        public Dictionary<string, StoredRecord> PublisherData = new Dictionary<string, StoredRecord>();
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        /// <summary>The name of the Facebook user last linked or logged in with (Facebook's side of the token).</summary>
        public string FacebookName;
        public List<ItemInstance> Inventory = new List<ItemInstance>();
    }

    /// <summary>The title's own data, news and catalogs (title.json beside the assembly).</summary>
    internal class TitleFile
    {
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public List<TitleNewsItem> News = new List<TitleNewsItem>();
        public Dictionary<string, List<CatalogItem>> Catalogs = new Dictionary<string, List<CatalogItem>>();
    }

    internal static class LocalStore
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        // The ids this store makes: 16 upper-case hex digits. Nothing else names a player file.
        private static readonly Regex IdPattern = new Regex("^[0-9A-F]{16}$");
        private static readonly Random random = new Random();

        /// <summary>
        /// persistentDataPath/backend, or the folder that PLAYFAB_BACKEND_PATH names: two players of this machine
        /// (two data folders) share one back end through it.
        /// </summary>
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PLAYFAB_BACKEND_PATH");
                return string.IsNullOrEmpty(folder) ? Path.Combine(UnityEngine.Application.persistentDataPath, "backend") : folder;
            }
        }

        private static string PlayersFolder { get { return Path.Combine(Folder, "players"); } }
        private static string LoginsFile { get { return Path.Combine(Folder, "logins.json"); } }

        internal static string TitleFilePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "PlayFab", "title.json"); }
        }

        internal static StoredPlayer LoadPlayer(string playFabId)
        {
            if (playFabId == null || !IdPattern.IsMatch(playFabId))
            {
                return null;
            }
            string path = Path.Combine(PlayersFolder, playFabId + ".json");
            return File.Exists(path) ? JsonSerializer.Deserialize<StoredPlayer>(File.ReadAllText(path), Json) : null;
        }

        internal static void SavePlayer(StoredPlayer player)
        {
            Directory.CreateDirectory(PlayersFolder);
            File.WriteAllText(Path.Combine(PlayersFolder, player.PlayFabId + ".json"), JsonSerializer.Serialize(player, Json));
        }

        internal static List<StoredPlayer> AllPlayers()
        {
            var players = new List<StoredPlayer>();
            if (Directory.Exists(PlayersFolder))
            {
                foreach (string path in Directory.GetFiles(PlayersFolder, "*.json"))
                {
                    StoredPlayer player = LoadPlayer(Path.GetFileNameWithoutExtension(path));
                    if (player != null)
                    {
                        players.Add(player);
                    }
                }
            }
            return players;
        }

        internal static StoredPlayer CreatePlayer()
        {
            string id;
            do
            {
                id = NewId();
            } while (LoadPlayer(id) != null);

            var player = new StoredPlayer { PlayFabId = id };
            SavePlayer(player);
            return player;
        }

        internal static string NewId()
        {
            var bytes = new byte[8];
            lock (random)
            {
                random.NextBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        /// <summary>Logins and links: "Kind:id" (e.g. "CustomId:abc") to the PlayFab id of its player.</summary>
        internal static Dictionary<string, string> LoadLogins()
        {
            return File.Exists(LoginsFile)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(LoginsFile), Json)
                : new Dictionary<string, string>();
        }

        internal static void SaveLogins(Dictionary<string, string> logins)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(LoginsFile, JsonSerializer.Serialize(logins, Json));
        }

        /// <summary>Null when the file that ships with the stand-in is missing.</summary>
        internal static TitleFile LoadTitle()
        {
            return File.Exists(TitleFilePath)
                ? JsonSerializer.Deserialize<TitleFile>(File.ReadAllText(TitleFilePath), Json)
                : null;
        }
    }
}
