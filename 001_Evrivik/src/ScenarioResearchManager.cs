using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Analytic;
using UnityEngine;

public class ScenarioResearchManager
{
    private static readonly string ScenarioResearchTable = "ScenarioResearch";
    private static readonly string ScenarioResearchParam = "ScenarioResearchParameter";

    private static readonly string error_save_before_load = "error_save_before_load";
    private static readonly string ScenarioResearchManager_SaveResearch = "ScenarioResearchManager:SaveResearch";

    private static readonly string PushNoteResearchTimer = "pushnotes__scenario__research_completed";
    private static readonly int PushNoteResearchTimerHash = PushNoteResearchTimer.GetHashCode();

    public string pack;
    public DateTime? time;
    private DateTime? currentTime;
    public bool videoWatched;
    public int researchCount;
    private static ScenarioResearchManager instance;
    private bool isLoaded;
    private bool needLateSave;
    
    [NonSerialized]
    public static List<ScenarioResearchTable> researchDatabase;
    [NonSerialized]
    public static ScenarioResearchParam researchParamDatabase;

    public static ScenarioResearchManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ScenarioResearchManager();
            }
            return instance;
        }
    }

    public void Dispose()
    {
        instance = null;
    }
    
    # region Save
    
    public void Load()
    {
        LoadDatabase();
        LoadResearch();
    }
    
    /// <summary>
    /// isLoaded is set before reading so that SaveResearch is permitted even when no save data
    /// exists yet and the fields keep their defaults.
    /// </summary>
    public void LoadResearch()
    {
        isLoaded = true;
        ScenarioResearchSaveData data = SaveData<ScenarioResearchManager, ScenarioResearchSaveData>.LoadSaveData();

        if (data == null)
        {
            return;
        }

        pack = data.pack;
        time = data.time.String2DateTime();
        videoWatched = data.videoWatched;
        researchCount = data.researchCount;

        // currentTime is rebuilt from the stored end time rather than saved, so a watched video
        // has its reduction applied again from the unshortened time.
        if (videoWatched)
        {
            ShortenResearchTimer();
        }
        else
        {
            currentTime = time;

            Account.Instance.ScenarioResearchTimeDone = currentTime;
        }

        // Rescheduling on load keeps the pending notification aligned with the restored effective
        // end time.
        if (IsInProgress())
        {
            SchedulePushNotification();
        }
    }

    /// <summary>
    /// Saving before LoadResearch has run closes the game with a localized error rather than
    /// overwriting stored data with empty state.
    /// </summary>
    public void SaveResearch()
    {
        if (!isLoaded)
        {
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(error_save_before_load), ScenarioResearchManager_SaveResearch);
            return;
        }

        // Several calls within one frame set the flag once and start a single coroutine, so they
        // collapse into one write.
        if (!needLateSave)
        {
            needLateSave = true;
            CoroutineRunner.RunCoroutine(LateSave());
        }
    }

    IEnumerator LateSave()
    {
        // Waiting one frame lets the other state changes made in the same frame land before the
        // save object is created.
        yield return null;
        if (needLateSave)
        {
            needLateSave = false;
            SaveData<ScenarioResearchManager, ScenarioResearchSaveData>.CreateSaveDataObject(this).Save();
        }
    }
    
    static void LoadDatabase()
    {
        researchDatabase = GameDataManager.GetListFromDatabase<ScenarioResearchTable>(ScenarioResearchTable);
        researchParamDatabase = GameDataManager.GetInstanceFromDatabase<ScenarioResearchParam>(ScenarioResearchParam);
    }
    
    #endregion
    
    /// <summary>
    /// Finds the table row whose cardPackId matches the active pack; with no match, or a null pack,
    /// it returns 0, the same as a real first-row match.
    /// </summary>
    public int GetCurrentResearchIndex()
    {
        for (int i = 0, length = researchDatabase.Count; i < length; i++)
        {
            ScenarioResearchTable researchData = researchDatabase[i];

            if (pack == researchData.cardPackId)
            {
                return i;
            }
        }

        return 0;
    }

    public bool Research(int researchIndex)
    {
        // A new research can start only when none is running; the caller gets false for that case,
        // a missing clock, or a failed charge.
        if (!IsInProgress())
        {
            ScenarioResearchTable researchData = researchDatabase[researchIndex]; 

            DateTime? dateTime = TimeManager.Instance.GetDateTime();

            if (dateTime != null)
            {
                // The ticket cost is tried first; if the row has no ticket cost or the
                // hard-currency charge returns false, a positive coin cost is charged instead. A
                // row with neither cost returns false.
                if ((researchData.ticket > 0 && Wallet.Instance.ConsumeHardCurrency(researchData.ticket)) || (researchData.coin > 0 && Wallet.Instance.ConsumeSoftCurrency((ulong)researchData.coin)))
                {
                    pack = researchData.cardPackId;

                    // VIP players get VIPTimeReduced minutes taken off the duration, e.g. a
                    // duration of 120 with a reduction of 30 ends 90 minutes from now.
                    if (InAppPurchaseManager.Instance.isVIP)
                    {
                        time = dateTime.Value.AddMinutes(researchData.duration - researchParamDatabase.VIPTimeReduced);
                    }
                    else
                    {
                        time = dateTime.Value.AddMinutes(researchData.duration);
                    }

                    currentTime = time;

                    Account.Instance.ScenarioResearchTimeDone = currentTime;

                    SaveResearch();
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ChaChing3D);

                    SchedulePushNotification();

                    // Analytic
                    TimeSpan? remainingScenarioTime = ScenarioManager.Instance.ScenarioRemaningTime;
                    int remainingDays = 0;
                    if (remainingScenarioTime != null && remainingScenarioTime.HasValue)
                        remainingDays = Mathf.CeilToInt((float)remainingScenarioTime.Value.TotalDays);
                    
                    AnalyticsWrapper.SendEvent(AnalyticsConstants.ScenarioResearchEventName, new Dictionary<string, object>
                    {
                        { "scenarioResearchPlayerLevel", Account.Instance.PlayerLevel },
                        { "scenarioResearchScenarioID", ScenarioManager.scenarioType.ToString() },
                        { "scenarioResearchPackSlot", researchIndex + 1 },
                        { "scenarioResearchTimeLeftDays", remainingDays },
                    }, false);
                    // Analytic
                    return true;
                }
            }
        }

        return false;
    }

    public void ShortenResearch()
    {
        videoWatched = true;

        // Shortening is applied before rescheduling so the notification uses the new effective end
        // time.
        ShortenResearchTimer();

        SchedulePushNotification();
        
        SaveResearch();
    }
    
    /// <summary>
    /// The reduction is subtracted from time, the original end, not from currentTime, so repeated
    /// calls do not stack. For example, an end of 12:00 with skipTimeReduced 30 gives an effective
    /// end of 11:30. With no end time, nothing changes.
    /// </summary>
    void ShortenResearchTimer()
    {
        DateTime? dateTime = time;
        if (dateTime != null)
        {
            TimeSpan timeSpan = new TimeSpan(time.Value.Ticks);
            timeSpan = timeSpan.Subtract(new TimeSpan(0, researchParamDatabase.skipTimeReduced, 0));
            
            currentTime = new DateTime(timeSpan.Ticks);
            Account.Instance.ScenarioResearchTimeDone = currentTime;
        }        
    }

    public bool IsInProgress()
    {
        // Progress needs both a pack and an effective end time, and GiveReward clears the end time
        // once the pack is claimed.
        return !string.IsNullOrEmpty(pack) && currentTime != null;
    }

    public bool IsReady()
    {
        // When GetDelta returns null because the clock is unavailable, the lifted comparison is
        // false, so the research is not reported ready.
        return IsInProgress() && (GetDelta() <= TimeSpan.Zero);
    }

    /// <summary>
    /// Returns the time left until the effective end, clamped to zero once it has passed. It
    /// returns null when nothing is in progress or the clock gives no time.
    /// </summary>
    public TimeSpan? GetDelta()
    {
        if (IsInProgress())
        {
            DateTime? dateTime = TimeManager.Instance.GetDateTime();
            if (dateTime != null)
            {
                TimeSpan? delta = currentTime.Value - dateTime.Value;
                if (delta.Value.TotalSeconds <= 0)
                {
                    return TimeSpan.Zero;
                }
                return delta;
            }
        }

        return null;
    }

    public void GiveReward()
    {
        // The video flag is reset even when no pack is found, but the timer and the count are
        // cleared only after a pack has been generated and dispatched.
        videoWatched = false;

        if (!string.IsNullOrEmpty(pack))
        {
            CardPack card = CardPack.GetCardPackOfPackId(pack);
            if (card != null)
            {
                CardPack generatedPack = new CardPack();
                generatedPack.Generate(card);
                EventSystem.Dispatch(UIEvent.OpenPackPressed, generatedPack, false);

                time = null;
                currentTime = null;

                Account.Instance.ScenarioResearchTimeDone = null;

                // pack is kept after the reward, so IsInProgress becomes false only because
                // currentTime is now null.
                ++researchCount;
                
                SaveResearch();
            }
        }
    }
    
    private void SchedulePushNotification()
    {
        // Cancelling first keeps at most one pending notification under this hash; with no
        // effective end time the method stops after the cancel.
        NotificationsManager.Instance.CancelNotification(PushNoteResearchTimerHash);
        if (currentTime == null)
        {
            return;
        }
        NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Scenario, currentTime.Value, Localization.Instance.GetLocalizedString(PushNoteResearchTimer), PushNoteResearchTimerHash);
    }
}
