/*
 * Keeps one shared record of two timed boosts, a marketing campaign (Free or Paid) and a train
 * station boost, and turns them into peep and coin multipliers. Load or LoadAbstractMarketing
 * reads the tuning data and restores state from LandmarksSaveData. Only Load sets the flag that
 * SaveMarketingCampaign needs; without it a save closes the game. Starting or stopping a boost
 * goes through the private property setters: they stamp the start time and duration, move finished
 * values into the "last" fields and save through the landmarks manager, and then the callers
 * dispatch events, analytics and notifications. The remaining-time getters end boosts that have
 * run out, and GetBoostedCashFlow uses both the current and the last windows to split earnings
 * over an interval into a boosted share and a regular share.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Evrivik.RCTM;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using Copper.Module.ViewManagerSystem;

/// <summary>
/// Lazily created singleton. The private constructor forces callers through Instance, and Dispose
/// clears the stored instance, so the next access builds a fresh, unloaded manager whose saves
/// close the game until Load runs again.
/// </summary>
public class MarketingCampaignsManager
{
	private static MarketingCampaignsManager instance;

    /// <summary>
    /// Holds the timers, unlock level and boost rates for Free and Paid campaigns. While it is
    /// null, GetCampaignTime returns 0 and neither boost getter adds anything for the campaign.
    /// </summary>
    private MarketingBonusData marketingData = null;

    /// <summary>
    /// Current state of marketing campaign
    /// It will be saved locally in LandmarksSaveData.currentMarketingCampaign
    /// </summary>
    private MarketingCampaignState currentMarketingState = MarketingCampaignState.None;

    /// <summary>
    /// The DateTime when the current campaign started
    /// </summary>
    private DateTime? marketingCampaignStartDateTime = null;

    /// <summary>
    /// The total time of the current campaign
    /// </summary>
    private TimeSpan? currentCampaignTotalTime = null;

    /// <summary>
    /// Only the CurrentMarketingState setter writes this and the two fields below, when a campaign
    /// ends. They let GetBoostedCashFlow still credit a campaign that finished before the current
    /// interval was settled.
    /// </summary>
    private MarketingCampaignState lastMarketingState = MarketingCampaignState.None;

    /// <summary>
    /// The end time is the start plus the total minutes: a start at 10:00 with a 120-minute timer
    /// gives an end of 12:00.
    /// </summary>
    private DateTime? lastMarketingCampaignStartDateTime = null;
    private DateTime? lastMarketingCampaignEndDateTime = null;

    //[Train Station Boost]
    private PeepTrainBoostData peepTrainBoostData = null;

    /// <summary>
    /// Returns true if the train station boost is active
    /// </summary>
    private bool isTrainStationSent = false;

    /// <summary>
    /// The dateTime when the train station boost started
    /// </summary>
    private DateTime? trainStationStartDateTime = null;

    /// <summary>
    /// The total time of the current train station boost started
    /// </summary>
    private TimeSpan? currentTrainStationTotalTime = null;

    /// <summary>
    /// These play the same role for the train boost and are written only by the IsTrainStationSent
    /// setter. A null end means no train boost has ended in this session, which GetBoostedCashFlow
    /// treats as the train staying offline.
    /// </summary>
    private DateTime? lastTrainStationStartDateTime = null;
    private DateTime? lastTrainStationEndDateTime = null;

    /// <summary>
    /// Context string passed along with the close-game error when a save is attempted before
    /// loading.
    /// </summary>
    static readonly string MarketingCampaigns_SaveMarketingCampaigns = "MarketingCampaignsManager:SaveMarketingCampaign";

    /// <summary>
    /// Set only by LoadMarketingCampaign, and set even when it gets null save data.
    /// LoadAbstractMarketing does not set it, so after that path alone any save closes the game.
    /// </summary>
    private bool isSaveLoaded = false;

    /// <summary>
    /// Localization key for the message shown when the game is closed because of a save before
    /// load.
    /// </summary>
    private static readonly string error_save_before_load = "error_save_before_load";

    /// <summary>
    /// Public key for the peeps bonus text on the marketing HUD.
    /// </summary>
    public static readonly string MarketingPeepsBonusToken = "view__marketing_hud__peeps_bonus";

	// Push Notifications
    private static readonly string PushNoteMarketing = "pushnotes__marketing";
    /// <summary>
    /// The hash codes serve as notification ids, so each boost keeps one pending notification that
    /// can be cancelled before a new one is scheduled.
    /// </summary>
    private static readonly string PushNotePeepTrain = "pushnotes__peep_train";
    private static readonly int PushNoteMarketingHash = PushNoteMarketing.GetHashCode();
    private static readonly int PushNotePeepTrainHash = PushNotePeepTrain.GetHashCode();

    /// <summary>
    /// Private so the only way to get a manager is through Instance.
    /// </summary>
    private MarketingCampaignsManager(){}

	/// <summary>
	/// Creates the manager on first access. The new instance has no data and no restored state
	/// until Load or LoadAbstractMarketing runs.
	/// </summary>
	public static MarketingCampaignsManager Instance
	{
        get
        {
			if (instance == null)
            {
                instance = new MarketingCampaignsManager();
            }
			return instance;
		}
	}

    public MarketingCampaignState CurrentMarketingState
    {
        get
        {
            return currentMarketingState;
        }
        // Setting a non-None state stamps the current time as the start and reads that type's
        // duration. Setting None copies the previous state, the start time and the computed end
        // into the last fields, then clears both. For example, Paid with a paidTimer of 240
        // started at 09:00 records a last end of 13:00. Both branches end in a save, so loading
        // must have happened first.
        private set
        {
            MarketingCampaignState previousMarketingState = currentMarketingState;
            currentMarketingState = value;
            // This branch reads .Value on the start time and the duration, so it relies on both
            // having been set when the campaign started or when it was restored.
            if(currentMarketingState == MarketingCampaignState.None)
            {
                lastMarketingState = previousMarketingState;
                lastMarketingCampaignStartDateTime = marketingCampaignStartDateTime;
                lastMarketingCampaignEndDateTime = lastMarketingCampaignStartDateTime.Value.AddMinutes(currentCampaignTotalTime.Value.TotalMinutes);
                marketingCampaignStartDateTime = null;
                currentCampaignTotalTime = null;
                
            }
            else
            {
                // The current time from the time manager becomes the start that the remaining-time
                // and cash-flow calculations measure from.
                marketingCampaignStartDateTime = TimeManager.Instance.GetDateTime(); //set the current time
                // GetCampaignTime returns minutes from the data, so the duration is 0 minutes when
                // the data is missing or the state is not Free or Paid.
                currentCampaignTotalTime = TimeManager.ConvertMinutesToTimeSpan(GetCampaignTime(currentMarketingState));
            }
            // Writing state here means every start and stop is persisted before the events that
            // follow are dispatched.
            SaveMarketingCampaign();
        }
    }

    public DateTime? MarketingCampaignStartDateTime
    {
        get
        {
            return marketingCampaignStartDateTime;   
        }
    }

    /// <summary>
    /// Returns 0 until the marketing data is loaded.
    /// </summary>
    public int GetLevelToUnlockMarketing
    {
        get
        {
            if (marketingData != null)
                return marketingData.levelUnlock;

            return 0;
        }
    }

    public PeepTrainBoostData PeepTrainBoostData
    {
        get
        {
            return peepTrainBoostData;
        }
    }

    public bool IsTrainStationSent
    {
        get
        {
            return isTrainStationSent;
        }
        // Mirrors the marketing setter: true stamps now and the duration, false moves the start
        // and the computed end into the last train fields and clears the current ones. Both
        // branches save.
        private set
        {
            isTrainStationSent = value;
            if (isTrainStationSent == false)
            {
                lastTrainStationStartDateTime = trainStationStartDateTime;
                // The end is the start plus the total minutes, so a 2-hour boost started at 14:00
                // records 16:00.
                lastTrainStationEndDateTime = lastTrainStationStartDateTime.Value.AddMinutes(currentTrainStationTotalTime.Value.TotalMinutes);
                trainStationStartDateTime = null;
                currentTrainStationTotalTime = null;
            }
            else
            {
                trainStationStartDateTime = TimeManager.Instance.GetDateTime(); //set the current time
                // A boostDuration of 2 hours becomes 120 minutes. peepTrainBoostData must already
                // be loaded here.
                currentTrainStationTotalTime = TimeManager.ConvertMinutesToTimeSpan(peepTrainBoostData.boostDuration * 60); //boostDuration in this data is in hours
            }
            SaveMarketingCampaign();
        }
    }

    public DateTime? TrainStationStartDateTime
    {
        get
        {
            return trainStationStartDateTime;
        }
    }

    /// <summary>
    /// Returns 0 until the train boost data is loaded.
    /// </summary>
    public int GetLevelToUnlockHeartCurrency
	{
        get
        {
            if (peepTrainBoostData != null)
                return peepTrainBoostData.heartUnlock;

            return 0;
        }
    }

    /// <summary>
    /// Returns 0 until the train boost data is loaded.
    /// </summary>
    public int GetLevelToUnlockTrainStation
    {
        get
        {
            if (peepTrainBoostData != null)
                return peepTrainBoostData.levelUnlock;

            return 0;
        }
    }

    /// <summary>
    /// Fetches each data set only if it is missing, so data already loaded is kept. It then
    /// subscribes to marketing video completion and restores the saved state. The return value
    /// reports whether a separate old marketing save was merged into landmarkSaveData, which the
    /// caller can use to decide whether to persist it.
    /// </summary>
    public bool Load(LandmarksSaveData landmarkSaveData)
    {
        if (marketingData == null)
        {
            marketingData = SimulationParameters.GetMarketingBonusValue();
        }

        if (peepTrainBoostData == null)
        {
            peepTrainBoostData = SimulationParameters.GetPeepTrainBoostValue();
        }

        RewardVideosManager.Instance.OnMarketingVideoCompletedEvent += this.OnMarketingVideoCompleted;
        return LoadMarketingCampaign(landmarkSaveData);
    }

    /// <summary>
    /// Holds no data of its own: the campaign fields are kept in the landmarks save data, so saving
    /// means asking LandmarksManager to save. Before a load, it closes the game with a localized
    /// error instead of writing.
    /// </summary>
    public void SaveMarketingCampaign()
    {
        if (!isSaveLoaded)
        {
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(error_save_before_load), MarketingCampaigns_SaveMarketingCampaigns);
            return;
        }
        LandmarksManager.Instance.SaveLandmarks();
    }

    /// <summary>
    /// Unsubscribes the video handler, drops the marketing data and clears the singleton, so a
    /// later Instance call starts from an unloaded manager.
    /// </summary>
    public void Dispose()
	{
        RewardVideosManager.Instance.OnMarketingVideoCompletedEvent -= this.OnMarketingVideoCompleted;
		marketingData = null;
        instance = null;
    }

    /// <summary>
    /// Returns false without changes when any campaign is already running. The state is set first
    /// so that its setter stamps the start time, fills currentCampaignTotalTime for the
    /// notification below and saves before listeners are told.
    /// </summary>
    public bool StartMarketingCampaign(MarketingCampaignState type)
    {
        if (currentMarketingState != MarketingCampaignState.None)
            return false;

        CurrentMarketingState = type;
        EventSystem.Dispatch<ObjectiveEnum>(ObjectiveEnum.Marketing);
        // Free campaigns are reported as VideoAdCampaign, and every other type as TicketCampaign.
        AnalyticsWrapper.SendEvent(AnalyticsConstants.MarketingCampaignEventName, new Dictionary<string, object>() {
            { "marketingType", type == MarketingCampaignState.Free ? "VideoAdCampaign" : "TicketCampaign"},
            { "marketingPlayerLevel", Account.Instance.PlayerLevel},
            { "marketingParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
        });

        //Tooltip
        EventSystem.Dispatch<CampaignBoostEvents>(CampaignBoostEvents.OnMarketingCampaignStateChanged, type);

        
        // Notifications are only scheduled in the main park. The old one is cancelled first so
        // that only one marketing reminder is pending.
        if (SystemManager.IsPlayingMainPark())
        {
            if (currentCampaignTotalTime != null)
            {
                //Then schedule push notification
                NotificationsManager.Instance.CancelNotification(PushNoteMarketingHash);

                // Asks for the date that lies the campaign's total minutes from now, so the
                // reminder fires when the campaign ends.
                DateTime? notificationTime = TimeManager.Instance.GetDateTimeForWaitTime((float)currentCampaignTotalTime.Value.TotalMinutes, null);
                NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Event, notificationTime.Value, Localization.Instance.GetLocalizedString(PushNoteMarketing), PushNoteMarketingHash);
            }
        }

        // Both save flags are false and no entity is given, so park listeners are notified without
        // a world or server save; the setter above has already saved the landmarks.
        ParkChangedEventParameter campaignChanged = new ParkChangedEventParameter();
        campaignChanged.shouldCauseServerSave = false;
        campaignChanged.shouldSaveWorld = false;
        campaignChanged.parkEntiyChanged = null;
        EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkChanged, campaignChanged);

        return true;
    }

    /// <summary>
    /// Has no running check, so it can be called when no campaign is active; the setter's None
    /// branch then expects a start time and duration to be present.
    /// </summary>
    public void StopCurrentMarketingCampaign(){
        CurrentMarketingState = MarketingCampaignState.None;

        //Tooltip
        EventSystem.Dispatch<CampaignBoostEvents>(CampaignBoostEvents.OnMarketingCampaignStateChanged, MarketingCampaignState.None);

        ParkChangedEventParameter campaignChanged = new ParkChangedEventParameter();
        campaignChanged.shouldCauseServerSave = false;
        campaignChanged.shouldSaveWorld = false;
        campaignChanged.parkEntiyChanged = null;
        EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkChanged, campaignChanged);
    }

    /// <summary>
    /// Returns false when a train boost is already running. Like the campaign start, the setter
    /// runs first so the duration is ready for the notification and the state is saved before
    /// events go out.
    /// </summary>
    public bool StartTrainStationCampaign()
    {
        if (isTrainStationSent)
            return false;

        IsTrainStationSent = true;
        EventSystem.Dispatch<CampaignBoostEvents>(CampaignBoostEvents.OnTrainStationCampaignStarted);
        EventSystem.Dispatch<ObjectiveEnum>(ObjectiveEnum.PeepTrain);
        // Also records how much heart currency the player has at the moment the train is sent.
        AnalyticsWrapper.SendEvent(AnalyticsConstants.PeepTrainEventName, new Dictionary<string, object>() {
            { "trainPlayerLevel", Account.Instance.PlayerLevel},
            { "trainRemainingHearts", Wallet.Instance.HeartCurrency},
            { "trainParkContext", SystemManager.Instance.CurrentGameStatus.ToString()}
        });

        
        if (SystemManager.IsPlayingMainPark())
        {
            if (currentTrainStationTotalTime != null)
            {
                //Then schedule push notification
                NotificationsManager.Instance.CancelNotification(PushNotePeepTrainHash);

                DateTime? notificationTime = TimeManager.Instance.GetDateTimeForWaitTime((float)currentTrainStationTotalTime.Value.TotalMinutes, null);
                NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Event, notificationTime.Value, Localization.Instance.GetLocalizedString(PushNotePeepTrain), PushNotePeepTrainHash);
            }
        }
        ParkChangedEventParameter campaignChanged = new ParkChangedEventParameter();
        campaignChanged.shouldCauseServerSave = false;
        campaignChanged.shouldSaveWorld = false;
        campaignChanged.parkEntiyChanged = null;
        EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkChanged, campaignChanged);
        return true;
    }

    /// <summary>
    /// Clearing the flag moves the current window into the last train fields before listeners hear
    /// that the boost stopped.
    /// </summary>
    public void StopCurrentTrainStationCampaign()
    {
        IsTrainStationSent = false;

        EventSystem.Dispatch<CampaignBoostEvents>(CampaignBoostEvents.OnTrainStationCampaignStopped);

        ParkChangedEventParameter campaignChanged = new ParkChangedEventParameter();
        campaignChanged.shouldCauseServerSave = false;
        campaignChanged.shouldSaveWorld = false;
        campaignChanged.parkEntiyChanged = null;
        EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkChanged, campaignChanged);
    }

    /// <summary>
    /// Marks the save as loaded before anything else, so later saves go through even when
    /// landmarkSaveData is null; in that case nothing is restored and false is returned. If an old
    /// marketing file exists, its four fields are copied into the landmark data and the file is
    /// deleted. An unreadable file is deleted through a blank instance.
    /// </summary>
    private bool LoadMarketingCampaign(LandmarksSaveData landmarkSaveData)
    {
        isSaveLoaded = true;
        bool hasConvertedToLandmarkSaveData = false;
        if (landmarkSaveData != null)
        {
            // New save system support
            if (SaveManager.DoesFileExist(SaveManager.FILENAME_MARKETING))
            {
                // convert the marketing campaign save to landmarks
                MarketingCampaignSaveData data = MarketingCampaignSaveData.LoadSaveData();
                if (data != null)
                {
                    landmarkSaveData.currentMarketingCampaign = data.currentMarketingCampaign;
                    landmarkSaveData.marketingCampaignStartDateTime = data.marketingCampaignStartDateTime;
                    landmarkSaveData.isTrainStationCampaignOn = data.isTrainStationCampaignOn;
                    landmarkSaveData.trainStationStartDateTime = data.trainStationStartDateTime;
                    hasConvertedToLandmarkSaveData = true;

                    // delete the old marketing campaign data
                    data.Delete();
                }
                else
                {
                    MarketingCampaignSaveData dataWhereErrorWasFound = new MarketingCampaignSaveData();
                    dataWhereErrorWasFound.Delete();
                }
            }

            // Writes the backing fields directly, so restoring neither restamps the start time nor
            // triggers a save.
            currentMarketingState = landmarkSaveData.currentMarketingCampaign;

            if (currentMarketingState != MarketingCampaignState.None)
            {
                //=================
                //== Fetch the DataTime for when the campaign started
                marketingCampaignStartDateTime = JsonUtilityX.String2DateTime(landmarkSaveData.marketingCampaignStartDateTime);
                // The duration is recomputed from the current data rather than read from the save,
                // so a changed timer also changes a campaign that is resumed.
                currentCampaignTotalTime = TimeManager.ConvertMinutesToTimeSpan(GetCampaignTime(currentMarketingState));

                // A missing or unparsable start time drops the campaign back to None without
                // touching the last fields.
                if (marketingCampaignStartDateTime == null || currentCampaignTotalTime == null)
                {
                    //If the campaing started it wasn't saved correctly, so cancel it
                    currentMarketingState = MarketingCampaignState.None;
                    marketingCampaignStartDateTime = null;
                    currentCampaignTotalTime = null;
                }
            }

            // Restores the train boost the same way: the start comes from the save, and the
            // duration is recomputed from boostDuration in hours.
            isTrainStationSent = landmarkSaveData.isTrainStationCampaignOn;
            if(isTrainStationSent)
            {
                trainStationStartDateTime = JsonUtilityX.String2DateTime(landmarkSaveData.trainStationStartDateTime);
                currentTrainStationTotalTime = TimeManager.ConvertMinutesToTimeSpan(peepTrainBoostData.boostDuration * 60); //boostDuration in this data is in hours

                // A missing start time clears the train boost, so GetNextTrainStationCampaignTime
                // and the boost getters treat it as off.
                if (trainStationStartDateTime == null || currentTrainStationTotalTime == null)
                {
                    //If the campaing started it wasn't saved correctly, so cancel it
                    isTrainStationSent = false;
                    trainStationStartDateTime = null;
                    currentTrainStationTotalTime = null;
                }
            }
        }

        return hasConvertedToLandmarkSaveData;
    }

    /// <summary>
    /// Loads the data for the given game status from the database, then restores the same fields as
    /// LoadMarketingCampaign. It does not migrate old files, subscribe to video events or set
    /// isSaveLoaded. landmarkSaveData must not be null here.
    /// </summary>
    public void LoadAbstractMarketing(LandmarksSaveData landmarkSaveData, GameStatus gameStatusToLoad)
    {
        marketingData = GameDataManager.GetInstanceFromDatabase<MarketingBonusData>("Marketing", gameStatusToLoad);
        peepTrainBoostData = GameDataManager.GetInstanceFromDatabase<PeepTrainBoostData>("PeepTrainBoost", gameStatusToLoad);

        currentMarketingState = landmarkSaveData.currentMarketingCampaign;

        if (currentMarketingState != MarketingCampaignState.None)
        {
            //=================
            //== Fetch the DataTime for when the campaign started
            marketingCampaignStartDateTime = JsonUtilityX.String2DateTime(landmarkSaveData.marketingCampaignStartDateTime);
            currentCampaignTotalTime = TimeManager.ConvertMinutesToTimeSpan(GetCampaignTime(currentMarketingState));

            if (marketingCampaignStartDateTime == null || currentCampaignTotalTime == null)
            {
                //If the campaing started it wasn't saved correctly, so cancel it
                currentMarketingState = MarketingCampaignState.None;
                marketingCampaignStartDateTime = null;
                currentCampaignTotalTime = null;
            }
        }

        isTrainStationSent = landmarkSaveData.isTrainStationCampaignOn;
        if (isTrainStationSent)
        {
            trainStationStartDateTime = JsonUtilityX.String2DateTime(landmarkSaveData.trainStationStartDateTime);
            currentTrainStationTotalTime = TimeManager.ConvertMinutesToTimeSpan(peepTrainBoostData.boostDuration * 60); //boostDuration in this data is in hours

            if (trainStationStartDateTime == null || currentTrainStationTotalTime == null)
            {
                //If the campaing started it wasn't saved correctly, so cancel it
                isTrainStationSent = false;
                trainStationStartDateTime = null;
                currentTrainStationTotalTime = null;
            }
        }
    }

    /// <summary>
    /// Returns the time left as start plus total minus now; a start of 10:00 with 60 minutes, read
    /// at 10:45, gives 15 minutes. It returns zero when no campaign is running, and null when the
    /// time manager has no current time.
    /// </summary>
    public TimeSpan? GetNextMarketingCampaignTime()
    {
        TimeSpan? remainingTime = null;
        DateTime? newDateTime = TimeManager.Instance.GetDateTime();

        if (newDateTime != null) 
        {
            if (marketingCampaignStartDateTime != null)
            {
                remainingTime = marketingCampaignStartDateTime.Value.AddHours(currentCampaignTotalTime.Value.TotalHours).Subtract(newDateTime.Value);

                // If the clock went backwards, the remaining time exceeds the whole duration. For
                // example, a start of 10:00 with 60 minutes read at 09:30 gives 90, so the
                // campaign restarts at the current time with its full length.
                if (remainingTime.Value.TotalMinutes > currentCampaignTotalTime.Value.TotalMinutes)
                {
                    // Then user changed the real time
                    marketingCampaignStartDateTime = TimeManager.Instance.GetDateTime(); //set the current date time
                    remainingTime = marketingCampaignStartDateTime.Value.AddHours(currentCampaignTotalTime.Value.TotalHours).Subtract(newDateTime.Value);
                }

                // An expired campaign is stopped here, which saves it and records the last window.
                // The value returned can still be zero or negative.
                if (remainingTime.Value.TotalMinutes <= 0)
                {
                    StopCurrentMarketingCampaign();
                }
            }
            else
            {
                remainingTime = new TimeSpan(0);
            }
        }
        return remainingTime;
    }

    /// <summary>
    /// Same calculation as the marketing timer, applied to the train boost: zero when none is
    /// running, null without a current time.
    /// </summary>
    public TimeSpan? GetNextTrainStationCampaignTime()
    {
        TimeSpan? remainingTime = null;
        DateTime? newDateTime = TimeManager.Instance.GetDateTime();

        if (newDateTime != null)
        {
            if (trainStationStartDateTime != null)
            {
                remainingTime = trainStationStartDateTime.Value.AddHours(currentTrainStationTotalTime.Value.TotalHours).Subtract(newDateTime.Value);

                // A remaining time larger than the whole boost means the clock moved back, so the
                // start is reset to now.
                if (remainingTime.Value.TotalMinutes > currentTrainStationTotalTime.Value.TotalMinutes)
                {
                    // Then user changed the real time
                    trainStationStartDateTime = TimeManager.Instance.GetDateTime(); //set the current date time
                    remainingTime = trainStationStartDateTime.Value.AddHours(currentTrainStationTotalTime.Value.TotalHours).Subtract(newDateTime.Value);
                }

                // Stopping records the last train window that GetBoostedCashFlow uses for offline
                // earnings.
                if (remainingTime.Value.TotalMinutes <= 0)
                {
                    StopCurrentTrainStationCampaign();
                }
            }
            else
            {
                remainingTime = new TimeSpan(0);
            }
        }

        return remainingTime;
    }

    /// <summary>
    /// Get how much boost is in the peeps (0.3 = 30%)
    /// </summary>
    public float GetCurrentPeepsBoost(bool includeTrainStation = true)
    {
        // Rates are added, so a Free rate of 0.3 plus a train rate of 0.2 gives 0.5. Without
        // loaded data, the campaign part adds nothing.
        float peepBoost = 0;
        if (marketingData != null)
        {
            switch (currentMarketingState)
            {
                case MarketingCampaignState.None:
                default:
                    break;
                case MarketingCampaignState.Free:
                    peepBoost += marketingData.freePeepBoost;
                    break;
                case MarketingCampaignState.Paid:
                    peepBoost += marketingData.paidPeepBoost;
                    break;
            }
        }

        // Passing false returns only the campaign part.
        if (includeTrainStation == true)
        {
            if (peepTrainBoostData != null)
            {
                if (IsTrainStationSent)
                {
                    peepBoost += peepTrainBoostData.peepBoost;
                }
            }
        }

        return peepBoost;
    }

    /// <summary>
    /// Get how much boost is in the coins (0.3 = 30%)
    /// </summary>
    public float GetCurrentCoinsBoost(bool includeTrainStation = true)
    {
        // Uses the current campaign state; GetCoinsBoost can price other states.
        return GetCoinsBoost(currentMarketingState, includeTrainStation);
    }

    /// <summary>
    /// Takes the state as a parameter so GetBoostedCashFlow can price the last, already finished
    /// campaign. The train part is added only while a train boost is active.
    /// </summary>
    private float GetCoinsBoost(MarketingCampaignState type, bool includeTrainStation = true)
    {
        float coinBoost = 0;
        if (marketingData != null)
        {
            switch (type)
            {
                case MarketingCampaignState.None:
                default:
                    break;
                case MarketingCampaignState.Free:
                    coinBoost += marketingData.freeCoinBoost;
                    break;
                case MarketingCampaignState.Paid:
                    coinBoost += marketingData.paidCoinBoost;
                    break;
            }
        }

        if (includeTrainStation == true)
        {
            if (peepTrainBoostData != null)
            {
                if (IsTrainStationSent)
                {
                    coinBoost += peepTrainBoostData.coinBoost;
                }
            }
        }

        return coinBoost;
    }

    /// <summary>
    /// Returns the campaign length in minutes for Free or Paid, or 0 for None, other values or
    /// missing data.
    /// </summary>
    private int GetCampaignTime(MarketingCampaignState type)
    {
        if (marketingData != null)
        {
            switch (type)
            {
                case MarketingCampaignState.None:
                default:
                    return 0;
                case MarketingCampaignState.Free:
                    return marketingData.freeTimer;
                case MarketingCampaignState.Paid:
                    return marketingData.paidTimer;
            }
        }
        return 0;
    }

    /// <summary>
    /// Splits the time since lastCheckedTime into a regular share and a boosted share. The outputs
    /// are regularTimePercentage and boostedTimePercentage (shares of the interval that add up to
    /// 1), boostedCashFlow (the rate that applies to the boosted share) and timePassed (the
    /// interval length). actualCashFlow is the unboosted rate.
    /// </summary>
    public void GetBoostedCashFlow(DateTime? lastCheckedTime, float actualCashFlow,
        out float regularTimePercentage, out float boostedCashFlow, out float boostedTimePercentage, out TimeSpan? timePassed)
    {
        TimeManager timeManager = TimeManager.Instance;

        DateTime? currentTime = null;
        // For a completed scenario, the end is its start plus Duration in days, so earnings stop
        // there; a start on day 1 with a Duration of 3 ends on day 4.
        if (SystemManager.IsPlayingScenario() || SystemManager.IsInParkHub())
        {
            if (ScenarioManager.Instance.IsCurrentScenarioCompleted())
            {
                DateTime? scenarioStarted = ScenarioManager.Instance.currentScenario.StartTime;
                // get the potential end time
                DateTime? sessionEnded = new System.DateTime(scenarioStarted.Value.Ticks).AddDays(ScenarioManager.Instance.currentScenario.Duration);
                currentTime = sessionEnded;
            }
        }
        // if we don't know the end time of the session, just use the current time for calculation
        if (currentTime == null)
        {
            currentTime = timeManager.GetDateTime();
        }

        // Without both times, the whole interval counts as regular and timePassed is zero minutes.
        if (lastCheckedTime == null || currentTime == null)
        {
            regularTimePercentage = 1;
            boostedCashFlow = 0;
            boostedTimePercentage = 0;
            timePassed = TimeManager.ConvertMinutesToTimeSpan(0);
            return;
        }

        // get the "last" passed time to use in this calculation
        double deltaTime = 0.0;
        bool isSessionEndKnown = false;

        DateTime? previousCheckedTime = lastCheckedTime;
        if (SystemManager.IsPlayingScenario() || SystemManager.IsInParkHub())
        {
            if (ScenarioManager.Instance.IsCurrentScenarioCompleted())
            {
                // A known session end measures from lastCheckedTime to that end. Otherwise the ref
                // overload works on previousCheckedTime, a copy of the nullable value, so
                // lastCheckedTime itself is not changed here.
                deltaTime = timeManager.GetDeltaTime(currentTime, previousCheckedTime);
                isSessionEndKnown = true;
            }
        }
        // if we don't know the end time of the session, just use the current time for calculation
        if (!isSessionEndKnown)
        {
            deltaTime = timeManager.GetDeltaTime(ref previousCheckedTime);
        }

        // timePassed is built from the delta as minutes.
        timePassed = TimeManager.ConvertMinutesToTimeSpan(deltaTime);

        MarketingCampaignState boostType;
        DateTime? effectStartTime, effectEndTime, trainStartTime, trainEndTime;
        bool isPlayerStayOffline = false, isTrainStationStayOffline = false;

        // With no campaign running, the last finished window is used instead. The campaign counts
        // as contributing nothing when no campaign has ended, or when the time manager's check of
        // lastCheckedTime against that end holds.
        if (currentMarketingState == MarketingCampaignState.None
            || currentCampaignTotalTime == null)
        {
            // this logic manages when time has already passed the. There may be
            // marketing boost that were started before the last saved play and 
            // those boosts should be calculated with the lastMarketingCampaignStartDateTime
            // and lastMarketingCampaignEndDateTime which should be correct.
            if (lastMarketingState == MarketingCampaignState.None ||
                timeManager.IsDateTimeInTheFuture(lastCheckedTime, lastMarketingCampaignEndDateTime))
            {
                isPlayerStayOffline = true;
            }

            boostType = lastMarketingState;

            effectStartTime = lastMarketingCampaignStartDateTime;
            effectEndTime = lastMarketingCampaignEndDateTime;
        }
        else
        {
            boostType = currentMarketingState;
            effectStartTime = marketingCampaignStartDateTime;
            // For an active campaign, the end is the start plus its total minutes.
            effectEndTime = marketingCampaignStartDateTime.Value.AddMinutes(currentCampaignTotalTime.Value.TotalMinutes);
        }

        if (isTrainStationSent == false ||
            currentTrainStationTotalTime == null)
        {
            // this logic manages when time has already passed the. There may be
            // boost that were started before the last saved play and 
            // those boosts should be calculated with the lastTrainStationStartDateTime
            // and lastTrainStationEndDateTime which should be correct.
            if (lastTrainStationEndDateTime == null ||
                timeManager.IsDateTimeInTheFuture(lastCheckedTime, lastTrainStationEndDateTime))
            {
                isTrainStationStayOffline = true;
            }

            trainStartTime = lastTrainStationStartDateTime;
            trainEndTime = lastTrainStationEndDateTime;
        }
        else
        {
            // For an active train boost, the end is the start plus its total minutes.
            trainStartTime = trainStationStartDateTime;
            trainEndTime = trainStationStartDateTime.Value.AddMinutes(currentTrainStationTotalTime.Value.TotalMinutes);
        }

        // if boosts have never been loaded and last check goes beyond active boost end time(s)
        if (isPlayerStayOffline == true && isTrainStationStayOffline == true)
        {
            // Neither boost touches this interval, so everything is regular; timePassed has
            // already been set above.
            regularTimePercentage = 1;
            boostedCashFlow = 0;
            boostedTimePercentage = 0;
            return;
        }

        // prepare to manage several boost combinations

        float campaignBoost = GetCoinsBoost(boostType, false);
        // The train rate is read whether or not the train is active, and the cases below decide if
        // it applies. This line reads peepTrainBoostData without a null check, so the data must be
        // loaded.
        float trainBoost = peepTrainBoostData.coinBoost;
        // These in-effect flags combine with the two offline flags to pick exactly one of the
        // branches below.
        bool isMarketingInEffect = timeManager.IsDateTimeInTheFuture(effectEndTime, null);
        bool isTrainInEffect = timeManager.IsDateTimeInTheFuture(trainEndTime, null);
        double intervalTime = timeManager.GetDeltaTime(currentTime, lastCheckedTime);
        // A zero interval returns all-regular before any of the divisions below.
        if (intervalTime == 0)
        {
            regularTimePercentage = 1;
            boostedCashFlow = 0;
            boostedTimePercentage = 0;
            return;
        }

        // both boosts are still in effect
        if (isMarketingInEffect && isTrainInEffect)
        {
            // Both boosts cover the whole interval. Rates of 0.5 and 0.25 on a flow of 100 give
            // 175.
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = (campaignBoost + trainBoost + 1) * actualCashFlow;
            return;
        }

        // Only the campaign is active and the train played no part, so the whole interval runs at
        // campaign rate plus 1.
        if (isMarketingInEffect && isTrainStationStayOffline)
        {
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = (campaignBoost + 1) * actualCashFlow;
            return;
        }

        // Only the train is active and the campaign played no part, so the whole interval runs at
        // train rate plus 1.
        if (isTrainInEffect && isPlayerStayOffline)
        {
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = (trainBoost + 1) * actualCashFlow;
            return;
        }

        if (isMarketingInEffect && !isTrainStationStayOffline)
        {
            // The campaign is still running but the train ended inside the interval, so the whole
            // interval is boosted at a blended rate. With a 60-minute interval and the train
            // ending 15 minutes in, percent is 0.25; rates of 0.5 and 0.25 give 0.5×0.75 +
            // 0.75×0.25 + 1 = 1.5625.
            float percent = (float)timeManager.GetDeltaTime(trainEndTime, lastCheckedTime) / (float)intervalTime;
            float bonusBoost = campaignBoost + trainBoost;
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = (campaignBoost * (1 - percent) + bonusBoost * percent + 1) * actualCashFlow;
            return;
        }

        if (isTrainInEffect && !isPlayerStayOffline)
        {
            // Mirror case: the train is still running and the campaign ended inside the interval,
            // so percent is the campaign's end share and the blend favours the combined rate
            // before that point.
            float percent = (float)timeManager.GetDeltaTime(effectEndTime, lastCheckedTime) / (float)intervalTime;
            float bonusBoost = campaignBoost + trainBoost;
            regularTimePercentage = 0;
            boostedTimePercentage = 1;
            boostedCashFlow = (trainBoost * (1 - percent) + bonusBoost * percent + 1) * actualCashFlow;
            return;
        }

        if (!isMarketingInEffect && isTrainStationStayOffline)
        {
            // The campaign ended inside the interval and the train played no part. A campaign
            // ending 20 minutes into a 60-minute interval gives 1/3 boosted at campaign rate plus
            // 1 and 2/3 regular.
            boostedTimePercentage = (float)timeManager.GetDeltaTime(effectEndTime, lastCheckedTime) / (float)intervalTime;
            regularTimePercentage = 1 - boostedTimePercentage;
            boostedCashFlow = (campaignBoost + 1) * actualCashFlow;
            return;
        }

        if (!isTrainInEffect && isPlayerStayOffline)
        {
            // The train ended inside the interval and the campaign played no part, so the boosted
            // share runs up to the train's end at train rate plus 1.
            boostedTimePercentage = (float)timeManager.GetDeltaTime(trainEndTime, lastCheckedTime) / (float)intervalTime;
            regularTimePercentage = 1 - boostedTimePercentage;
            boostedCashFlow = (trainBoost + 1) * actualCashFlow;
            return;
        }

        //neither boost is still in effect: 3 scenarios

        int effectMinusTrain = System.DateTime.Compare(effectEndTime.Value, trainEndTime.Value);
        if (effectMinusTrain == 0)
        {
            // Both ended at the same moment, so the boosted share runs up to that end at the
            // combined rate.
            boostedTimePercentage = (float)timeManager.GetDeltaTime(effectEndTime, lastCheckedTime) / (float)intervalTime;
            regularTimePercentage = 1 - boostedTimePercentage;
            boostedCashFlow = (campaignBoost + trainBoost + 1) * actualCashFlow;
            return;
        }

        // Each end is expressed as a share of the interval measured from lastCheckedTime.
        float effectEnd = (float)timeManager.GetDeltaTime(effectEndTime, lastCheckedTime) / (float)intervalTime;
        float trainEnd = (float)timeManager.GetDeltaTime(trainEndTime, lastCheckedTime) / (float)intervalTime;

        // The campaign ended first, so the boosted fraction lasts until the train ends. Example: a
        // 60-minute interval with the campaign ending at 20 and the train at 40 gives a boosted
        // share of 2/3 and a percent of 0.5. With rates of 0.5 and 0.25 the rate becomes 1.5.
        if (effectMinusTrain < 0)
        {
            // A train end share of zero would divide by zero below, so the interval is all
            // regular.
            if (trainEnd == 0)
            {
                regularTimePercentage = 1;
                boostedCashFlow = 0;
                boostedTimePercentage = 0;
                return;
            }

            float percent = effectEnd / trainEnd;
            boostedTimePercentage = trainEnd;
            regularTimePercentage = 1 - boostedTimePercentage;
            boostedCashFlow = (percent * (campaignBoost + trainBoost) + (1 - percent) * trainBoost + 1) * actualCashFlow;
        }
        else
        {
            // The train ended first, so the boosted share lasts until the campaign ends. A
            // 60-minute interval with the train ending at 30 and the campaign at 45 gives a share
            // of 0.75 and a percent of about 0.667; rates of 0.25 and 0.5 give a rate of about
            // 1.667.
            if (effectEnd == 0)
            {
                // A campaign end share of zero would divide by zero below, so the interval is all
                // regular.
                regularTimePercentage = 1;
                boostedCashFlow = 0;
                boostedTimePercentage = 0;
                return;
            }

            float percent = trainEnd / effectEnd;
            boostedTimePercentage = effectEnd;
            regularTimePercentage = 1 - boostedTimePercentage;
            boostedCashFlow = (percent * (trainBoost + campaignBoost) + (1 - percent) * campaignBoost + 1) * actualCashFlow;
        }
    }

    #region Video Marketing
    /// <summary>
    /// Handler for the marketing video completed event. It tries to start a Free campaign, which
    /// does nothing if one is already running because the result is ignored, and it closes the
    /// marketing popup either way.
    /// </summary>
    private void OnMarketingVideoCompleted()
    {
        StartMarketingCampaign(MarketingCampaignState.Free);
        ViewManager.Instance.RemoveView(ViewEnum.MarketingBoostPopup, null);
    }
    #endregion
}
