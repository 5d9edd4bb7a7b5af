/*
 * Starts the park hub in two stages. Start turns saving on, leaves the loading-screen state, sets
 * up notifications and loads scenario, level, wallet, card and seasonal data, then asks the
 * seasonal manager to load the hub scene. OnSeasonalSceneLoaded runs when that load reports back.
 * It turns multitouch off, initializes the hub manager, opens the hub view and starts the music.
 * OnDisable disposes the hub manager and turns multitouch back on.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Views;
using UnityEngine;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.L10N;


public class ParkHub : MonoBehaviour
{
    // Use this for initialization
    public void Start()
    {
        // Load Scenario and other core data
        SaveManager.isAllowedToSave = true;

        SocialPlatformsManager.Instance.IsInLoadingScreen = false;

        NotificationsManager.Instance.Initialize();

        RetentionNotificationsScheduler.Schedule(false);

        ScenarioManager.Instance.LoadScenarioData(Account.Instance.ActiveScenario);

        PlayerLevel.LoadPlayerLevelDatabase();

        Wallet.Instance.Load();

        CardDatabase.InitializeDatabase();

        SeasonalManager.Instance.Initialize();

        // Subscribes before LoadSeasonalParkHub so a load event raised during that call still
        // reaches the handler.
        SeasonalManager.Instance.onSeasonalSceneLoaded += OnSeasonalSceneLoaded;

        SeasonalManager.Instance.LoadSeasonalParkHub();
    }

    private void OnSeasonalSceneLoaded()
    {
        // Unsubscribes first, so a later seasonal scene load does not run hub setup again on this
        // component.
        SeasonalManager.Instance.onSeasonalSceneLoaded -= OnSeasonalSceneLoaded;

        // Initialize Park Hub object pools and other core data
               
        InputSystem.MultiTouchEnabled = false;

        ParkHubManager.Instance.Initialize();

        ViewManager.Instance.AddView((int)ViewEnum.ParkHubView, null);
        
        SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.ParkHubBGM, 0.8f);
    }

    public void OnDisable()
    {
        ParkHubManager.Instance.Dispose();

        // Undoes the multitouch switch made in OnSeasonalSceneLoaded.
        InputSystem.MultiTouchEnabled = true;
    }
}
