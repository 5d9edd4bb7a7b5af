// Stand-in for UnityEngine.PlayerPrefs: keys kept in a JSON file (playerprefs.json) under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                var f = FilePath;
                if (values != null && loadedFrom == f) return values;
                values = new Dictionary<string, object>();
                loadedFrom = f;
                if (File.Exists(f))
                {
                    using (var doc = JsonDocument.Parse(File.ReadAllText(f)))
                        foreach (var p in doc.RootElement.EnumerateObject())
                        {
                            var v = p.Value.GetProperty("v");
                            // Only ints and strings are kept. Unity's PlayerPrefs also stores
                            // floats through SetFloat and GetFloat, which this stub does not have.
                            switch (p.Value.GetProperty("t").GetString())
                            {
                                case "i": values[p.Name] = v.GetInt32(); break;
                                default: values[p.Name] = v.GetString(); break;
                            }
                        }
                }
                return values;
            }
        }

        /// <summary>
        /// Every set writes the whole file at once, and so does a DeleteKey that removes a key.
        /// Unity keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Put(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Put(key, value);
        public static void SetString(string key, string value) => Put(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void Save()
        {
            var f = FilePath;
            var vals = Values;
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (var kv in vals)
                    {
                        w.WriteStartObject(kv.Key);
                        if (kv.Value is int i) { w.WriteString("t", "i"); w.WriteNumber("v", i); }
                        else { w.WriteString("t", "s"); w.WriteString("v", (string)kv.Value); }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(f));
                File.WriteAllBytes(f, ms.ToArray());
            }
        }
        internal static void Forget() { values = null; loadedFrom = null; }
    }
}
