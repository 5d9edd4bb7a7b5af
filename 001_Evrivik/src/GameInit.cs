/*
 * Runs one-time startup in Awake. It clears the asset cache and locates the main OBB expansion
 * file, fetching it if none is found. It then configures tweening, screen sleep, frame rate and
 * touch input, and links the view manager to its canvas and views. It keeps the event system and
 * celebration effects alive across scene loads, and initializes the system manager last.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Evrivik.RCTM.GameSystem;
using Copper.Module.ViewManagerSystem;

using DG.Tweening;

public class GameInit : MonoBehaviour {
    [SerializeField] protected EventSystem _eventSystem;
    [SerializeField] protected Canvas _viewManagerCanvas;
    [SerializeField] protected ViewRegistrar _registrar;
    [SerializeField] protected CelebrationFXManager _celebrationFXManager;

    private void Awake()
    {
        Caching.ClearCache();
        var expPath = GooglePlayDownloader.GetExpansionFilePath();
        string mainObbFilePath = GooglePlayDownloader.GetMainOBBPath(expPath);

        if (mainObbFilePath == null) {
            GooglePlayDownloader.FetchOBB();

            // The path is read again after fetching; if it is still null, it is only logged.
            mainObbFilePath = GooglePlayDownloader.GetMainOBBPath(expPath);
        }

        Debug.Log("GameInit - main obb path is " + mainObbFilePath);

        // Tween pools are pre-sized to 100 tweeners and 10 sequences.
        DOTween.Init(true, false, DG.Tweening.LogBehaviour.ErrorsOnly).SetCapacity(100, 10);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        ChangeApplicationSettings();
        ViewManagerInitialization();
 
        DontDestroyOnLoad(_eventSystem);

        // The static reference is assigned before the system manager initializes.
        CelebrationManager.celebrationFXManager = _celebrationFXManager;
        DontDestroyOnLoad(_celebrationFXManager);
        SystemManager.Instance.Initialize(true);
    }
    
    private void ChangeApplicationSettings() {
        Application.targetFrameRate = 30;
        Input.simulateMouseWithTouches = false;
    }
    
    private void ViewManagerInitialization() {
        ViewManager.Instance.LinkCanvas(_viewManagerCanvas);
        ViewManager.Instance.RegisterViews(_registrar);
    }
    
}
