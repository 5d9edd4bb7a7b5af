using System;
using System.Linq;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Object = UnityEngine.Object;

// Does what the engine does when the game's scenes open, and no more: it creates GameInit with the objects that its
// serialized fields name, and, as each scene loads, the scene's scripted objects that the game's code finds or that
// run from the scene, then runs the frame loop so that the game's own code runs. Scene files are not written: each
// object is the engine stand-in's blank placeholder of a prefab, its serialized fields filled as the engine fills them.
public static class GameStart
{
    // The last scene loaded past the loading scene (the park, or the hub).
    public static string ReachedScene { get; private set; }
    static Animator introAnimator;

    public static GameInit Launch()
    {
        ReachedScene = null;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        var init = new GameObject("GameInit");
        init.SetActive(false);
        var gameInit = init.AddComponent<GameInit>();
        var canvas = Make<Canvas>("ViewCanvas");
        Object.DontDestroyOnLoad(canvas);
        Make<Transform>("OverlayEverything", canvas.transform);
        var registrar = Make<ViewRegistrar>("ViewRegistrar");
        foreach (var type in typeof(GameInit).Assembly.GetTypes().Where(t => typeof(IView).IsAssignableFrom(t) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract))
            if (Enum.TryParse(type.Name, out ViewEnum id) && Resources.Load<GameObject>(type.Name).GetComponent(type) != null)
                registrar.views.Add(new ViewRegistration { id = (int)id, prefab = Resources.Load<GameObject>(type.Name), stayAlive = type.Name.Contains("HUD") });
        // The ids under which the game opens another prefab of a view class, handing it that class's data: the shop's
        // purchase confirmation, the yes/no shop offer, the tutorial's skip question and the research speed-up offer (a
        // GameDialog), the messages of refused actions (a string).
        foreach (var (id, type) in new[] { (-1099132989, typeof(GameDialogView)), ((int)ViewEnum.Views_PopUpYesNoView, typeof(GameDialogView)),
            ((int)ViewEnum.GENERIC__SKIP_TITLE, typeof(GameDialogView)), ((int)ViewEnum.Views_PopUpShopView, typeof(GameWarningMessageView)),
            ((int)ViewEnum.SimpleErrorView, typeof(GameWarningMessageView)), ((int)ViewEnum.FireworkMessage, typeof(GameWarningMessageView)),
            ((int)ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY, typeof(GameWarningMessageView)), ((int)ViewEnum.MOD_Toast, typeof(GameWarningMessageView)),
            ((int)ViewEnum.CommonToast, typeof(GameWarningMessageView)), ((int)ViewEnum.Toast, typeof(GameWarningMessageView)),
            ((int)ViewEnum.FloatingPopupView, typeof(GameWarningMessageView)),
            ((int)ViewEnum.ErrorButOKView, typeof(GameWarningMessageView)), ((int)ViewEnum.ErrorMessageView, typeof(GameWarningMessageView)),
            ((int)ViewEnum.ErrorPopup, typeof(GameWarningMessageView)), ((int)ViewEnum.RestrictedFrameTooltip, typeof(GameWarningMessageView)),
            ((int)ViewEnum.EV_SignInAlertView, typeof(GameWarningMessageView)),
            ((int)ViewEnum.ScenarioResearchVideoSkip, typeof(GameDialogView)) })
            registrar.views.Add(new ViewRegistration { id = id, prefab = Resources.Load<GameObject>(type.Name) });
        SetField(gameInit, "_eventSystem", Make<EventSystem>("EventSystem"));
        SetField(gameInit, "_viewManagerCanvas", canvas);
        SetField(gameInit, "_registrar", registrar);
        SetField(gameInit, "_celebrationFXManager", Make<CelebrationFXManager>("CelebrationFX"));
        init.SetActive(true);
        return gameInit;
    }

    // The scripted objects of each scene, made when the scene loads (before the game's own handlers run).
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        string name = scene.name;
        if (name != SystemManager.SCENE_LOADING && mode == LoadSceneMode.Single) ReachedScene = name;
        if (name == SystemManager.SCENE_MAIN_PARK || name == SystemManager.SCENE_PARK_SCENARIO || name == SystemManager.SCENE_WATER_PARK)
        {
            Make<Transform>("ParkSurroundings").tag = "ParkSurroundings";
            var camera = MakeCamera();
            camera.gameObject.AddComponent<ParkCamera>();
            // The card ceremonies' canvas, which they switch on while they run.
            Make<Canvas>("CardCeremonyParent").gameObject.SetActive(false);
            var park = Make<Park>("Park");
            introAnimator = (Animator)typeof(Park).GetField("cameraIntroAnimator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(park);
        }
        else if (name.StartsWith("Park_")) Make<Transform>("ParkSurroundings").tag = "ParkSurroundings";
        else if (name == SystemManager.SCENE_PARK_HUB)
        {
            Make<Transform>("ScenarioMapCamPosition").tag = "ScenarioMapCamPosition";
            MakeCamera().gameObject.AddComponent<ParkHubCamera>();
            var positions = Make<Transform>("ScenarioMarkerPositions");
            for (int i = 0; i < 3; i++) Make<Transform>("ScenarioMarkerPosition" + i, positions).position = new Vector3(40 * i, 0, 0);
            foreach (var type in new[] { ParkHubIconMarkersManager.ParkHubMarkers.MainPark, ParkHubIconMarkersManager.ParkHubMarkers.WaterPark, ParkHubIconMarkersManager.ParkHubMarkers.ScenarioPark })
                Make<ParkHubMarker>("ParkHubMarker_" + type).markerType = type;
            Make<ParkHub>("ParkHub");
        }
    }

    // A main camera (tagged MainCamera, with the post-processing behaviour) under a parent, its pivot.
    static Camera MakeCamera()
    {
        var pivot = Make<Transform>("CameraPivot");
        var camera = Make<Camera>("Main Camera", pivot, "MainCamera");
        camera.gameObject.AddComponent<PostProcessingBehaviour>();
        return camera;
    }

    // A blank placeholder of the prefab `name`, made in the scene (under parent), holding T.
    static T Make<T>(string name, Transform parent = null, string tag = null) where T : Component
    {
        var go = Object.Instantiate(Resources.Load<GameObject>(name), parent);
        go.name = name;
        if (tag != null) go.tag = tag;
        return go.GetComponent<T>();
    }

    // Runs frames until maxFrames have run, the game quits, or the flow goes idle (no coroutine, Invoke or scene load
    // left) short of a park.
    public static int Run(int maxFrames)
    {
        int frame = 0;
        while (frame < maxFrames && !EngineLoop.QuitRequested)
        {
            EngineLoop.Step();
            frame++;
            // The intro's animation is not here: the frame the park's entry switches its animator on, the intro ends
            // (the animator goes off, which the park's entry takes as the intro's end).
            if (introAnimator != null && introAnimator.enabled) introAnimator.enabled = false;
            if (EngineLoop.IsIdle && ReachedScene == null) break;
        }
        return frame;
    }

    static void SetField(object target, string name, object value) =>
        typeof(GameInit).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
