// Stand-in for the Android bridge (AndroidJavaObject, AndroidJavaClass), AssetBundle, UnityEngine.Analytics and
// UnityEngine.Profiling: calls do nothing and return the default; nothing native or online is reached.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default(T);
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => default(T);
        public T Get<T>(string fieldName) => default(T);
        public T GetStatic<T>(string fieldName) => default(T);
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => null;
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var r = new AssetBundleRequest(); r.Finish(); return r; }
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }
    public class AssetBundleRequest : AsyncOperation { public Object asset => null; }
    public sealed class AssetBundleManifest : Object { }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.AnalyticsDisabled;
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.AnalyticsDisabled;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool supported => false;
        public static bool enabled { get; set; }
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; } = "";
        public static uint GetTotalAllocatedMemory() => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
    }
}
