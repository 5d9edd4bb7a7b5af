// Stand-in for UnityEngine.Resources: TextAssets read from the game's Resources folder on disk; art that isn't there
// (sprites, textures, sounds, materials, prefabs) loads as a blank placeholder of the asked type.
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
        internal static void Forget() => loaded.Clear();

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
            if (file != null && (type.IsAssignableFrom(typeof(TextAsset)) || typeof(TextAsset).IsAssignableFrom(type)))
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
                if (file != null && file.EndsWith(".json")) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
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

        // What a prefab that isn't here holds: what the engine's deserializer leaves in a component (serializable classes
        // made, arrays and lists empty, strings empty), and blank placeholders where it names other objects.
        static int fillDepth;
        internal static void FillBlank(Component c)
        {
            if (fillDepth > 2) return;
            fillDepth++;
            try
            {
                if (c is Renderer r && r.sharedMaterial == null) r.sharedMaterial = (Material)Placeholder(typeof(Material), c.name, null);
                for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && f.GetValue(c) == null)
                            f.SetValue(c, BlankValue(f.FieldType, f.Name, c.transform));
            }
            finally { fillDepth--; }
        }

        static object BlankValue(Type type, string name, Transform parent)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var g = new GameObject(name, parent.gameObject.isAsset) { blank = true };
                g.transform.SetParent(parent, false);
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
