using System.Reflection;
using Copper.Module.ViewManagerSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandIn;

// Does what the engine does when the game's first scene opens, and no more: it creates GameInit with the objects
// that its serialized fields name, then runs the frame loop so that the game's own code runs.
public static class GameStart
{
    public static GameInit Launch()
    {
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

    // Runs frames until the game's flow goes idle (no coroutine, Invoke or scene load left) or maxFrames have run.
    public static int Run(int maxFrames)
    {
        int frame = 0;
        while (frame < maxFrames && !EngineLoop.QuitRequested)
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
