/*
 * Keeps the park's landmark state as a singleton that is created on first use: the mall, casino
 * and heliport objects, billboard, office and fireworks data from LandmarkDatabase, and two
 * cooldown timers. Load must run before any save. It fetches the data, subscribes to reward-video
 * completion events and restores cooldowns and sub-landmark state from LandmarksSaveData. After
 * that, SaveLandmarks merges repeated requests into one write on the next frame. A finished
 * billboard video grants hard currency and starts the billboard cooldown, and a finished fireworks
 * video grants hearts, starts the fireworks cooldown and plays the show. The office collect flow
 * covers the camera with a transition, collects cash once the camera is covered, and restores the
 * HUD when the animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Utils;
using UnityEngine;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GeneratedEnums;

public class LandmarksManager
{
    /// <summary>
    /// Source tag passed to CloseGame when a save is requested before the save data has been
    /// loaded.
    /// </summary>
    static readonly string Landmarks_SaveLandmarks = "LandmarksManager:SaveLandmarks";
    /// <summary>
    /// Localization key for the message shown when the game is closed for saving before loading.
    /// </summary>
    static readonly string error_save_before_load = "error_save_before_load";
    /// <summary>
    /// Resources path of the camera-covering transition prefab instantiated by StartOfficeCollect.
    /// </summary>
    static readonly string PlaneLoadingFXPrefab = "EditParkModeTransition/EditParkTransition";

    /// <summary>
    /// Backing field for Instance; Dispose sets it to null so the next access builds a fresh
    /// manager.
    /// </summary>
    static LandmarksManager instance;
    Mall mall;
    Casino casino;
    Heliport heliport;
    TicketBillboardData ticketBillboardData;
    OfficeData officeData;

    /// <summary>
    /// The start time is null whenever the billboard is not on cooldown; the total time is not
    /// cleared by the setter when the cooldown stops.
    /// </summary>
    bool isBillboardOnCooldown;
    DateTime? billboardCooldownStartDateTime;
    TimeSpan? billboardCooldownTotalTime;

    /// <summary>
    /// The fireworks flag, start and total follow the same pattern as the billboard cooldown fields
    /// above.
    /// </summary>
    FireworkShowData fireworksShowData;
    bool isFireworksShowOnCooldown;
    DateTime? fireworksShowCooldownStartDateTime;
    TimeSpan? fireworksShowCooldownTotalTime;

    /// <summary>
    /// Soft currency captured just before collection, used as the starting value of the HUD counter
    /// animation in ShowHudButtons.
    /// </summary>
    ulong previousSoftCurrencyAmount;
    /// <summary>
    /// Sum of the floored cash taken in one office collect, sent with OnOfficeCollectAllFinished.
    /// </summary>
    ulong totalCollectedCash;

    /// <summary>
    /// Cached main HUD, looked up lazily the first time ShowHudButtons needs it.
    /// </summary>
    MainHUDView mainHUDView;

    /// <summary>
    /// Set at the start of LoadLandmark; SaveLandmarks closes the game while this is still false.
    /// </summary>
    bool isSaveLoaded;
    /// <summary>
    /// True while a LateSave coroutine is pending, so further save requests in the same frame add
    /// no second coroutine.
    /// </summary>
    bool needLateSave;

    /// <summary>
    /// Only the sub-landmarks are created here; the database data stays null until Load, and the
    /// cooldown setters and LoadLandmark read that data.
    /// </summary>
    public LandmarksManager()
    {
        mall = new Mall();
        casino = new Casino();
        heliport = new Heliport();
    }

    #region Public
    public static LandmarksManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new LandmarksManager();
            }
            return instance;
        }
    }

    public Mall Mall
    {
        get
        {
            return mall;
        }
    }

    public Casino Casino
    {
        get
        {
            return casino;
        }
    }

    public Heliport Heliport
    {
        get
        {
            return heliport;
        }
    }

    public TicketBillboardData TicketBillboardData
    {
        get
        {
            return ticketBillboardData;
        }
    }

    public OfficeData OfficeData
    {
        get
        {
            return officeData;
        }
    }

    public bool IsBillboardOnCooldown
    {
        get
        {
            return isBillboardOnCooldown;
        }
        // Setting true stamps the start with the current time and derives the total from
        // waitingTimer in hours, e.g. waitingTimer 2 gives 120 minutes. Each assignment schedules
        // a save, even if the value does not change.
        private set
        {
            isBillboardOnCooldown = value;
            if (!isBillboardOnCooldown)
            {
                billboardCooldownStartDateTime = null;
            }
            else
            {
                billboardCooldownStartDateTime = TimeManager.Instance.GetDateTime();
                billboardCooldownTotalTime = TimeManager.ConvertMinutesToTimeSpan((float)(ticketBillboardData.waitingTimer * 60f));
            }
            SaveLandmarks();
        }
    }

    public DateTime? BillboardCooldownStartDateTime
    {
        get
        {
            return billboardCooldownStartDateTime;
        }
    }

    public FireworkShowData GetFireworksShowData()
    {
        return fireworksShowData;
    }

    public bool IsFireworksShowOnCooldown
    {
        get
        {
            return isFireworksShowOnCooldown;
        }
        // Unlike the billboard, the fireworks cooldown value is passed directly as minutes, with
        // no factor of 60.
        private set
        {
            isFireworksShowOnCooldown = value;
            if (!isFireworksShowOnCooldown)
            {
                fireworksShowCooldownStartDateTime = null;
            }
            else
            {
                fireworksShowCooldownStartDateTime = TimeManager.Instance.GetDateTime();
                fireworksShowCooldownTotalTime = TimeManager.ConvertMinutesToTimeSpan((float)(fireworksShowData.cooldown));
            }
            SaveLandmarks();
        }
    }

    public DateTime? FireworksShowCooldownStartDateTime
    {
        get
        {
            return fireworksShowCooldownStartDateTime;
        }
    }

    /// <summary>
    /// Unsubscribes from reward videos, disposes the marketing campaigns and drops the singleton.
    /// Office and fireworks data are not cleared here, but the instance itself is discarded.
    /// </summary>
    public void Dispose()
    {
        RewardVideosManager rewardVideosManager = RewardVideosManager.Instance;
        rewardVideosManager.OnBillboardVideoCompletedEvent -= OnBillboardVideoCompleted;
        rewardVideosManager.OnFireworksShowVideoCompletedEvent -= OnFireworksShowVideoCompleted;

        ticketBillboardData = null;
        MarketingCampaignsManager.Instance.Dispose();
        mall = null;
        casino = null;
        heliport = null;
        instance = null;
    }

    /// <summary>
    /// Database data is fetched only when missing, and it must be present before LoadLandmark,
    /// which reads waitingTimer and the fireworks cooldown.
    /// </summary>
    public void Load()
    {
        if (ticketBillboardData == null)
        {
            ticketBillboardData = LandmarkDatabase.GetTicketBillboardData();
        }

        if (officeData == null)
        {
            officeData = LandmarkDatabase.GetOfficeData();
        }

        if (fireworksShowData == null)
        {
            fireworksShowData = LandmarkDatabase.GetFireworksShowData();
        }

        RewardVideosManager rewardVideosManager = RewardVideosManager.Instance;
        rewardVideosManager.OnBillboardVideoCompletedEvent += OnBillboardVideoCompleted;
        rewardVideosManager.OnFireworksShowVideoCompletedEvent += OnFireworksShowVideoCompleted;

        LoadLandmark();
    }

    void LoadLandmark()
    {
        // Set before anything below can reach SaveLandmarks, which would otherwise close the game.
        isSaveLoaded = true;

        LandmarksSaveData saveData = SaveData<LandmarksManager, LandmarksSaveData>.LoadSaveData(false);

        // With no existing save, a default save object is written at once and the cooldown fields
        // keep their defaults.
        if (saveData == null)
        {
            saveData = new LandmarksSaveData();
            saveData.ForceSave();
        }
        else
        {
            // The billboard total is recomputed from current data rather than stored. If the saved
            // start string yields no date, the cooldown is dropped completely.
            isBillboardOnCooldown = saveData.isBillboardOnCooldown;
            if (isBillboardOnCooldown)
            {
                billboardCooldownStartDateTime = JsonUtilityX.String2DateTime(saveData.billboardCooldownStartDateTime);
                billboardCooldownTotalTime = TimeManager.ConvertMinutesToTimeSpan((float)(ticketBillboardData.waitingTimer * 60f));
                if (!billboardCooldownStartDateTime.HasValue || !billboardCooldownTotalTime.HasValue)
                {
                    isBillboardOnCooldown = false;
                    billboardCooldownStartDateTime = null;
                    billboardCooldownTotalTime = null;
                }
            }

            // For fireworks, a non-empty saved start string alone marks the cooldown as active; no
            // separate flag is read.
            if (saveData.fireworksShowStartDateTime == null || saveData.fireworksShowStartDateTime == "")
            {
                isFireworksShowOnCooldown = false;
                fireworksShowCooldownTotalTime = null;
                fireworksShowCooldownStartDateTime = null;
            }
            else
            {
                isFireworksShowOnCooldown = true;
                fireworksShowCooldownTotalTime = TimeManager.ConvertMinutesToTimeSpan((float)(fireworksShowData.cooldown));
                fireworksShowCooldownStartDateTime = JsonUtilityX.String2DateTime(saveData.fireworksShowStartDateTime);
            }
        }

        bool needsToSave = false;

        // Only the mall and marketing results decide whether a save is needed; the casino and
        // heliport loads do not report one.
        needsToSave = mall.LoadMall(saveData);
        casino.LoadCasino(saveData);
        heliport.LoadHeliport(saveData);

        // The Load call sits on the left of || so it always runs, even when the mall already
        // requested a save.
        needsToSave = MarketingCampaignsManager.Instance.Load(saveData) || needsToSave;

        if (needsToSave)
        {
            SaveLandmarks();
        }
    }

    /// <summary>
    /// Reads a landmarks save from the given path and passes only its marketing part on; this
    /// manager's own state is left unchanged.
    /// </summary>
    public void LoadAbstractLandmarks(string path, GameStatus gameStatusToLoad)
    {
        string filePath = path;
        LandmarksSaveData saveData = SaveData<LandmarksManager, LandmarksSaveData>.LoadSaveData(false, filePath);

        if (saveData != null)
        {
            MarketingCampaignsManager.Instance.LoadAbstractMarketing(saveData, gameStatusToLoad);
        }
    }

    /// <summary>
    /// Every state change routes here; the actual write happens one frame later in LateSave.
    /// </summary>
    public void SaveLandmarks()
    {
        if (!isSaveLoaded)
        {
            SystemManager.Instance.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(error_save_before_load), Landmarks_SaveLandmarks);
            return;
        }
        if (!needLateSave)
        {
            needLateSave = true;
            CoroutineRunner.RunCoroutine(LateSave());
        }
    }

    /// <summary>
    /// Waiting one frame lets all changes made in the current frame land in a single save object,
    /// built from this manager at write time.
    /// </summary>
    IEnumerator LateSave()
    {
        yield return null;
        if (needLateSave)
        {
            needLateSave = false;
            SaveData<LandmarksManager, LandmarksSaveData>.CreateSaveDataObject(this).Save();
        }
    }

    /// <summary>
    /// Returns null when the current time is unknown and zero when no cooldown is running;
    /// otherwise remaining = start + total - now. For example, a start of 10:00 with 120 minutes
    /// total and now 11:30 gives 30 minutes.
    /// </summary>
    public TimeSpan? GetBillboardCooldowTime()
    {
        TimeSpan? result = null;
        DateTime? now = TimeManager.Instance.GetDateTime();

        if (now.HasValue)
        {
            if (billboardCooldownStartDateTime.HasValue)
            {
                // This needs the total to have a value whenever the start does; the setter and
                // LoadLandmark assign both together.
                result = billboardCooldownStartDateTime.Value.AddHours(billboardCooldownTotalTime.Value.TotalHours).Subtract(now.Value);

                // A remaining time greater than the full cooldown means now is before the start,
                // for example after the clock went back. The start is then reset to now, so the
                // result equals the total. It is assigned directly, so no save is scheduled here.
                if (result.Value.TotalMinutes > billboardCooldownTotalTime.Value.TotalMinutes)
                {
                    billboardCooldownStartDateTime = TimeManager.Instance.GetDateTime();
                    result = billboardCooldownStartDateTime.Value.AddHours(billboardCooldownTotalTime.Value.TotalHours).Subtract(now.Value);
                }

                // On expiry the cooldown is stopped, which clears the start and saves, but the
                // zero or negative remaining time is still returned.
                if (result.Value.TotalMinutes <= 0)
                {
                    StopBillboardCooldown();
                }
            }
            else
            {
                result = new TimeSpan();
            }
        }

        return result;
    }

    /// <summary>
    /// Returns false without side effects if already on cooldown. Otherwise it starts the timer
    /// through the setter and signals a park change that causes no server or world save.
    /// </summary>
    public bool StartBillboardCooldown()
    {
        if (isBillboardOnCooldown)
        {
            return false;
        }

        IsBillboardOnCooldown = true;
        EventSystem.Dispatch(LandmarksEvents.OnBillboardCooldownStarted);
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, new ParkChangedEventParameter() { shouldCauseServerSave = false, shouldSaveWorld = false, parkEntiyChanged = null });
        return true;
    }

    /// <summary>
    /// No guard, so the finished event is dispatched even when no cooldown was running.
    /// </summary>
    public void StopBillboardCooldown()
    {
        IsBillboardOnCooldown = false;
        EventSystem.Dispatch(LandmarksEvents.OnBillboardCooldownFinished);
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, new ParkChangedEventParameter() { shouldCauseServerSave = false, shouldSaveWorld = false, parkEntiyChanged = null });
    }

    /// <summary>
    /// The reward is granted whether or not the cooldown actually started; the boolean from
    /// StartBillboardCooldown is ignored.
    /// </summary>
    void OnBillboardVideoCompleted()
    {
        StartBillboardCooldown();
        ViewManager.Instance.RemoveView((int)ViewEnum.PauseHud);

        if (ticketBillboardData != null)
        {
            // Hard currency is captured before the grant so the ceremony can animate from the old
            // balance to the new one.
            ulong lastHardCurrency = Wallet.Instance.HardCurrency;
            Wallet.Instance.AddHardCurrency(ticketBillboardData.ticketGain, true);
            
            StartTicketCeremony(lastHardCurrency, Wallet.Instance.HardCurrency);
        }

        EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.UseBillboardLandmarkCount, 1);
    }

    /// <summary>
    /// The sound always plays; the ticket VFX and counter animation run only when the main HUD
    /// exists. They start from the billboard marker's position, or from Vector3.zero when there is
    /// no marker.
    /// </summary>
    public void StartTicketCeremony(ulong lastHardCurrency, ulong newHardCurrency) {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward);
            MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUD);
            if (mainHUDView) {
                LandmarkIconMarker landmarkbillboardMarker = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Billboard);
                Vector3 billboardScreenPosition = Vector3.zero;
                if (landmarkbillboardMarker != null) {
                    billboardScreenPosition = landmarkbillboardMarker.transform.position;
                }
                CelebrationManager.celebrationFXManager.PlayMissionTicketsVFX(billboardScreenPosition, mainHUDView.GetHardCurrencyHUDPos(), mainHUDView.transform, mainHUDView);
                mainHUDView.StartRefreshLerpHardCurrency(lastHardCurrency, newHardCurrency, true);
            }
        }

    /// <summary>
    /// Resets the counters and starts the transition. Collection happens in CollectAllParkEntities
    /// when the camera is covered, and HUD restoration in ShowHudButtons when the animation ends.
    /// If the prefab or its controller is missing, nothing is collected, yet true is still
    /// returned.
    /// </summary>
    public bool StartOfficeCollect()
    {
        EventSystem.Dispatch(LandmarksEvents.OnOfficeCollectAllStarted);

        previousSoftCurrencyAmount = 0;
        totalCollectedCash = 0;

        GameObject prefab = (GameObject)Resources.Load(PlaneLoadingFXPrefab);
        if (prefab != null)
        {
            prefab = UnityEngine.Object.Instantiate(prefab) as GameObject;
            prefab.transform.SetParent(Evrivik.RCTM.Utils.CameraUtils.MainCamera.transform, false);

            CameraCoveringPlaneFXController cameraCoveringPlaneFXController = prefab.GetComponent<CameraCoveringPlaneFXController>();
            if (cameraCoveringPlaneFXController != null)
            {
                // Post-processing stays off for the whole transition and is re-enabled in
                // ShowHudButtons.
                QualitySettings.Instance.ForcePostProcessingOff(Evrivik.RCTM.Utils.CameraUtils.MainCamera);

                var viewManager = ViewManager.Instance;
                viewManager.UpdateView((int)ViewEnum.MainHUD, MainHUDView.UpdateViewCommand.ChangeToEmptyView);
                viewManager.RemoveView((int)ViewEnum.EditModeHUD);
                viewManager.RemoveView((int)ViewEnum.StandardConstructionHUD);
                viewManager.RemoveView((int)ViewEnum.StickersHUD);
                viewManager.RemoveView((int)ViewEnum.ParkEditorHUD);

                EditModeHUDView.planeAnimation = true;
                cameraCoveringPlaneFXController.OnAnimationDoneCallback = ShowHudButtons;
                cameraCoveringPlaneFXController.OnCameraCoveredCallback = CollectAllParkEntities;
            }
        }

        return true;
    }

    /// <summary>
    /// Restores the edit-mode HUDs, though not ParkEditorHUD, and returns to the normal game state.
    /// It animates soft currency from the value captured before collection, releases the ceremony
    /// lock and reports the total collected.
    /// </summary>
    void ShowHudButtons()
    {
        QualitySettings.Instance.EnablePostProcessing(Evrivik.RCTM.Utils.CameraUtils.MainCamera);

        ViewManager viewManager = ViewManager.Instance;
        viewManager.AddView((int)ViewEnum.EditModeHUD);
        viewManager.AddView((int)ViewEnum.StandardConstructionHUD);
        viewManager.AddView((int)ViewEnum.StickersHUD);

        EventSystem.Dispatch(GameStateEvent.NormalGameState);
        EditModeHUDView.planeAnimation = false;

        if (mainHUDView == null)
        {
            mainHUDView = viewManager.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUD);
        }
        if (mainHUDView != null)
        {
            mainHUDView.StartRefreshLerpSoftCurrency(previousSoftCurrencyAmount, Wallet.Instance.SoftCurrency);
        }

        MainHUDView.ceremonyLock = false;

        // EVENT
        EventSystem.Dispatch(LandmarksEvents.OnOfficeCollectAllFinished, totalCollectedCash);
    }

    /// <summary>
    /// Locks HUD ceremonies, records the soft currency before any cash is added, then collects from
    /// every collectable entity and the park entrance. Each amount is floored before it is added to
    /// the total, e.g. 12.7 counts as 12.
    /// </summary>
    void CollectAllParkEntities(Action callback)
    {
        MainHUDView.ceremonyLock = true;

        List<ParkEntity> allCollectableEntities = ParkManager.currentPark.GetAllCollectableEntities();
        previousSoftCurrencyAmount = Wallet.Instance.SoftCurrency;

        foreach (ParkEntity entity in allCollectableEntities)
        {
            CollectableBrick brick = entity.construction.GetBrick<CollectableBrick>();

            if (brick != null)
            {
                totalCollectedCash += (ulong)Math.Floor(brick.Cash);
                brick.CollectCash(false, true);
            }
        }

        // Collector booths give no cash here; their bubble delay is reset and their icon marker is
        // cleared.
        List<ParkEntity> allCollectorBooths = ParkManager.currentPark.GetAllCollectorBooths();
        if (allCollectorBooths != null)
        {
            foreach (ParkEntity entity in allCollectorBooths)
            {
                if (entity.ParkEntityComponentInstance != null)
                {
                    entity.ParkEntityComponentInstance.ResetCollectorBubbleDelay();
                    ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(entity, ParkEntityIconMarker.Marker.None);
                }
            }
        }
        
        ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
        if (parkEntrance != null)
        {
            totalCollectedCash += (ulong)Math.Floor(parkEntrance.Cash);
            parkEntrance.CollectCash(false, true);
        }
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, new ParkChangedEventParameter() { shouldCauseServerSave = false, shouldSaveWorld = false, parkEntiyChanged = null });

        // The transition's callback is invoked last, after all cash has been collected and the
        // park change has been signalled.
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Counts entities whose brick status is anything other than NotCollectable. Entities without a
    /// brick count toward the total but never as filled. With 10 entities and buildingToCollect
    /// 0.5, five filled are needed; with no entities at all the result is true.
    /// </summary>
    public bool IsOfficeReadyToCollect()
    {
        List<ParkEntity> allCollectableEntities = ParkManager.currentPark.GetAllCollectableEntities();
        int totalEntities = allCollectableEntities.Count;
        int numOfFilledBuildings = 0;

        foreach (ParkEntity entity in allCollectableEntities)
        {
            CollectableBrick brick = entity.construction.GetBrick<CollectableBrick>();
            if (brick != null && brick.IsFilledToCollect() != CollectableBrick.CollectStatus.NotCollectable)
            {
                numOfFilledBuildings++;
            }
        }

        if (numOfFilledBuildings >= totalEntities * officeData.buildingToCollect)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Only requests the reward video; the reward and the show run in OnFireworksShowVideoCompleted
    /// once the video completes.
    /// </summary>
    public void StartFireworksShow()
    {
        RewardVideosManager.Instance.ShowFireworksShowVideo();
    }

    /// <summary>
    /// The cooldown starts and hearts are granted before the visual show; the heart ceremony runs
    /// as a coroutine.
    /// </summary>
    void OnFireworksShowVideoCompleted()
    {
        ViewManager.Instance.RemoveView((int)ViewEnum.PauseHud);
        StartFireworksShowCooldown();

        if (fireworksShowData != null)
        {
            int lastHeartCurrency = Wallet.Instance.HeartCurrency;

            if (fireworksShowData != null) 
            {
                Wallet.Instance.AddHeartCurrency(fireworksShowData.heartDropCount);
            }
            else
            {
                DebugTools.LogError("LandmarksManager - error retrieving data about fireworks show!");
            }

            CoroutineRunner.RunCoroutine(StartHeartCeremony(lastHeartCurrency, Wallet.Instance.HeartCurrency));
        }

        // If the entrance is missing, the error is only logged; the hearts and cooldown have
        // already been applied.
        ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
        if (parkEntrance != null)
        {
            parkEntrance.PlayFireworksShow();
            parkEntrance.SetSecondaryIconMarkers();
        }
        else
        {
            DebugTools.LogError("LandmarksManager - Error retrieving Park Entrance! Fireworks show won't visually play.");
        }
    }

    /// <summary>
    /// Waits one frame before playing the heart sound, VFX and counter animation. The VFX flies
    /// from the screen centre to the HUD's heart counter.
    /// </summary>
    public IEnumerator StartHeartCeremony(int lastHeartCurrency, int newHeartCurrency)
    {
        yield return null;

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HeartCollect);
        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUD);
        if (mainHUDView)
        {
            CelebrationManager.celebrationFXManager.PlayHeartsVFX(Evrivik.RCTM.Utils.CameraUtils.ScreenCenter, mainHUDView.GetHeartHUDPos(), mainHUDView);
            mainHUDView.StartRefreshLerpHeartCurrency(lastHeartCurrency, newHeartCurrency, true);
        }
    }

    /// <summary>
    /// Same remaining-time rules as GetBillboardCooldowTime, applied to the fireworks start and
    /// total.
    /// </summary>
    public TimeSpan? GetFireworksShowCooldownTime()
    {
        TimeSpan? result = null;
        DateTime? now = TimeManager.Instance.GetDateTime();

        if (now.HasValue)
        {
            if (fireworksShowCooldownStartDateTime.HasValue)
            {
                result = fireworksShowCooldownStartDateTime.Value.AddHours(fireworksShowCooldownTotalTime.Value.TotalHours).Subtract(now.Value);

                if (result.Value.TotalMinutes > fireworksShowCooldownTotalTime.Value.TotalMinutes)
                {
                    fireworksShowCooldownStartDateTime = TimeManager.Instance.GetDateTime();
                    result = fireworksShowCooldownStartDateTime.Value.AddHours(fireworksShowCooldownTotalTime.Value.TotalHours).Subtract(now.Value);
                }

                if (result.Value.TotalMinutes <= 0)
                {
                    StopFireworksShowCooldown();
                }
            }
            else
            {
                result = new TimeSpan();
            }
        }

        return result;
    }

    /// <summary>
    /// Returns false if already on cooldown; unlike the billboard, it dispatches no events.
    /// </summary>
    public bool StartFireworksShowCooldown()
    {
        if (isFireworksShowOnCooldown)
        {
            return false;
        }

        IsFireworksShowOnCooldown = true;
        return true;
    }

    /// <summary>
    /// Clears the start through the setter and saves; no event is dispatched.
    /// </summary>
    public void StopFireworksShowCooldown()
    {
        IsFireworksShowOnCooldown = false;
    }
    #endregion
}
