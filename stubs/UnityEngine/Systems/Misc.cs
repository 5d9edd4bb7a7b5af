// Stand-in for the Android bridge (AndroidJavaObject, AndroidJavaClass), AssetBundle, UnityEngine.Analytics and
// UnityEngine.Profiling: calls do nothing and return the default, but for the bridge's static calls to a device class
// that a stand-in provides; nothing native or online is reached.
using System;
using System.Linq;
using System.Collections.Generic;

namespace UnityEngine
{
    // The device bridge: a Java class that a stand-in provides as a C# class of the same full name takes the static
    // calls; any other call does nothing and returns the default.
    public class AndroidJavaObject : IDisposable
    {
        readonly Type type;
        public AndroidJavaObject(string className, params object[] args) =>
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default(T);
        public void CallStatic(string methodName, params object[] args) => Static(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Static(methodName, args) is T t ? t : default(T);
        object Static(string methodName, object[] args) =>
            type?.GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.Invoke(null, args);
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
    public enum AnalyticsResult { AnalyticsDisabled = 2 }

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
