// Stand-in for UnityEngine.Application, SystemInfo, Screen and Caching: answers for this machine as a player build (not the
// editor) of the platform the game is built for (Android), since the game has no path for a desktop player.
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { Dutch = 9, English, French = 14, German, Italian = 21, Japanese, Korean, Portuguese = 28, Russian = 30, Spanish = 34, Swedish }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public static string persistentDataPath => EngineLoop.PersistentDataPath;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => EngineLoop.Version;
        public static string identifier => "com.standin.parkgame";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only logs the address; nothing is opened, unlike Unity, which hands it to the system.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            World.Broadcast("OnApplicationQuit");
        }
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            callback?.Invoke("", false, "Advertising identifier is not supported on this platform");
            return false;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "device-id");
                if (File.Exists(f)) return File.ReadAllText(f).Trim();
                var id = Guid.NewGuid().ToString("N");
                File.WriteAllText(f, id);
                return id;
            }
        }
        public static string deviceModel => RuntimeInformation.OSDescription + " " + RuntimeInformation.OSArchitecture;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        /// <summary>
        /// Fixed size here, whatever the display, unlike Unity, which reports the real screen.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class Caching
    {
        public static bool ClearCache() => true;
    }
}
