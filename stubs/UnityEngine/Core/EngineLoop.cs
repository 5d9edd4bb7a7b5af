// Stand-in for the Unity player's main loop: the driver that the start program and the tests call to run frames.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static class EngineLoop
    {
        static string persistent, resources, version;

        /// <summary>Application.persistentDataPath: the value set here, else UNITY_PERSISTENT_DATA_PATH, else LocalApplicationData/park-game.</summary>
        public static string PersistentDataPath
        {
            get
            {
                var p = persistent ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "park-game");
                Directory.CreateDirectory(p);
                return p;
            }
            set => persistent = value;
        }

        /// <summary>The Resources folder: the value set here, else UNITY_RESOURCES_PATH, else Resources beside the assembly.</summary>
        public static string ResourcesPath
        {
            get
            {
                var p = resources ?? Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "Resources") : p;
            }
            set { resources = value; Resources.Forget(); }
        }

        /// <summary>Application.version, the player build's version (Unity takes it from the build settings): the value set
        /// here, else UNITY_APPLICATION_VERSION, else 1.27 (update 27).</summary>
        public static string Version
        {
            get
            {
                var v = version ?? Environment.GetEnvironmentVariable("UNITY_APPLICATION_VERSION");
                return string.IsNullOrEmpty(v) ? "1.27" : v;
            }
            set => version = value;
        }

        /// <summary>Name of the scene that is open before any load.</summary>
        public static string FirstSceneName { get; set; } = "Main";

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        public static bool IsIdle => Coroutines.running.Count == 0 && !SceneManager.Busy;

        public static void Step()
        {
            SceneManager.Process();
            World.StartPending();
            World.RunFixed();
            World.RunUpdate(false);
            Coroutines.Resume(false);
            Animator.Advance();
            World.RunUpdate(true);
            Coroutines.Resume(true);
            World.ProcessDestroys();
            Input.EndFrame();
            Time.Advance();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Step(); }

        public static void Reset()
        {
            World.Reset();
            SceneManager.Init();
            SceneManager.ResetEvents();
            Time.Reset();
            PlayerPrefs.Forget();
            Resources.Forget();
            Input.touches.Clear();
            QuitRequested = false;
        }
    }
}
