// Stand-in for UnityEngine.Resources: TextAssets read from the game's Resources folder on disk; prefabs and
// ScriptableObjects read from their data files (<path>.json, see Prefab); art that isn't there (sprites, textures,
// sounds, materials, prefabs) loads as a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();
        internal static void Forget() { loaded.Clear(); prefabs.Clear(); }

        static string FindDir(string[] parts, int count)
        {
            var dir = EngineLoop.ResourcesPath;
            for (int i = 0; i < count && dir != null; i++)
                dir = !Directory.Exists(dir) ? null : Directory.EnumerateDirectories(dir).OrderBy(d => Path.GetFileName(d) == parts[i] ? 0 : 1)
                    .FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
            return dir != null && Directory.Exists(dir) ? dir : null;
        }
        static string[] Split(string path) => (path ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        static string FindFile(string path)
        {
            var parts = Split(path);
            var dir = parts.Length == 0 ? null : FindDir(parts, parts.Length - 1);
            if (dir == null) return null;
            var stem = parts[parts.Length - 1];
            return Directory.EnumerateFiles(dir).Where(f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f) == stem ? 0 : 1).ThenBy(f => f).FirstOrDefault();
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var type = systemTypeInstance ?? typeof(Object);
            var key = (type, path);
            if (loaded.TryGetValue(key, out var o) && Object.Alive(o)) return o;
            var file = FindFile(path);
            var name = Path.GetFileName(path);
            var prefab = file != null && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) ? Prefab(file, name) : null;
            if (prefab != null) o = type == typeof(Object) || type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            else if (file != null && (type.IsAssignableFrom(typeof(TextAsset)) || typeof(TextAsset).IsAssignableFrom(type)))
                o = new TextAsset(File.ReadAllBytes(file)) { name = name };
            else if (type == typeof(TextAsset) || typeof(TextAsset).IsAssignableFrom(type)) return null;
            else o = Placeholder(type, name, file);
            if (o != null) loaded[key] = o;
            return o;
        }

        static Object Placeholder(Type type, string name, string file)
        {
            if (type == typeof(Object) || type == typeof(GameObject)) return new GameObject(name, true) { blank = true };
            if (typeof(Component).IsAssignableFrom(type)) { var g = new GameObject(name, true) { blank = true }; return g.AddComponent(type); }
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(AudioClip) || type == typeof(Audio.AudioResource)) return new AudioClip { name = name };
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                if (file != null && file.EndsWith(".json")) Fill(so, null, File.ReadAllText(file));
                return so;
            }
            if (!type.IsAbstract && typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var x = (Object)Activator.CreateInstance(type);
                x.name = name;
                return x;
            }
            return null;
        }

        // A prefab's data file: a JSON object keyed by the class names of the components it holds, each mapped to the
        // component's serialized fields (its Transform's: "localPosition"), "children" mapping child names to objects
        // of the same shape, and "active": false for an object saved inactive. Fields that name engine objects hold their
        // Resources paths, or "#" for the prefab itself and "#Child/Grandchild" for one of its own objects (a copy's
        // own object once instantiated). A file of any other shape is no prefab (null).
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static GameObject Prefab(string file, string name)
        {
            if (prefabs.TryGetValue(file, out var g)) return g;
            if (!file.EndsWith(".json")) return null;
            System.Text.Json.JsonDocument doc;
            try { doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file)); } catch (System.Text.Json.JsonException) { return null; }
            using (doc)
            {
                var root = doc.RootElement;
                if (root.ValueKind != System.Text.Json.JsonValueKind.Object || !root.EnumerateObject().Any() || !root.EnumerateObject().All(p => p.Name == "children" || p.Name == "active" || ComponentType(p.Name) != null)) return null;
                g = prefabs[file] = new GameObject(name, true);
                // The objects and components first, then their fields, which may name any of them.
                var fills = new List<Action>();
                Build(root, g, fills);
                var was = ownRoot;
                ownRoot = g;
                try { foreach (var fill in fills) fill(); }
                finally { ownRoot = was; }
                return g;
            }
        }

        static void Build(System.Text.Json.JsonElement e, GameObject g, List<Action> fills)
        {
            foreach (var p in e.EnumerateObject())
                if (p.Name == "Transform") { if (p.Value.TryGetProperty("localPosition", out var at)) g.transform.localPosition = JsonUtility.FromJson<Vector3>(at.GetRawText()); }
                else if (p.Name == "active") g.SetActive(p.Value.GetBoolean());
                else if (p.Name != "children")
                {
                    var component = g.GetComponent(ComponentType(p.Name)) ?? g.AddComponent(ComponentType(p.Name));
                    var json = p.Value.GetRawText();
                    fills.Add(() => Fill(component, g.transform, json));
                }
                else foreach (var ch in p.Value.EnumerateObject())
                {
                    var c = new GameObject(ch.Name, true);
                    c.transform.SetParent(g.transform, false);
                    Build(ch.Value, c, fills);
                }
        }

        // The prefab being read, whose own objects its fields name as "#" and "#Child/Grandchild".
        static GameObject ownRoot;
        static object Own(string path, Type type)
        {
            var t = ownRoot.transform;
            foreach (var part in Split(path)) t = t?.Find(part);
            if (t == null) throw new ArgumentException($"{ownRoot.name} has no object #{path}");
            return type == typeof(GameObject) ? (object)t.gameObject : t.gameObject.GetComponent(type);
        }

        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
        static Type ComponentType(string name)
        {
            if (componentTypes.TryGetValue(name, out var t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null); } })
                .FirstOrDefault(y => (y.Name == name || y.FullName == name) && typeof(Component).IsAssignableFrom(y) && !y.IsAbstract);
            return componentTypes[name] = t;
        }

        // Fills a loaded object from its data: what the engine's deserializer leaves where the data says nothing (strings
        // empty, lists empty, serializable classes made, references empty), then the data's fields, paths loaded.
        static void Fill(object o, Transform at, string json)
        {
            FillFields(o, at, false);
            var was = JsonUtility.AssetPath;
            JsonUtility.AssetPath = (type, path) => string.IsNullOrEmpty(path) ? null : path.StartsWith("#") && ownRoot != null ? Own(path.Substring(1), type) : Load(path, type);
            try { JsonUtility.FromJsonOverwrite(json, o); }
            finally { JsonUtility.AssetPath = was; }
        }

        // What a prefab that isn't here holds: what the engine's deserializer leaves in a component (serializable classes
        // made, arrays and lists empty, strings empty), and blank placeholders where it names other objects.
        static int fillDepth;
        internal static void FillBlank(Component c)
        {
            if (fillDepth > 2) return;
            fillDepth++;
            try { FillFields(c, c.transform, true); }
            finally { fillDepth--; }
        }

        // The serialized fields that hold nothing, as the deserializer leaves them; references to other objects as blank
        // placeholders, or left empty where a data file gives them.
        static void FillFields(object o, Transform at, bool references)
        {
            if (o is Renderer r && r.sharedMaterial == null) r.sharedMaterial = (Material)Placeholder(typeof(Material), r.name, null);
            for (var t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && f.GetValue(o) == null
                        && (references || !typeof(Object).IsAssignableFrom(f.FieldType)))
                        f.SetValue(o, BlankValue(f.FieldType, f.Name, at));
        }

        static object BlankValue(Type type, string name, Transform parent)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(Component).IsAssignableFrom(type) && type.IsAbstract) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var g = new GameObject(name, parent.gameObject.isAsset) { blank = true };
                g.transform.SetParent(parent, false);
                // A Transform field's object is made with a RectTransform, so it stays the same object when asked for one.
                if (type == typeof(Transform)) g.AddComponent<RectTransform>();
                return type == typeof(GameObject) ? (object)g : g.GetComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type)) return Placeholder(type, name, null);
            if (type.IsClass && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            return null;
        }


        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }
}
