// Stand-in for UnityEngine.SceneManagement: scenes loaded by name, as far as the engine goes without scene files:
// a single load destroys the objects not kept by DontDestroyOnLoad, reports progress and the events, and brings in nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int h;
        internal Scene(int handle) { h = handle; }
        public int handle => h;
        public string name => SceneManager.NameOf(h);
        public string path => h > 0 && IsValid() ? "Assets/Scenes/" + name + ".unity" : "";
        /// <summary>
        /// Always -1 here, the value Unity gives only for scenes that are not in the build
        /// settings.
        /// </summary>
        public int buildIndex => -1;
        public bool isLoaded => SceneManager.loaded.Contains(h);
        public bool IsValid() => SceneManager.names.ContainsKey(h);
        public GameObject[] GetRootGameObjects() { int s = h; return World.Live().Where(g => g.tr.parentT == null && g.sceneHandle == s).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
        public bool Equals(Scene o) => h == o.h;
        public override bool Equals(object o) => o is Scene s && s.h == h;
        public override int GetHashCode() => h;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        internal static readonly List<int> loaded = new List<int>();
        internal static int activeHandle = 1;
        static int nextHandle = 2;
        class Pending { public string name; public Scene unload; public LoadSceneMode mode; public AsyncOperation op; public int frames; }
        static readonly List<Pending> pending = new List<Pending>();

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Init(); }
        internal static void Init()
        {
            names.Clear(); loaded.Clear(); pending.Clear();
            names[World.DontDestroyScene] = "DontDestroyOnLoad";
            names[1] = EngineLoop.FirstSceneName;
            loaded.Add(1);
            activeHandle = 1; nextHandle = 2;
        }
        internal static void ResetEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
        internal static string NameOf(int h) => names.TryGetValue(h, out var n) ? n : null;
        internal static bool Busy => pending.Count > 0;

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(activeHandle);
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            activeHandle = scene.handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        static Scene CreateScene(string sceneName)
        {
            int h = nextHandle++;
            names[h] = sceneName; loaded.Add(h);
            return new Scene(h);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, 3);
        static AsyncOperation Queue(string name, LoadSceneMode mode, int frames)
        {
            var op = new AsyncOperation();
            pending.Add(new Pending { name = name, mode = mode, op = op, frames = frames });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded || loaded.Count < 2) return null;
            var op = new AsyncOperation();
            pending.Add(new Pending { unload = scene, op = op, frames = 1 });
            return op;
        }

        internal static void Process()
        {
            foreach (var p in pending.ToArray())
            {
                // A load waits two calls here, gaining 0.45 progress on each (0.45, then 0.9). It
                // then stays at 0.9 until allowSceneActivation is set, as in Unity.
                if (p.frames > 1) { p.frames--; p.op.progressValue = Math.Min(0.9f, p.op.progressValue + 0.45f); continue; }
                if (p.name == null) { pending.Remove(p); Unload(p.unload); p.op.Finish(); continue; }
                p.op.progressValue = 0.9f;
                if (!p.op.allowSceneActivation) continue;
                pending.Remove(p);
                if (p.mode == LoadSceneMode.Single)
                {
                    foreach (var h in loaded.ToArray()) Unload(new Scene(h));
                }
                var s = CreateScene(p.name);
                if (p.mode == LoadSceneMode.Single) SetActiveScene(s);
                // An exception in a handler is logged and the others still run, as the engine does.
                foreach (var h in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
                    try { ((UnityEngine.Events.UnityAction<Scene, LoadSceneMode>)h)(s, p.mode); } catch (Exception e) { Debug.LogException(e); }
                p.op.Finish();
            }
        }

        static void Unload(Scene s)
        {
            foreach (var g in s.GetRootGameObjects()) Object.DestroyImmediate(g);
            loaded.Remove(s.handle);
            if (activeHandle == s.handle) activeHandle = loaded.Count > 0 ? loaded[0] : activeHandle;
            sceneUnloaded?.Invoke(s);
        }
    }
}
