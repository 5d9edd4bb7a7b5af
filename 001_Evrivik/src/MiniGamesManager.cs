/*
 * Tracks the park's mini games: a per-game count of plays since the last daily reset, which sets
 * the entry price, a saved high score per game, and the score of the game being played.
 * LoadMiniGames reads the saved data and clears the play counts once the stored day end has
 * passed, while SaveMiniGames gathers any number of save requests into one write on the next
 * frame. A session goes through OpenMiniGamePopup to pick currentMiniGame, RefreshMiniGameCost to
 * price it, PlayMiniGame to pay and reset the score state, CurrentMiniGameScore for score updates,
 * and FinalizeMiniGame to store the high score, pay bracket rewards and show the result. The
 * bracket and gauge methods read thresholds that PlayMiniGame loads, so they see zeros until a
 * game has started.
 */
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One shared instance, reached through Instance, holds all mini game state for the current park.
/// </summary>
public class MiniGamesManager 
{
    /// <summary>
    /// Built lazily by Instance and cleared by Dispose, so the next access after Dispose starts
    /// with an empty per-type dictionary and zeroed session fields.
    /// </summary>
    private static MiniGamesManager instance;

    public static MiniGamesManager Instance
    {
        get 
        {
            if (instance == null)
            {
                instance = new MiniGamesManager();
            }
            return instance; 
        }
    }

    /// <summary>
    /// The order the UI lists the games in, which differs from the enum order;
    /// OpenMiniGamePopupFromBubble opens its first entry.
    /// </summary>
    public MiniGameType[] MiniGameUIOrder
    {
        get
        {
            return miniGameUIOrder;
        }
    }

    public MiniGameType CurrentMiniGame
    {
        get
        {
            return currentMiniGame;
        }
        set
        {
            currentMiniGame = value;
        }
    }

    public bool IsMiniGameInProgress
    {
        get
        {
            return isMiniGameInProgress;
        }
        set
        {
            isMiniGameInProgress = value;
        }
    }

    /// <summary>
    /// The view that shows the running mini game's score; score changes are sent to it as an int.
    /// </summary>
    public int CurrentMiniGameScoreIdentifier
    {
        get { return (int)ViewEnum.MiniGameView; }
    }

    public int CurrentMiniGameCost
    {
        get
        {
            return currentMiniGameCost;
        }
    }

    public CurrencyTypeEnum CurrentMiniGameCurrency
    {
        get
        {
            return currentMiniGameCostCurrency;
        }
    }

    public int CurrentMiniGameScore
    {
        get
        {
            return currentMiniGameScore;
        }
        // Setting the score also recomputes the bracket and may dispatch ScoreBracketUpdated, so
        // it needs the thresholds PlayMiniGame loads; PlayMiniGame itself resets the backing field
        // directly so that no event fires.
        set
        {
            currentMiniGameScore = value;
            this.UpdateMiniGameBracket();
        }
    }

    public int CurrentMiniGameBracket
    {
        get
        {
            return currentMiniGameScoreBracket;
        }
    }

    /// <summary>
    /// Set from outside during play; FinalizeMiniGame uses it as the number of leading reward
    /// entries to pay out.
    /// </summary>
    public int CurrentWinningBracket
    {
        get
        {
            return currentMiniGameWinningBracket;
        }
        set
        {
            currentMiniGameWinningBracket = value;
        }
    }

    public Dictionary<MiniGameType, MiniGameData> MiniGameDataPerType
    {
        get
        {
            return miniGameDataPerType;
        }
    }

    /// <summary>
    /// Local time of the next daily reset of play counts, or null when no server time was available
    /// at load.
    /// </summary>
    public DateTime? DayEndsInTime
    {
        get
        {
            return dayEndsInTime;
        }
    }

    private const string Flat_WackAMole = "Flat_WackAMole";
    private const string Flat_HammerGame = "Flat_HammerGame";
    private const string Flat_JoystickArcade = "Flat_JoystickArcade";
    private const string Flat_FortuneTeller = "Flat_FortuneTeller";
    private const string Flat_WaterGun = "Flat_WaterGun";
    /// <summary>
    /// Each bracket fills one quarter of the score gauge, so these are the gauge levels where
    /// brackets 1, 2 and 3 begin.
    /// </summary>
    private const float filledGaugeFirstBracket = 0.25f;
    private const float filledGaugeSecondBracket = 0.5f;
    private const float filledGaugeThirdBracket = 0.75f;

    private MiniGameType[] miniGameUIOrder = new MiniGameType[] { MiniGameType.Arcade, MiniGameType.FortuneTeller, MiniGameType.Hammer, MiniGameType.WaterGun, MiniGameType.WhackAMole };
    private Dictionary<MiniGameType, MiniGameData> miniGameDataPerType = new Dictionary<MiniGameType, MiniGameData>();

    /// <summary>
    /// Saved as a string and restored by LoadMiniGames; once it is passed, the price iterations go
    /// back to zero.
    /// </summary>
    private DateTime? dayEndsInTime = null;

    private MiniGameType currentMiniGame;
    private int currentMiniGameCost;
    private CurrencyTypeEnum currentMiniGameCostCurrency;
    private int currentMiniGameScore;
    private int currentMiniGameScoreBracket;
    private int currentMiniGameWinningBracket;
    /// <summary>
    /// Holds the thresholds and time limit of the running game; it is a struct, so before the first
    /// PlayMiniGame every field is zero.
    /// </summary>
    private MiniGameScoreData currentMiniGameScoreData;
    /// <summary>
    /// The last bracket that raised a ScoreBracketUpdated event, used so the event fires only when
    /// the bracket changes.
    /// </summary>
    private int previousBracket;
    private bool isMiniGameInProgress;
    /// <summary>
    /// Set only by LoadMiniGames; SaveMiniGames closes the game with an error when it is called
    /// while this is still false.
    /// </summary>
    private bool isSaveLoaded;
    /// <summary>
    /// True while a LateSave coroutine is queued, so further save requests in the same frame do not
    /// queue another one.
    /// </summary>
    private bool needLateSave;
    private static readonly string popup__retry_connection_minigame__message = "popup__retry_connection_mini-game__message";
    /// <summary>
    /// One cached wait object that every polling pass in ShowScoreAndSendAnalytics reuses.
    /// </summary>
    private WaitForSeconds internetConnectionCheckWait = new WaitForSeconds(0.5f);
    /// <summary>
    /// The last value GetCostRefreshIn worked out.
    /// </summary>
    private TimeSpan? costRefreshIn;

    #region MiniGamesManager Intialization

    /// <summary>
    /// Only drops the shared reference; coroutines that are already running keep the old object.
    /// </summary>
    public void Dispose()
    {
        instance = null;
    }

    /// <summary>
    /// Outside the main park nothing is loaded, and IsSaveLoaded reports true there so callers
    /// waiting on it are not held up.
    /// </summary>
    public void Load()
    {
        if (SystemManager.IsPlayingMainPark())
        {
            LoadMiniGames();
        }
    }

    public bool IsSaveLoaded()
    {
        if (!SystemManager.IsPlayingMainPark())
        {
            return true;
        }

        return isSaveLoaded;
    }

    /// <summary>
    /// Loads or creates the save, works out whether a new day has begun, and rebuilds the per-type
    /// dictionary from the saved lists.
    /// </summary>
    private void LoadMiniGames()
    {
        // Set before anything else so that the SaveMiniGames call near the end is allowed.
        isSaveLoaded = true;
        MiniGamesSaveData miniGamesSaveData = SaveData<MiniGamesManager, MiniGamesSaveData>.LoadSaveData(false);

        if (miniGamesSaveData == null)
        {
            miniGamesSaveData = new MiniGamesSaveData();
            miniGamesSaveData.ForceSave();
        }
        this.dayEndsInTime = JsonUtilityX.String2DateTime(miniGamesSaveData.dayEndsInTime);

        bool needToRefreshIterations = false;
        DateTime? currentDateTime = TimeManager.Instance.GetDateTime();
        // A refresh happens when no day end was stored or when the stored one is earlier than the
        // current local time; if no time is available, the day end stays null and counts are still
        // reset. Example: stored end is midnight starting the 5th and local time is 09:00 on the
        // 5th, so counts go to zero and the new end becomes midnight starting the 6th.
        if (this.dayEndsInTime == null || (currentDateTime.HasValue && this.dayEndsInTime < currentDateTime.Value.ToLocalTime()))
        {
            this.dayEndsInTime = GetNewRefreshTime();
            needToRefreshIterations = true;
        }

        // Saved lists are indexed by position in Enum.GetValues, which follows the numeric enum
        // order, so reordering MiniGameType would assign saved values to other games.
        Array miniGameTypeArray = Enum.GetValues(typeof(MiniGameType));
        int miniGameIndex = 0;
        foreach (MiniGameType miniGameType in miniGameTypeArray)
        {
            MiniGameData miniGameData = new MiniGameData();
           
            // A game with no saved entry at this index, such as one added after the save was
            // written, starts at price iteration 0 and high score 0; scores is read at the same
            // index as priceIterations.
            if (miniGamesSaveData.priceIterations.Count > miniGameIndex)
            {
                // A day refresh clears only the play count, and high scores are kept.
                miniGameData.currentPriceIteration = needToRefreshIterations ? 0 : miniGamesSaveData.priceIterations[miniGameIndex];
                miniGameData.currentHighScore = miniGamesSaveData.scores[miniGameIndex];
            }
            if (!miniGameDataPerType.ContainsKey(miniGameType))
            {
                miniGameDataPerType.Add(miniGameType, miniGameData);
            }
            else
            {
                miniGameDataPerType[miniGameType] = miniGameData;
            }
            miniGameIndex++;
        }

        // The new day end and the cleared counts are written back straight away.
        if (needToRefreshIterations)
        {
            SaveMiniGames();
        }
    }

    /// <summary>
    /// Calls made in the same frame share one write, which runs a frame later and holds whatever
    /// state exists at that moment.
    /// </summary>
    public void SaveMiniGames()
    {
        if (!isSaveLoaded)
        {
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "MiniGamesManager:SaveAccount");
            return;
        }

        if (!needLateSave)
        {
            needLateSave = true;
            CoroutineRunner.RunCoroutine(LateSave());
        }
    }

    private IEnumerator LateSave()
    {
        // Waits one frame so that every change made in this frame is included in the single save.
        yield return null;

        if (needLateSave)
        {
            needLateSave = false;
            SaveData<MiniGamesManager, MiniGamesSaveData>.CreateSaveDataObject(this).Save();
        }
    }

    #endregion
    #region Mini Games Operation

    /// <summary>
    /// Maps a building identification name to a game; an unknown name leaves currentMiniGame as it
    /// was but the popup still opens.
    /// </summary>
    public void OpenMiniGamePopup(string identificationName)
    {
        switch (identificationName)
        {
            case Flat_WackAMole:
                {
                    currentMiniGame = MiniGameType.WhackAMole;
                    break;
                }
            case Flat_HammerGame:
                {
                    currentMiniGame = MiniGameType.Hammer;
                    break;
                }
            case Flat_JoystickArcade:
                {
                    currentMiniGame = MiniGameType.Arcade;
                    break;
                }
            case Flat_FortuneTeller:
                {
                    currentMiniGame = MiniGameType.FortuneTeller;
                    break;
                }
            case Flat_WaterGun:
                {
                    currentMiniGame = MiniGameType.WaterGun;
                    break;
                }
        }
        
        ViewManager.Instance.AddView((int)ViewEnum.MiniGamesPopupView);
    }

    /// <summary>
    /// Does nothing while a tutorial sequence runs; otherwise it opens the popup on the first game
    /// in UI order.
    /// </summary>
    public void OpenMiniGamePopupFromBubble()
    {
        if (!TutorialManager.Instance.IsInSequence)
        {
            currentMiniGame = miniGameUIOrder[0];
            ViewManager.Instance.AddView((int)ViewEnum.MiniGamesPopupView);
        }
    }

    /// <summary>
    /// Uses currentMiniGameCost and its currency as last set by RefreshMiniGameCost, so that method
    /// has to run for the current game first; returns false and changes nothing when the wallet
    /// cannot pay.
    /// </summary>
    public bool PlayMiniGame()
    {
        // A cost of zero, the first play of the day, skips the wallet call.
        if (currentMiniGameCost == 0 || Wallet.Instance.ConsumeCurrencyOfType(currentMiniGameCostCurrency, currentMiniGameCost))
        {
            SoundManager.Instance.AllowMultipleConcurrentSoundsPlaying = true;
            MiniGameData data;
            // MiniGameData is a struct, so the copy is changed and then written back into the
            // dictionary.
            if (miniGameDataPerType.TryGetValue(currentMiniGame, out data))
            {
                data.currentPriceIteration++;
                miniGameDataPerType[currentMiniGame] = data;
            }
            SaveMiniGames();
            // Backing fields are reset directly so no bracket event fires for the reset score.
            currentMiniGameScore = 0;
            previousBracket = 0;
            currentMiniGameScoreBracket = 0;
            currentMiniGameWinningBracket = 0;

            // Loads the thresholds for the chosen game; it has to come before any score is set
            // through CurrentMiniGameScore.
            currentMiniGameScoreData = SetMiniGameScoreData();
            AnalyticsWrapper.SendEvent(AnalyticsConstants.MiniGameLaunchedEventName, new Dictionary<string, object>()
            {
               {"miniGameLaunchedName", currentMiniGame.ToString()},
               {"miniGameLaunchedAmount", data.currentPriceIteration},
               {"miniGameLaunchedPlayerLevel", Account.Instance.PlayerLevel}
            });
            ViewManager.Instance.AddView((int)ViewEnum.MiniGameView);

            // Connection checks are held back during play, and FinalizeMiniGame resumes them.
            ConnectionManager.DelayCheckForInternetConnection();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only clears the flag and raises the stop event with no payload; score and rewards are
    /// handled by FinalizeMiniGame.
    /// </summary>
    public void StopMiniGame()
    {
        isMiniGameInProgress = false;
        EventSystem.Dispatch(MiniGamesEvents.OnMiniGameStopped, null);
    }

    /// <summary>
    /// Resumes the connection check held back in PlayMiniGame, stores a new high score, credits
    /// bracket rewards to the wallet at once, and leaves the result popup to a coroutine that waits
    /// for connectivity.
    /// </summary>
    public void FinalizeMiniGame()
    {
        ConnectionManager.ResumeDelayedCheckForInternetConnection(popup__retry_connection_minigame__message);
        MiniGameData data;
        int previousScore = 0;
        if (miniGameDataPerType.TryGetValue(currentMiniGame, out data))
        {
            previousScore = data.currentHighScore;
            if (currentMiniGameScore > previousScore)
            {
                data.currentHighScore = currentMiniGameScore;
                miniGameDataPerType[currentMiniGame] = data;
                SaveMiniGames();
                SocialPlatformsManager.Instance.PlayerBasicInfo.Save();
            }
        }

        // Holds the HUD ceremony until StartRewardCeremony or its coroutine sets it back to false.
        MainHUDView.ceremonyLock = true;
        Dictionary<CurrencyTypeEnum, int> rewardsWon = new Dictionary<CurrencyTypeEnum, int>();
        MiniGameRewardsData currentRewardData;
        List<MiniGameRewardsData> rewardDataList = MiniGamesDatabase.GetMiniGameRewardsData();
        // The winning bracket counts how many leading entries of the reward list are paid, summed
        // per currency. Example: entries coins 50, coins 100, gems 5 with winning bracket 2 give
        // coins 150.
        for (int i = 0, winningBracketCount = currentMiniGameWinningBracket; i < winningBracketCount; i++)
        {
            currentRewardData = rewardDataList[i];
            if (!rewardsWon.ContainsKey(currentRewardData.rewardType))
            {
                rewardsWon.Add(currentRewardData.rewardType, 0);
            }
            rewardsWon[currentRewardData.rewardType] += currentRewardData.rewardValue;
        }

        if (rewardsWon.Count > 0)
        {
            AddRewards(rewardsWon);
        }

        // Passes the play count of the finished game, or 0 when the type had no data.
        CoroutineRunner.RunCoroutine(ShowScoreAndSendAnalytics(previousScore, rewardsWon, data.currentPriceIteration));
    }

    /// <summary>
    /// Credits each currency total to the wallet.
    /// </summary>
    private void AddRewards(Dictionary<CurrencyTypeEnum, int> rewards)
    {
        foreach (KeyValuePair<CurrencyTypeEnum, int> reward in rewards)
        {
            Wallet.Instance.AddCurrencyOfType(reward.Key, (ulong)reward.Value, true);
        }
    }

    private IEnumerator ShowScoreAndSendAnalytics(int previousScore, Dictionary<CurrencyTypeEnum, int> rewards, int currentPriceIteration)
    {
        ViewManager viewManager = ViewManager.Instance;
        // Polls every half second until the last connection check succeeded and the connection
        // popup is closed, so the result does not show over it.
        while (!ConnectionManager.GetLastInternetConnectionCheckResult() || viewManager.IsActiveView((int)ViewEnum.ConnectionManagerPopupView))
        {
            yield return internetConnectionCheckWait;
        }
        // The score popup receives the previous high score and the rewards won.
        ViewManager.Instance.UpdateView((int)ViewEnum.MiniGameScorePopupView, new object[] { previousScore, rewards });

        AnalyticsWrapper.SendEvent(AnalyticsConstants.MiniGameDoneEventName, new Dictionary<string, object>()
        {
            { "miniGameDoneName",  currentMiniGame.ToString()},
            { "miniGameDoneAmount", currentPriceIteration},
            { "miniGameDoneBracket", CurrentWinningBracket},
            { "miniGameDoneScore", currentMiniGameScore},
            { "miniGameDonePlayerLevel", Account.Instance.PlayerLevel}
        });
    }

    /// <summary>
    /// Outside a tutorial sequence the rewards popup handles the ceremony; inside one the ceremony
    /// starts here and the HUD is given focus back.
    /// </summary>
    public void GiveMiniGameReward(Dictionary<CurrencyTypeEnum, int> rewardDict, Vector3 fxOriginPos)
    {
        if (!TutorialManager.Instance.IsInSequence)
        {
            ViewManager.Instance.AddView((int)ViewEnum.MiniGamesRewardsPopupView, rewardDict);
        }
        else
        {
            StartRewardCeremony(rewardDict, fxOriginPos);
            ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUDView).ViewGainedFocus();
        }
    }

    /// <summary>
    /// An empty reward set has nothing to animate, so the ceremony lock is released straight away.
    /// </summary>
    public void StartRewardCeremony(Dictionary<CurrencyTypeEnum, int> rewardDict, Vector3 fxOriginPos, Transform parent = null)
    {
        if (rewardDict.Count > 0)
        {
            CoroutineRunner.RunCoroutine(RewardCeremonyCoroutine(rewardDict, fxOriginPos, parent));
        }
        else
        {
            MainHUDView.ceremonyLock = false;
        }
    }

    /// <summary>
    /// If the HUD view is not found, no effect plays and ceremonyLock stays as it was.
    /// </summary>
    private IEnumerator RewardCeremonyCoroutine(Dictionary<CurrencyTypeEnum, int> rewardDict, Vector3 fxOriginPos, Transform parent)
    {
        // Waits for the end of the frame before looking up the HUD and playing effects.
        yield return new WaitForEndOfFrame();
        MainHUDView mainHUDViewInstance = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUDView);
        if (mainHUDViewInstance)
        {
            if (parent == null)
            {
                parent = mainHUDViewInstance.transform;
            }
            foreach (KeyValuePair<CurrencyTypeEnum, int> reward in rewardDict)
            {
                CelebrationManager.celebrationFXManager.PlayMiniGamesRewardVFX(reward.Key, fxOriginPos, parent);
                ulong currentBalance = Wallet.Instance.GetCurrencyOfType(reward.Key);
                // The wallet already holds the reward, so the HUD counter runs from the balance
                // before the reward to the current one. Example: balance 1200 with reward 200 runs
                // from 1000 to 1200.
                mainHUDViewInstance.StartRefreshLerpCurrencyOfType(reward.Key, currentBalance - (ulong)reward.Value, currentBalance, true);
            }
            MainHUDView.ceremonyLock = false;
        }
    }

    /// <summary>
    /// The first play since the daily reset is free; later plays cost startCost times increment to
    /// the power of iteration minus 1, capped at maxCost.
    /// </summary>
    public void RefreshMiniGameCost()
    {
        MiniGameData data = GetMiniGameDataPerType(currentMiniGame);

        // The currency is left as it was here, which is harmless because PlayMiniGame skips
        // payment when the cost is zero.
        if (data.currentPriceIteration == 0)
        {
            currentMiniGameCost = 0;
        }
        else
        {
            MiniGameCostData costData = MiniGamesDatabase.GetMiniGameCostData;
            // Example: startCost 10, increment 1.5 and iteration 3 give 10 times 2.25, which
            // rounds to 23.
            currentMiniGameCost = Mathf.RoundToInt(costData.startCost * Mathf.Pow(costData.increment, data.currentPriceIteration - 1));
            // Both a result above maxCost and a negative result are replaced by maxCost.
            if (currentMiniGameCost > costData.maxCost || currentMiniGameCost < 0)
            {
                currentMiniGameCost = costData.maxCost;
            }

            currentMiniGameCostCurrency = costData.currencyUsed;
        }
    }

    /// <summary>
    /// Returns the first flat ride in the current park whose identification name matches the game's
    /// building; a null ride list gives false with a null entity.
    /// </summary>
    public bool IsMiniGameInPark(MiniGameType miniGame, out ParkEntity parkEntity)
    {
        List<ParkEntity> flatRidesList = ParkManager.currentPark.GetAllFlatRides();

        if (flatRidesList != null)
        {
            string buildingIdentificationName = string.Empty;
            switch (miniGame)
            {
                case MiniGameType.WhackAMole:
                    {
                        buildingIdentificationName = Flat_WackAMole;
                        break;
                    }
                case MiniGameType.Hammer:
                    {
                        buildingIdentificationName = Flat_HammerGame;
                        break;
                    }
                case MiniGameType.Arcade:
                    {
                        buildingIdentificationName = Flat_JoystickArcade;
                        break;
                    }
                case MiniGameType.FortuneTeller:
                    {
                        buildingIdentificationName = Flat_FortuneTeller;
                        break;
                    }
                case MiniGameType.WaterGun:
                    {
                        buildingIdentificationName = Flat_WaterGun;
                        break;
                    }
            }
            
            foreach (ParkEntity flatRide in flatRidesList)
            {
                if (flatRide.parkEntityData.identificationName == buildingIdentificationName)
                {
                    parkEntity = flatRide;
                    return true;
                }
            }
        }

        parkEntity = null;
        return false;
    }

    /// <summary>
    /// True only when no game has a play counted since the last reset, including when the
    /// dictionary is empty.
    /// </summary>
    public bool CanPlayFreeMiniGame()
    {
        foreach (KeyValuePair<MiniGameType, MiniGameData> keyValuePair in MiniGameDataPerType)
        {
            if (keyValuePair.Value.currentPriceIteration > 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Any game without its own case, Arcade included, gets the arcade track; where the default
    /// label sits in the switch does not change which case matches.
    /// </summary>
    public AudioClip GetMiniGameBackgroundMusic()
    {
        switch (currentMiniGame)
        {
            case MiniGameType.WhackAMole:
                {
                    return SoundManager.Instance.SoundBank.WhackAMoleBGM;
                }
            case MiniGameType.Hammer:
                {
                    return SoundManager.Instance.SoundBank.HammerBGM;
                }
            default:
                return SoundManager.Instance.SoundBank.ArcadeBGM;
            case MiniGameType.FortuneTeller:
                {
                    return SoundManager.Instance.SoundBank.FortuneTellerBGM;
                }
            case MiniGameType.WaterGun:
                {
                    return SoundManager.Instance.SoundBank.WaterGunBGM;
                }
        }
    }

    /// <summary>
    /// Looks up the card for the current game's building and returns its image, or null when no
    /// card has that name.
    /// </summary>
    public Sprite GetMiniGameBuildingSprite()
    {
        string buildingIdentificationName = string.Empty;
        switch (currentMiniGame)
        {
            case MiniGameType.WhackAMole:
                {
                    buildingIdentificationName = Flat_WackAMole;
                    break;
                }
            case MiniGameType.Hammer:
                {
                    buildingIdentificationName = Flat_HammerGame;
                    break;
                }
            case MiniGameType.Arcade:
                {
                    buildingIdentificationName = Flat_JoystickArcade;
                    break;
                }
            case MiniGameType.FortuneTeller:
                {
                    buildingIdentificationName = Flat_FortuneTeller;
                    break;
                }
            case MiniGameType.WaterGun:
                {
                    buildingIdentificationName = Flat_WaterGun;
                    break;
                }
        }

        BaseCardData baseCardData = CardDatabase.GetCardByIdentificationName(buildingIdentificationName);
        if (baseCardData != null)
        {
            return baseCardData.GetImage();
        }
        return null;
    }

    public BaseCardData GetMiniGameBaseCardData()
    {
        string buildingIdentificationName = string.Empty;
        switch (currentMiniGame)
        {
            case MiniGameType.WhackAMole:
                {
                    buildingIdentificationName = Flat_WackAMole;
                    break;
                }
            case MiniGameType.Hammer:
                {
                    buildingIdentificationName = Flat_HammerGame;
                    break;
                }
            case MiniGameType.Arcade:
                {
                    buildingIdentificationName = Flat_JoystickArcade;
                    break;
                }
            case MiniGameType.FortuneTeller:
                {
                    buildingIdentificationName = Flat_FortuneTeller;
                    break;
                }
            case MiniGameType.WaterGun:
                {
                    buildingIdentificationName = Flat_WaterGun;
                    break;
                }
        }

        BaseCardData baseCardData = CardDatabase.GetCardByIdentificationName(buildingIdentificationName);
        return baseCardData;
    }

    /// <summary>
    /// A type missing from the dictionary gives a zeroed MiniGameData, meaning a free price and a
    /// high score of 0.
    /// </summary>
    public MiniGameData GetMiniGameDataPerType(MiniGameType type)
    {
        MiniGameData miniGameData;
        miniGameDataPerType.TryGetValue(type, out miniGameData);
        return miniGameData;
    }

    /// <summary>
    /// Time left until the next local midnight, such as 1 hour 30 minutes at 22:30, cached in
    /// costRefreshIn; null when the current time is unknown.
    /// </summary>
    public TimeSpan? GetCostRefreshIn()
    {
        DateTime? currentTime = TimeManager.Instance.GetDateTime();

        if (currentTime != null)
        {
            DateTime endDay = currentTime.Value.ToLocalTime().Date.AddDays(1);
            TimeSpan refreshInRight = endDay - currentTime.Value.ToLocalTime();

            if (refreshInRight.TotalMinutes >= 0)
            {
                costRefreshIn = refreshInRight;
            }
            else
            {
                costRefreshIn = null;
            }

            return costRefreshIn;
        }
        return null;
    }

    /// <summary>
    /// Both read currentMiniGameScoreData, so they return 0 before the first PlayMiniGame.
    /// </summary>
    public int GetMiniGameTime()
    {
        return currentMiniGameScoreData.timeAllowed;
    }

    /// <summary>
    /// The fourth threshold is the score that fills the gauge completely.
    /// </summary>
    public int GetMiniGameMaxScore()
    {
        return currentMiniGameScoreData.fourthBracket;
    }

    #endregion
    #region Utilities

    /// <summary>
    /// Within the current bracket, the score's share of that bracket's span maps into its quarter
    /// of the gauge. Example: thresholds 100, 200, 400, 800 and score 300 in bracket 2 give 100
    /// times 0.25 divided by 200, plus 0.5, which is 0.625.
    /// </summary>
    public float GetScoreFillAmount()
    {
        float fillAmount = 0.0f;
        if (currentMiniGameScoreBracket == 0)
        {
            fillAmount = (currentMiniGameScore * filledGaugeFirstBracket) / currentMiniGameScoreData.firstBracket;
        }
        else if (currentMiniGameScoreBracket == 1)
        {
            fillAmount = ((currentMiniGameScore - currentMiniGameScoreData.firstBracket) * filledGaugeFirstBracket) / (currentMiniGameScoreData.secondBracket - currentMiniGameScoreData.firstBracket) + filledGaugeFirstBracket;
        }
        else if (currentMiniGameScoreBracket == 2)
        {
            fillAmount = ((currentMiniGameScore - currentMiniGameScoreData.secondBracket) * filledGaugeFirstBracket) / (currentMiniGameScoreData.thirdBracket - currentMiniGameScoreData.secondBracket) + filledGaugeSecondBracket;
        }
        else if (currentMiniGameScoreBracket == 3)
        {
            fillAmount = ((currentMiniGameScore - currentMiniGameScoreData.thirdBracket) * filledGaugeFirstBracket) / (currentMiniGameScoreData.fourthBracket - currentMiniGameScoreData.thirdBracket) + filledGaugeThirdBracket;
        }

        return fillAmount;
    }

    /// <summary>
    /// Each threshold belongs to the lower bracket here: with a first threshold of 100, a score of
    /// 100 gives 0 and 101 gives 1. Scores above the third threshold give 3.
    /// </summary>
    public int GetMiniGameBracket(int score)
    {
        if (score <= currentMiniGameScoreData.firstBracket)
        {
            return 0;
        }
        if (score <= currentMiniGameScoreData.secondBracket)
        {
            return 1;
        }
        if (score <= currentMiniGameScoreData.thirdBracket)
        {
            return 2;
        }
        return 3;
    }

    /// <summary>
    /// Same gauge math as GetScoreFillAmount but for any bracket and score given; a bracket outside
    /// 0 to 3 gives 0, and in bracket 3 a score above the fourth threshold gives more than 1.
    /// </summary>
    public float GetFillAmountPercentage(int bracket, int score)
    {
        float fillAmount = 0.0f;

        if (bracket == 0)
        {
            fillAmount = (score * filledGaugeFirstBracket) / currentMiniGameScoreData.firstBracket;
        }
        else if (bracket == 1)
        {
            fillAmount = ((score - currentMiniGameScoreData.firstBracket) * filledGaugeFirstBracket) / (currentMiniGameScoreData.secondBracket - currentMiniGameScoreData.firstBracket) + filledGaugeFirstBracket;
        }
        else if (bracket == 2)
        {
            fillAmount = ((score - currentMiniGameScoreData.secondBracket) * filledGaugeFirstBracket) / (currentMiniGameScoreData.thirdBracket - currentMiniGameScoreData.secondBracket) + filledGaugeSecondBracket;
        }
        else if (bracket == 3)
        {
            fillAmount = ((score - currentMiniGameScoreData.thirdBracket) * filledGaugeFirstBracket) / (currentMiniGameScoreData.fourthBracket - currentMiniGameScoreData.thirdBracket) + filledGaugeThirdBracket;
        }

        return fillAmount;
    }

    /// <summary>
    /// Next local midnight after the current time, or null when the time is unknown.
    /// </summary>
    private DateTime? GetNewRefreshTime()
    {
        DateTime? currentTime = TimeManager.Instance.GetDateTime();

        if (currentTime != null)
        {
            DateTime endDay = currentTime.Value.ToLocalTime().Date.AddDays(1);
            DateTime refreshNewTimer = endDay;
            return refreshNewTimer;
        }
        return null;
    }

    /// <summary>
    /// Here a score equal to a threshold already counts as the higher bracket: with a first
    /// threshold of 100, a score of 100 gives bracket 1. There is no bracket above 3.
    /// </summary>
    private void UpdateMiniGameBracket()
    {

        if (currentMiniGameScore < currentMiniGameScoreData.firstBracket)
        {
            currentMiniGameScoreBracket = 0;
        }
        else if (currentMiniGameScore < currentMiniGameScoreData.secondBracket)
        {
            currentMiniGameScoreBracket = 1;
        }
        else if (currentMiniGameScore < currentMiniGameScoreData.thirdBracket)
        {
            currentMiniGameScoreBracket = 2;
        }
        else
        {
            currentMiniGameScoreBracket = 3;
        }

        //If the bracket is different from the previous one we send the events
        if (previousBracket != currentMiniGameScoreBracket)
        {
            previousBracket = currentMiniGameScoreBracket;
            EventSystem.Dispatch(MiniGamesEvents.ScoreBracketUpdated, null);
        }
    }

    /// <summary>
    /// Copies four thresholds and the time limit from the database entry of the current game; each
    /// scoreBracket array is read at indexes 0 to 3, and the gauge math expects the values to rise.
    /// </summary>
    private MiniGameScoreData SetMiniGameScoreData()
    {
        MiniGameScoreData miniGameScoreData = new MiniGameScoreData();

        switch (currentMiniGame)
        {
            case MiniGameType.WhackAMole:
                {
                    miniGameScoreData.firstBracket = MiniGamesDatabase.GetWhackAMoleGameplayData.scoreBracket[0];
                    miniGameScoreData.secondBracket = MiniGamesDatabase.GetWhackAMoleGameplayData.scoreBracket[1];
                    miniGameScoreData.thirdBracket = MiniGamesDatabase.GetWhackAMoleGameplayData.scoreBracket[2];
                    miniGameScoreData.fourthBracket = MiniGamesDatabase.GetWhackAMoleGameplayData.scoreBracket[3];
                    miniGameScoreData.timeAllowed = MiniGamesDatabase.GetWhackAMoleGameplayData.timeAllowed;
                    break;
                }
            case MiniGameType.Hammer:
                {
                    miniGameScoreData.firstBracket = MiniGamesDatabase.GetHammerGameplayData.scoreBracket[0];
                    miniGameScoreData.secondBracket = MiniGamesDatabase.GetHammerGameplayData.scoreBracket[1];
                    miniGameScoreData.thirdBracket = MiniGamesDatabase.GetHammerGameplayData.scoreBracket[2];
                    miniGameScoreData.fourthBracket = MiniGamesDatabase.GetHammerGameplayData.scoreBracket[3];
                    miniGameScoreData.timeAllowed = MiniGamesDatabase.GetHammerGameplayData.timeAllowed;
                    break;
                }
            case MiniGameType.Arcade:
                {
                    miniGameScoreData.firstBracket = MiniGamesDatabase.GetArcadeGameplayData.scoreBracket[0];
                    miniGameScoreData.secondBracket = MiniGamesDatabase.GetArcadeGameplayData.scoreBracket[1];
                    miniGameScoreData.thirdBracket = MiniGamesDatabase.GetArcadeGameplayData.scoreBracket[2];
                    miniGameScoreData.fourthBracket = MiniGamesDatabase.GetArcadeGameplayData.scoreBracket[3];
                    miniGameScoreData.timeAllowed = MiniGamesDatabase.GetArcadeGameplayData.timeAllowed;
                    break;
                }
            case MiniGameType.WaterGun:
                {
                    miniGameScoreData.firstBracket = MiniGamesDatabase.GetWaterGunGameplayData.scoreBracket[0];
                    miniGameScoreData.secondBracket = MiniGamesDatabase.GetWaterGunGameplayData.scoreBracket[1];
                    miniGameScoreData.thirdBracket = MiniGamesDatabase.GetWaterGunGameplayData.scoreBracket[2];
                    miniGameScoreData.fourthBracket = MiniGamesDatabase.GetWaterGunGameplayData.scoreBracket[3];
                    miniGameScoreData.timeAllowed = MiniGamesDatabase.GetWaterGunGameplayData.timeAllowed;
                    break;
                }
            case MiniGameType.FortuneTeller:
                {
                    miniGameScoreData.firstBracket = MiniGamesDatabase.GetFortuneTellerGameplayData.scoreBracket[0];
                    miniGameScoreData.secondBracket = MiniGamesDatabase.GetFortuneTellerGameplayData.scoreBracket[1];
                    miniGameScoreData.thirdBracket = MiniGamesDatabase.GetFortuneTellerGameplayData.scoreBracket[2];
                    miniGameScoreData.fourthBracket = MiniGamesDatabase.GetFortuneTellerGameplayData.scoreBracket[3];
                    miniGameScoreData.timeAllowed = MiniGamesDatabase.GetFortuneTellerGameplayData.timeAllowed;
                    break;
                }
        }
        return miniGameScoreData;
    }

    #endregion
    #region Structs and Enums

    /// <summary>
    /// The declared order sets the index of each game's entries in the save lists.
    /// </summary>
    public enum MiniGameType
    {
        WhackAMole,
        Hammer,
        Arcade,
        FortuneTeller,
        WaterGun,
    }

    /// <summary>
    /// A value type: code that changes an entry taken from the dictionary has to store it back, as
    /// PlayMiniGame and FinalizeMiniGame do.
    /// </summary>
    public struct MiniGameData
    {
        public int currentPriceIteration;
        public int currentHighScore;
    }

    /// <summary>
    /// Thresholds in rising order that split a score into four brackets, plus the time limit read
    /// by GetMiniGameTime.
    /// </summary>
    private struct MiniGameScoreData
    {
        public int firstBracket;
        public int secondBracket;
        public int thirdBracket;
        public int fourthBracket;
        public int timeAllowed;
    }

    #endregion
}
