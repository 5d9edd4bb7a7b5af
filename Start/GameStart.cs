using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityStandIn;

// Does what the engine does when the game's first scene opens, and no more: it creates GameInit with the objects
// that its serialized fields name, then runs the frame loop so that the game's own code runs.
public static class GameStart
{
    // The scene that the start-up flow ends in (the park, or the hub), once it has loaded. Scene files are not
    // written, so it holds nothing, and nothing past its load can run.
    public static string ReachedScene { get; private set; }

    public static GameInit Launch()
    {
        ReachedScene = null;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        var init = new GameObject("GameInit");
        init.SetActive(false);
        var gameInit = init.AddComponent<GameInit>();
        SetField(gameInit, "_eventSystem", new GameObject("EventSystem").AddComponent<EventSystem>());
        SetField(gameInit, "_viewManagerCanvas", new GameObject("Canvas").AddComponent<Canvas>());
        SetField(gameInit, "_registrar", new GameObject("ViewRegistrar").AddComponent<ViewRegistrar>());
        SetField(gameInit, "_celebrationFXManager", new GameObject("CelebrationFX").AddComponent<CelebrationFXManager>());
        init.SetActive(true);
        return gameInit;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != SystemManager.SCENE_LOADING) ReachedScene = scene.name;
    }

    // Runs frames until the flow has loaded its scene, goes idle (no coroutine, Invoke or scene load left), the game
    // quits, or maxFrames have run.
    public static int Run(int maxFrames)
    {
        int frame = 0;
        while (frame < maxFrames && !EngineLoop.QuitRequested && ReachedScene == null)
        {
            EngineLoop.Step();
            frame++;
            if (EngineLoop.IsIdle) break;
        }
        return frame;
    }

    static void SetField(object target, string name, object value) =>
        typeof(GameInit).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
