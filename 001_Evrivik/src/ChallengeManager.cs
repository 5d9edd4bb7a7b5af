/*
 * Runs a weekly coaster-building challenge. It loads challenge rows and parameters from the game
 * database and picks the next challenge from the player level, a week rotation and a count of
 * failed weeks. Each challenge ends at a configured weekday and hour, and the code checks the
 * player's coaster against every limit the challenge sets. Initialize loads the data and the saved
 * state, then starts a loop that calls RefreshChallenge every 60 seconds; that call generates a
 * new challenge once the current one is missing or has expired. TestCoaster calls ValidGoal, which
 * fills the current* measurements and Is*Valid flags and moves the state toward Resolved;
 * ClaimRewards then pays out through a coroutine while the HUD ceremony locks are held. State
 * changes are saved through a save deferred by one frame, and listeners are told through
 * OnTrigger.
 */
using UnityEngine;
using Copper.Utils;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.DeLorean;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Cardulum;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChallengeManager
{
    /// <summary>
    /// Localization keys for the two push notifications. GenerateChallenge uses their string hashes
    /// below as notification ids, so it can cancel a scheduled note before scheduling its
    /// replacement.
    /// </summary>
    private static readonly string CHALLENGE_START = "pushnotes__challenge_started";
    private static readonly string CHALLENGE_ENDING = "pushnotes__challenge_ending";
    /// <summary>
    /// Computed once per run from the keys above and used both to cancel and to schedule, so the
    /// cancel targets the note that the same run scheduled.
    /// </summary>
    private static readonly int CHALLENGE_START_HASH = CHALLENGE_START.GetHashCode();
    private static readonly int CHALLENGE_ENDING_HASH = CHALLENGE_ENDING.GetHashCode();

    #region Data
    [NonSerialized]
    public static List<ChallengeTable> challengeDatabase = null;

    [NonSerialized]
    public static ChallengeParameters challengeParameters = null;

    #endregion

    #region Enums
    /// <summary>
    /// The order of the values matters. GenerateChallenge counts any state at or after Resolved as
    /// a success. LoadChallenge casts the saved int straight back to this enum, so reordering or
    /// inserting values would change the meaning of existing saves.
    /// </summary>
    public enum ChallengeState
    {
        None,
        New,
        InProgress,
        Resolved,
        Claimed,
        Closed
    }

    /// <summary>
    /// Commands sent to OnTrigger listeners; RefreshUI is the only one raised in this class.
    /// </summary>
    public enum ChallengeViewCommand
    {
        RefreshUI
    }
    #endregion

    #region Public fields
    /// <summary>
    /// Asset name of the active ChallengeTable row. It is saved, and GetCurrentChallenge resolves
    /// it back to a row.
    /// </summary>
    private string currentChallengeId;
    /// <summary>
    /// Asset name of the challenge that was current before the last generation, used for the
    /// analytics flag that says whether the previous challenge was a tutorial.
    /// </summary>
    private string previousChallengeId;
    /// <summary>
    /// Asset name of the last tutorial challenge picked. GetNextChallenge continues the tutorial
    /// week rotation from its week.
    /// </summary>
    private string previousTutoChallengeId;
    /// <summary>
    /// Asset name of the last regular challenge picked. It lets the regular rotation continue from
    /// where it stopped, even when tutorial challenges came in between.
    /// </summary>
    private string previousRegularChallengeId;
    /// <summary>
    /// Counts regular challenges that ended without being resolved. It returns to 0 only after a
    /// success. Once it reaches 3, GenerateChallenge asks for tutorial challenges until one is
    /// resolved.
    /// </summary>
    private int failedRegularChallenge;
    /// <summary>
    /// Local time at which the current challenge expires. It is null after Reset or when no end
    /// could be computed, and in that case GetDelta returns null and the challenge counts as
    /// expired.
    /// </summary>
    private DateTime? currentChallengeEnding;
    /// <summary>
    /// Saved together with the ids. TestCoaster, GiveReward, SetInProgress and GenerateChallenge
    /// move it forward, and Reset sets it back to None.
    /// </summary>
    private ChallengeState currentChallengeState;

    public string CurrentChallengeId { get { return currentChallengeId; } }
    public string PreviousChallengeId { get { return previousChallengeId; } }
    public string PreviousTutoChallengeId { get { return previousTutoChallengeId; } }
    public string PreviousRegularChallengeId { get { return previousRegularChallengeId;  } }
    public int FailedRegularChallenge { get { return failedRegularChallenge; } }
    public DateTime? CurrentChallengeEnding { get { return currentChallengeEnding; } }
    public ChallengeState CurrentChallengeState { get { return currentChallengeState; } }

    /// <summary>
    /// Set by TestCoaster when the coaster type passes and the track is closed within its maximum
    /// length. EditCoaster and Reset clear it.
    /// </summary>
    public bool isVerified = false;
    /// <summary>
    /// The current* fields hold the values that the last ValidGoal measured on the coaster. A check
    /// run without a coaster brick writes 0 or false. When the coaster type fails, the other checks
    /// do not run, so these fields keep their values from an earlier test.
    /// </summary>
    public CoasterTypeEnum currentCoasterType = CoasterTypeEnum.None;
    public int currentInversionCount = 0;
    public int currentDropCount = 0;
    public float currentAirTimeCount = 0f;
    public float currentMinSpeed = 0f;
    public float currentMaxSpeed = 0f;
    public float currentAverageSpeed = 0f;
    public float currentMinHeight = 0f;
    public float currentMaxHeight = 0f;
    public float currentAverageHeight = 0f;
    public float currentMinBank = 0f;
    public float currentMaxBank = 0f;
    public float currentAverageBank = 0f;
    public float currentLength = 0f;
    public float currentDuration = 0f;
    /// <summary>
    /// Read from the brick's Excitement, Intensity and Nausea values by ValidMinE/MaxE,
    /// ValidMinI/MaxI and ValidMinN/MaxN.
    /// </summary>
    public int currentE = 0;
    public int currentI = 0;
    public int currentN = 0;
    public int currentCapacity = 0;
    public int currentInsertCount = 0;
    public bool currentStationModifier = false;
    public bool currentTrainModifier = false;
    /// <summary>
    /// One count per required-special slot, indexed like requiredSpecialId. Only
    /// ValidRequiredSpecialAmount writes it, and only for a slot that has both an id and a non-zero
    /// amount while a coaster brick exists. Other slots keep their old count.
    /// </summary>
    public int[] currentRequiredSpecialAmount = new int[3];

    /// <summary>
    /// Ends true only when every check passes. ValidGoal sets it to true once the coaster type
    /// passes, and every later check that fails sets it back to false.
    /// </summary>
    public bool IsGoalValid = false;
    /// <summary>
    /// True only when the coaster's spline is closed and its length, rounded up, is within the
    /// brick's MaxLength (see ValidIsOpen).
    /// </summary>
    public bool IsOpen = false;
    public bool IsCoasterTypeValid = false;
    public bool IsMinInversionCountValid = false;
    public bool IsMaxInversionCountValid = false;
    public bool IsMinDropCountValid = false;
    public bool IsMaxDropCountValid = false;
    public bool IsMinAirTimeCountValid = false;
    public bool IsMaxAirTimeCountValid = false;
    public bool IsMinSpeedValid = false;
    public bool IsMaxSpeedValid = false;
    public bool IsMinAverageSpeedValid = false;
    public bool IsMaxAverageSpeedValid = false;
    public bool IsMinHeightValid = false;
    public bool IsMaxHeightValid = false;
    public bool IsMinAverageHeightValid = false;
    public bool IsMaxAverageHeightValid = false;
    public bool IsMinBankValid = false;
    public bool IsMaxBankValid = false;
    public bool IsMinAverageBankValid = false;
    public bool IsMaxAverageBankValid = false;
    public bool IsMinLengthValid = false;
    public bool IsMaxLengthValid = false;
    public bool IsMinDurationValid = false;
    public bool IsMaxDurationValid = false;
    public bool IsMinEValid = false;
    public bool IsMaxEValid = false;
    public bool IsMinIValid = false;
    public bool IsMaxIValid = false;
    public bool IsMinNValid = false;
    public bool IsMaxNValid = false;
    public bool IsMinCapacityValid = false;
    public bool IsMaxCapacityValid = false;
    public bool IsMinInsertCountValid = false;
    public bool IsMaxInsertCountValid = false;
    public bool IsStationModifierValid = false;
    public bool IsTrainModifierValid = false;
    /// <summary>
    /// The three slots line up with indices 0 to 2 of the challenge's requiredSpecialId and
    /// requiredSpecialAmount arrays.
    /// </summary>
    public bool[] IsRequiredSpecialIdValid = new bool[3];
    public bool[] IsRequiredSpecialAmountValid = new bool[3];
    #endregion

    #region Singleton 
    /// <summary>
    /// Created on first access to Instance; the private constructor keeps other code from building
    /// a second one.
    /// </summary>
    private static ChallengeManager instance;
    ChallengeManager() { }
    #endregion

    #region Singleton
    /// <summary>
    /// Dispose sets instance back to null, so the next access builds a new object with default
    /// fields, and that object needs Initialize and LoadChallenge again.
    /// </summary>
    public static ChallengeManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ChallengeManager();
            }
            return instance;
        }
    }
    #endregion

    #region Dispose
    /// <summary>
    /// Clears the singleton and stops the refresh loop. This object's own fields are left as they
    /// are, so code still holding a reference to it sees stale data.
    /// </summary>
    public void Dispose()
    {
        instance = null;
        if (updateCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(updateCoroutine);
            updateCoroutine = null;
        }
    }
    #endregion

    #region Coroutine
    /// <summary>
    /// Non-null while the refresh loop runs. Initialize checks it so a second call does not start a
    /// second loop.
    /// </summary>
    IEnumerator updateCoroutine = null;
    #endregion

    #region Initialization
    /// <summary>
    /// Does nothing while visiting a friend's park. There, no database is loaded, no save is read
    /// and no refresh loop starts, so the challenge state of the main park is left alone.
    /// </summary>
    public void Initialize()
    {
        if (!SystemManager.IsVisitingFriendPark())
        {
            LoadDatabase();
            LoadChallenge();

            if (updateCoroutine == null)
            {
                updateCoroutine = Update();
                CoroutineRunner.RunCoroutine(updateCoroutine);
            }
        }
    }

    /// <summary>
    /// Refresh loop. While saving is not allowed it checks again each frame without refreshing.
    /// Otherwise it refreshes and then waits 60 seconds on one reused WaitForSeconds instance.
    /// </summary>
    IEnumerator Update()
    {
        //Wait X Seconds before updating next event
        WaitForSeconds waitForSecondsInstance = new WaitForSeconds(60);

        while (Application.isPlaying)
        {
            if (!SaveManager.isAllowedToSave)
            {
                yield return null;
            }
            else
            {
                RefreshChallenge();
                yield return waitForSecondsInstance;
            }
        }

        // Reached when Application.isPlaying turns false. Clearing the handle lets a later
        // Initialize start a new loop.
        updateCoroutine = null;
    }

    #endregion

    /// <summary>
    /// Set by LoadChallenge. A SaveChallenge call made before any load asks SystemManager to close
    /// the game with a localized error message.
    /// </summary>
    private bool isLoaded = false;
    /// <summary>
    /// True while a LateSave is pending, so many SaveChallenge calls within one frame lead to a
    /// single write.
    /// </summary>
    private bool needLateSave = false;

    /// <summary>
    /// Schedules one deferred save. For example, GiveReward calls SaveChallenge, and a later call
    /// in the same frame only finds the flag already set; both changes go into the one write
    /// LateSave makes on the next frame.
    /// </summary>
    public void SaveChallenge()
    {
        if (!isLoaded)
        {
            //Force close app
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "ChallengeManager:Save");
        }

        if (!needLateSave)
        {
            needLateSave = true;
            CoroutineRunner.RunCoroutine(LateSave());
        }
    }

    /// <summary>
    /// Waits one frame so that every change made in the current frame is included in the snapshot,
    /// then clears the flag before writing so a save requested afterwards schedules a new write.
    /// </summary>
    IEnumerator LateSave()
    {
        yield return null;

        if (needLateSave)
        {
            needLateSave = false;
            SaveData<ChallengeManager, ChallengeSaveData>.CreateSaveDataObject(this).Save();
        }
    }

    /// <summary>
    /// Marks the manager as loaded even when no save exists. In that case the fields keep their
    /// defaults (null ids, state None), which RefreshChallenge treats as having no current
    /// challenge, so it generates one.
    /// </summary>
    public void LoadChallenge()
    {
        isLoaded = true;
        ChallengeSaveData saveData = SaveData<ChallengeManager, ChallengeSaveData>.LoadSaveData(false);

        if (saveData != null)
        {
            currentChallengeId = saveData.currentChallengeId;
            previousChallengeId = saveData.previousChallengeId;
            previousTutoChallengeId = saveData.previousTutoChallengeId;
            previousRegularChallengeId = saveData.previousRegularChallengeId;
            failedRegularChallenge = saveData.failedRegularChallenge;
            // The end time is stored as a string and converted back here with
            // JsonUtilityX.String2DateTime.
            currentChallengeEnding = JsonUtilityX.String2DateTime(saveData.currentChallengeEnding);
            // Stored as an int; see the note on ChallengeState about keeping the order.
            currentChallengeState = (ChallengeState)saveData.currentChallengeState;
        }
    }

    /// <summary>
    /// Static, so it fills the shared tables for every user of this class. Both tables are read for
    /// the main park.
    /// </summary>
    public static void LoadDatabase()
    {
        challengeDatabase = GameDataManager.GetListFromDatabase<ChallengeTable>("ChallengeTable", true, GameStatus.MainPark);
        challengeParameters = GameDataManager.GetInstanceFromDatabase<ChallengeParameters>("ChallengeParameters", GameStatus.MainPark);
    }

    /// <summary>
    /// Cache for GetLevelMin, where -1 means not yet computed. Once set it is never computed again,
    /// even if LoadDatabase runs later.
    /// </summary>
    private int levelMin = -1;
    /// <summary>
    /// Returns the smallest non-zero pLevelMin over all rows, or 100 when no row has one or the
    /// database is still null. For example, rows with 0, 5 and 3 give 3. The result is cached, so a
    /// first call made before the database loads keeps 100.
    /// </summary>
    public int GetLevelMin()
    {
        if (levelMin == -1)
        {
            levelMin = 100;

            if (challengeDatabase != null)
            {
                for (int i = 0, cgi = challengeDatabase.Count; i < cgi; i++)
                {
                    ChallengeTable table = challengeDatabase[i] as ChallengeTable;

                    int pLevelMin = table.pLevelMin;

                    if (pLevelMin != 0)
                    {
                        if (pLevelMin < levelMin)
                        {
                            levelMin = pLevelMin;
                        }
                    }
                }
            }
        }

        return levelMin;
    }

    /// <summary>
    /// Linear search by asset name. It returns null for a null or empty name, a missing database or
    /// an unknown name. When two rows share a name, the first one wins.
    /// </summary>
    public static ChallengeTable GetChallengeByAssetName(string assetName)
    {
        if (assetName != null && assetName != string.Empty)
        {
            if (challengeDatabase != null)
            {
                for (int i = 0, cgi = challengeDatabase.Count; i < cgi; i++)
                {
                    ChallengeTable source = challengeDatabase[i] as ChallengeTable;

                    if (source != null && source.assetName == assetName)
                    {
                        return source;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the highest week among rows of the requested kind (tutorial or regular) whose level
    /// range includes the player's level; a bound of 0 means that side has no limit. For example,
    /// eligible weeks 1, 2 and 4 give 4. The result is never below 1, so the modulo in
    /// GetNextChallenge never divides by zero.
    /// </summary>
    private int GetWeekMax(bool needTuto)
    {
        int weekMax = 1;

        if (challengeDatabase != null)
        {
            int level = Account.Instance.PlayerLevel;

            for (int i = 0, cgi = challengeDatabase.Count; i < cgi; i++)
            {
                ChallengeTable table = challengeDatabase[i] as ChallengeTable;

                // Keeps only rows whose tuto flag equals needTuto.
                if ((needTuto && table.tuto) || (!needTuto && !table.tuto))
                {
                    if (table.pLevelMin == 0 || table.pLevelMin <= level)
                    {
                        if (table.pLevelMax == 0 || table.pLevelMax >= level)
                        {
                            int week = challengeDatabase[i].week;

                            if (week > weekMax)
                            {
                                weekMax = week;
                            }
                        }
                    }
                }
            }
        }

        return weekMax;
    }

    /// <summary>
    /// Challenges stay locked while the player is below GetLevelMin. With no level limits in the
    /// table, that value is 100, so players below level 100 stay locked.
    /// </summary>
    public bool IsLocked()
    {
        if (levelMin == -1)
        {
            levelMin = GetLevelMin();
        }

        return Account.Instance.PlayerLevel < levelMin;
    }

    /// <summary>
    /// Cache of the row for currentChallengeId. It is looked up again whenever the id changes. When
    /// the lookup returns null, it is looked up again on every call.
    /// </summary>
    private string bufferedChallengeId;
    private ChallengeTable bufferedChallenge;
    public ChallengeTable GetCurrentChallenge()
    {
        if (bufferedChallengeId == null || bufferedChallenge == null || bufferedChallengeId != currentChallengeId)
        {
            bufferedChallengeId = currentChallengeId;
            bufferedChallenge = GetChallengeByAssetName(currentChallengeId);
        }

        return bufferedChallenge;
    }

    /// <summary>
    /// Picks the next challenge of the requested kind. Returns null when challenges are locked, the
    /// database is missing, the player level is 0 or less, or no row matches.
    /// </summary>
    private ChallengeTable GetNextChallenge(bool needTuto)
    {
        if (challengeDatabase != null && !IsLocked())
        {
            int level = Account.Instance.PlayerLevel;

            int weekMax = GetWeekMax(needTuto);
            // The starting week defaults to 1 when no earlier challenge of this kind can be found.
            int currentWeek = 1;
            ChallengeTable previousChallenge = GetCurrentChallenge();

            if (needTuto)
            {
                ChallengeTable previousTutoChallenge = GetChallengeByAssetName(previousTutoChallengeId);

                if (previousTutoChallenge != null)
                {
                    // Moves to the week after the previous tutorial challenge and wraps around
                    // weekMax. With weekMax 4, week 2 gives 3 and week 4 gives 4 % 4 + 1 = 1.
                    currentWeek = (previousTutoChallenge.week % weekMax) + 1;
                }
            }
            else if (previousChallenge != null)
            {
                // When the current challenge is a tutorial, the regular rotation continues from
                // the last regular challenge, not from the tutorial's week.
                if (previousChallenge.tuto)
                {
                    ChallengeTable previousRegularChallenge = GetChallengeByAssetName(previousRegularChallengeId);
                    if (previousRegularChallenge != null)
                    {
                        currentWeek = (previousRegularChallenge.week % weekMax) + 1;
                    }                    
                }
                else
                {
                    currentWeek = (previousChallenge.week % weekMax) + 1;
                }
            }

           
            // Searches level by level, counting down from the player's level to 1, so rows open at
            // the current level are tried first and rows open only at lower levels come later.
            // weekMax stays the value computed for the real level. With level 7, weekMax 3 and
            // currentWeek 2, it checks weeks 2, 3 and 1 at level 7, then weeks 2, 3 and 1 at level
            // 6, and so on.
            int count = level;
            for (; count > 0; count--)
            {
                for (int cwi = 0; cwi < weekMax; cwi++)
                {
                    for (int i = 0, cgi = challengeDatabase.Count; i < cgi; i++)
                    {
                        ChallengeTable source = challengeDatabase[i] as ChallengeTable;

                        if ((needTuto && source.tuto) || (!needTuto && !source.tuto))
                        {
                            if (source.week == currentWeek)
                            {
                                if (source.pLevelMin == 0 || source.pLevelMin <= count)
                                {
                                    if (source.pLevelMax == 0 || source.pLevelMax >= count)
                                    {
                                        // Skips the current challenge so the same one never comes
                                        // twice in a row. When that is the only match, the search
                                        // moves on to lower levels and may end with null.
                                        if (previousChallenge == null || source.assetName != previousChallenge.assetName)
                                        {
                                            return source;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Advances to the next week with wrap-around. After weekMax steps it is back
                    // at the starting week, so each level pass begins from the same week.
                    currentWeek = (currentWeek % weekMax) + 1;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Called when the coaster is edited. It drops the verified mark and refreshes listeners. If
    /// the building view shows a coaster of the challenge's type (or the challenge has no type), it
    /// dispatches the EditCoasterChallenge tutorial event.
    /// </summary>
    public void EditCoaster()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            isVerified = false;

            RefreshUI();

            if (ViewManager.Instance.IsActiveView(ViewEnum.CoasterBuilding))
            {
                CoasterBuildingView coasterBuildingView = CoasterBuildingView.coasterBuildingView;
                if (coasterBuildingView != null)
                {
                    CoasterBrick coasterBrick = coasterBuildingView.entity.construction.GetBrick<CoasterBrick>();
                    if (coasterBrick != null)
                    {
                        if (currentChallenge.coasterType == CoasterTypeEnum.None || coasterBrick.baseCoasterData.GetCoasterType() == currentChallenge.coasterType)
                        {
                            EventSystem.Dispatch(TutorialEvent.Tutorial, null, "EditCoasterChallenge");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks the coaster in every state from New to Claimed; with None or Closed it does nothing.
    /// After ValidGoal, any state other than Claimed becomes Resolved on success and opens the
    /// popup. On failure, Resolved drops back to InProgress, while New and InProgress stay as they
    /// are. Claimed never changes here, but its flags and isVerified are still updated.
    /// </summary>
    public void TestCoaster()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            if (currentChallengeState == ChallengeState.New || currentChallengeState == ChallengeState.InProgress || currentChallengeState == ChallengeState.Resolved || currentChallengeState == ChallengeState.Claimed)
            {
                ValidGoal();

                if (currentChallengeState != ChallengeState.Claimed)
                {
                    if (IsGoalValid)
                    {
                        currentChallengeState = ChallengeState.Resolved;

                        OpenPopup();
                    }
                    else if (currentChallengeState == ChallengeState.Resolved)
                    {
                        currentChallengeState = ChallengeState.InProgress;
                    }
                }

                // isVerified needs only the coaster type and the closed track; the other limits do
                // not affect it.
                if (IsCoasterTypeValid && IsOpen)
                {
                    isVerified = true;
                }
                else
                {
                    isVerified = false;
                }

                SaveChallenge();
                RefreshUI();

                // Same tutorial hook as EditCoaster, with the TestCoasterChallenge event.
                if (ViewManager.Instance.IsActiveView(ViewEnum.CoasterBuilding))
                {
                    CoasterBuildingView coasterBuildingView = CoasterBuildingView.coasterBuildingView;
                    if (coasterBuildingView != null)
                    {
                        CoasterBrick coasterBrick = coasterBuildingView.entity.construction.GetBrick<CoasterBrick>();
                        if (coasterBrick != null)
                        {
                            if (currentChallenge.coasterType == CoasterTypeEnum.None || coasterBrick.baseCoasterData.GetCoasterType() == currentChallenge.coasterType)
                            {
                                EventSystem.Dispatch(TutorialEvent.Tutorial, null, "TestCoasterChallenge");
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while either ceremony lock is held, which GiveReward sets, so a second claim
    /// cannot start while the payout runs. It also requires the flags from the last ValidGoal call
    /// and state Resolved. Once claimed, the state is Claimed, which blocks any further claim.
    /// </summary>
    public void ClaimRewards()
    {
        if (!MainHUDView.triggerOpenPackCeremonyLock &&
            !MainHUDView.ceremonyLock)
        {
            ChallengeTable currentChallenge = GetCurrentChallenge();
            if (currentChallenge != null && IsGoalValid && currentChallengeState == ChallengeState.Resolved)
            {
                GiveReward();
            }
        }
    }

    /// <summary>
    /// Returns the first park entity whose coaster brick has data and matches the challenge type.
    /// When the challenge type is None, any coaster matches. Returns null without a current
    /// challenge or current park.
    /// </summary>
    public CoasterBrick GetCoaster()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null && ParkManager.currentPark)
        {
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntities();
            if (parkEntities != null)
            {
                for (int pei = 0, cgi = parkEntities.Count; pei < cgi; pei++)
                {
                    ParkEntity parkEntity = parkEntities[pei];
                    CoasterBrick coasterBrick = parkEntity.construction.GetBrick<CoasterBrick>();

                    if (coasterBrick != null && coasterBrick.baseCoasterData != null)
                    {
                        if (currentChallenge.coasterType == CoasterTypeEnum.None || coasterBrick.baseCoasterData.GetCoasterType() == currentChallenge.coasterType)
                        {
                            return coasterBrick;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first coaster card whose type equals the challenge type. Unlike GetCoaster, a
    /// challenge type of None is not a wildcard here; it needs a card whose type is also None.
    /// </summary>
    public BaseCoasterData GetCoasterData()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null && CardDatabase.CoasterDatabase != null)
        {
            for (int cgi = 0, cdi = CardDatabase.CoasterDatabase.Count; cgi < cdi; cgi++)
            {
                BaseCoasterData baseCoasterData = CardDatabase.CoasterDatabase[cgi];

                if (baseCoasterData.coasterType == currentChallenge.coasterType)
                {
                    return baseCoasterData;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Sets every result flag, including all three slots of both arrays. ValidGoal calls it with
    /// false first, so any early exit leaves every check failed. The current* measurements and
    /// isVerified are not changed.
    /// </summary>
    private void SetAllGoalValid(bool value)
    {
        IsGoalValid = value;
        IsOpen = value;
        IsCoasterTypeValid = value;
        IsMinInversionCountValid = value;
        IsMaxInversionCountValid = value;
        IsMinDropCountValid = value;
        IsMaxDropCountValid = value;
        IsMinAirTimeCountValid = value;
        IsMaxAirTimeCountValid = value;
        IsMinSpeedValid = value;
        IsMaxSpeedValid = value;
        IsMinAverageSpeedValid = value;
        IsMaxAverageSpeedValid = value;
        IsMinHeightValid = value;
        IsMaxHeightValid = value;
        IsMinAverageHeightValid = value;
        IsMaxAverageHeightValid = value;
        IsMinBankValid = value;
        IsMaxBankValid = value;
        IsMinAverageBankValid = value;
        IsMaxAverageBankValid = value;
        IsMinLengthValid = value;
        IsMaxLengthValid = value;
        IsMinDurationValid = value;
        IsMaxDurationValid = value;
        IsMinEValid = value;
        IsMaxEValid = value;
        IsMinIValid = value;
        IsMaxIValid = value;
        IsMinNValid = value;
        IsMaxNValid = value;
        IsMinCapacityValid = value;
        IsMaxCapacityValid = value;
        IsMinInsertCountValid = value;
        IsMaxInsertCountValid = value;
        IsStationModifierValid = value;
        IsTrainModifierValid = value;
        IsRequiredSpecialIdValid[0] = value;
        IsRequiredSpecialIdValid[1] = value;
        IsRequiredSpecialIdValid[2] = value;
        IsRequiredSpecialAmountValid[0] = value;
        IsRequiredSpecialAmountValid[1] = value;
        IsRequiredSpecialAmountValid[2] = value;
    }

    /// <summary>
    /// Passes only when a coaster brick exists, its track layout is completed and its type matches
    /// the challenge type (or the challenge type is None). This is the gate in ValidGoal: when it
    /// fails, none of the other checks run.
    /// </summary>
    private void ValidCoasterType(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {       
        if (coasterBrick != null)
        {
            currentCoasterType = coasterBrick.baseCoasterData.GetCoasterType();
            IsCoasterTypeValid = coasterBrick != null && coasterBrick.TrackLayoutParameters.completed && (currentChallenge.coasterType == CoasterTypeEnum.None || currentCoasterType == currentChallenge.coasterType);
        }
        else
        {
            currentCoasterType = CoasterTypeEnum.None;
            IsCoasterTypeValid = false;
        }

        if (!IsCoasterTypeValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Needs a closed spline whose length, rounded up, fits within the brick's MaxLength. For
    /// example, a length of 120.2 rounds up to 121 and passes when MaxLength is 121. Without a
    /// brick, an entity or a spline it fails.
    /// </summary>
    private void ValidIsOpen(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        IsOpen = false;

        if (coasterBrick  != null && coasterBrick.entity != null)
        {
            SplineComputer currentSplineComputer = coasterBrick.entity.SplineComp;
            if (currentSplineComputer != null)
            {
                IsOpen = currentSplineComputer.isClosed && Mathf.CeilToInt((float)(currentSplineComputer.CalculateLength(0, 1, 1))) <= coasterBrick.MaxLength;
            }
        }

        if (!IsOpen)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// The min and max checks below share one pattern. A challenge limit of 0 turns the check off,
    /// a missing coaster fails it, and a failure clears IsGoalValid. Because 0 means off, a maximum
    /// of 0 allows any count rather than requiring none.
    /// </summary>
    private void ValidMinInversionCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentInversionCount = coasterBrick.GetNumberOfInversions();
            IsMinInversionCountValid = currentChallenge.minInversionCount == 0 || currentInversionCount >= currentChallenge.minInversionCount;
        }
        else
        {
            currentInversionCount = 0;
            IsMinInversionCountValid = false;
        }

        if (!IsMinInversionCountValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Reads the inversion count again, separately from the min check, and applies the upper bound.
    /// </summary>
    private void ValidMaxInversionCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentInversionCount = coasterBrick.GetNumberOfInversions();
            IsMaxInversionCountValid = currentChallenge.maxInversionCount == 0 || currentInversionCount <= currentChallenge.maxInversionCount;
        }
        else
        {
            currentInversionCount = 0;
            IsMaxInversionCountValid = false;
        }

        if (!IsMaxInversionCountValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Drops are read from the brick's TrackLayoutParameters, which ValidCoasterType has already
    /// required to be completed.
    /// </summary>
    private void ValidMinDropCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentDropCount = coasterBrick.TrackLayoutParameters.drops;
            IsMinDropCountValid = currentChallenge.minDropCount == 0 || currentDropCount >= currentChallenge.minDropCount;
        }
        else
        {
            currentDropCount = 0;
            IsMinDropCountValid = false;
        }

        if (!IsMinDropCountValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxDropCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentDropCount = coasterBrick.TrackLayoutParameters.drops;
            IsMaxDropCountValid = currentChallenge.maxDropCount == 0 || currentDropCount <= currentChallenge.maxDropCount;
        }
        else
        {
            currentDropCount = 0;
            IsMaxDropCountValid = false;
        }

        if (!IsMaxDropCountValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Air time is a float rounded with Mathf.RoundToInt before comparing, and halves round to the
    /// even number. For example, 4.6 becomes 5 and passes a minimum of 5, while 4.5 becomes 4 and
    /// fails it. The raw float stays in currentAirTimeCount.
    /// </summary>
    private void ValidMinAirTimeCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAirTimeCount = coasterBrick.TrackLayoutParameters.airTime;
            IsMinAirTimeCountValid = currentChallenge.minAirTimeCount == 0 || Mathf.RoundToInt(currentAirTimeCount) >= currentChallenge.minAirTimeCount;
        }
        else
        {
            currentAirTimeCount = 0;
            IsMinAirTimeCountValid = false;
        }

        if (!IsMinAirTimeCountValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAirTimeCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAirTimeCount = coasterBrick.TrackLayoutParameters.airTime;
            IsMaxAirTimeCountValid = currentChallenge.maxAirTimeCount == 0 || Mathf.RoundToInt(currentAirTimeCount) <= currentChallenge.maxAirTimeCount;
        }
        else
        {
            currentAirTimeCount = 0;
            IsMaxAirTimeCountValid = false;
        }

        if (!IsMaxAirTimeCountValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Compares the track's lowest speed, rounded to the nearest integer, against the challenge's
    /// minSpeed. It is a floor on the slowest point of the ride, not on the top speed.
    /// </summary>
    private void ValidMinSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMinSpeed = coasterBrick.TrackLayoutParameters.minSpeed;
            IsMinSpeedValid = currentChallenge.minSpeed == 0 || Mathf.RoundToInt(currentMinSpeed) >= currentChallenge.minSpeed;
        }
        else
        {
            currentMinSpeed = 0;
            IsMinSpeedValid = false;
        }

        if (!IsMinSpeedValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Compares the track's highest speed, rounded, against maxSpeed, so any point of the track
    /// above the cap fails.
    /// </summary>
    private void ValidMaxSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMaxSpeed = coasterBrick.TrackLayoutParameters.maxSpeed;
            IsMaxSpeedValid = currentChallenge.maxSpeed == 0 || Mathf.RoundToInt(currentMaxSpeed) <= currentChallenge.maxSpeed;
        }
        else
        {
            currentMaxSpeed = 0;
            IsMaxSpeedValid = false;
        }

        if (!IsMaxSpeedValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// The average speed and the average height and banking checks below round the float average
    /// the same way before comparing.
    /// </summary>
    private void ValidMinAverageSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageSpeed = coasterBrick.TrackLayoutParameters.averageSpeed;
            IsMinAverageSpeedValid = currentChallenge.minAverageSpeed == 0 || Mathf.RoundToInt(currentAverageSpeed) >= currentChallenge.minAverageSpeed;
        }
        else
        {
            currentAverageSpeed = 0;
            IsMinAverageSpeedValid = false;
        }

        if (!IsMinAverageSpeedValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAverageSpeed(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageSpeed = coasterBrick.TrackLayoutParameters.averageSpeed;
            IsMaxAverageSpeedValid = currentChallenge.maxAverageSpeed == 0 || Mathf.RoundToInt(currentAverageSpeed) <= currentChallenge.maxAverageSpeed;
        }
        else
        {
            currentAverageSpeed = 0;
            IsMaxAverageSpeedValid = false;
        }

        if (!IsMaxAverageSpeedValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Compares the track's lowest height, rounded, against minHeight.
    /// </summary>
    private void ValidMinHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMinHeight = coasterBrick.TrackLayoutParameters.minHeight;
            IsMinHeightValid = currentChallenge.minHeight == 0 || Mathf.RoundToInt(currentMinHeight) >= currentChallenge.minHeight;
        }
        else
        {
            currentMinHeight = 0;
            IsMinHeightValid = false;
        }

        if (!IsMinHeightValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMaxHeight = coasterBrick.TrackLayoutParameters.maxHeight;
            IsMaxHeightValid = currentChallenge.maxHeight == 0 || Mathf.RoundToInt(currentMaxHeight) <= currentChallenge.maxHeight;
        }
        else
        {
            currentMaxHeight = 0;
            IsMaxHeightValid = false;
        }

        if (!IsMaxHeightValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinAverageHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageHeight = coasterBrick.TrackLayoutParameters.averageHeight;
            IsMinAverageHeightValid = currentChallenge.minAverageHeight == 0 || Mathf.RoundToInt(currentAverageHeight) >= currentChallenge.minAverageHeight;
        }
        else
        {
            currentAverageHeight = 0;
            IsMinAverageHeightValid = false;
        }

        if (!IsMinAverageHeightValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAverageHeight(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageHeight = coasterBrick.TrackLayoutParameters.averageHeight;
            IsMaxAverageHeightValid = currentChallenge.maxAverageHeight == 0 || Mathf.RoundToInt(currentAverageHeight) <= currentChallenge.maxAverageHeight;
        }
        else
        {
            currentAverageHeight = 0;
            IsMaxAverageHeightValid = false;
        }

        if (!IsMaxAverageHeightValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// The banking checks use minBanking, maxBanking and averageBanking from the track layout,
    /// rounded like the other float values.
    /// </summary>
    private void ValidMinBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMinBank = coasterBrick.TrackLayoutParameters.minBanking;
            IsMinBankValid = currentChallenge.minBank == 0 || Mathf.RoundToInt(currentMinBank) >= currentChallenge.minBank;
        }
        else
        {
            currentMinBank = 0;
            IsMinBankValid = false;
        }

        if (!IsMinBankValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentMaxBank = coasterBrick.TrackLayoutParameters.maxBanking;
            IsMaxBankValid = currentChallenge.maxBank == 0 || Mathf.RoundToInt(currentMaxBank) <= currentChallenge.maxBank;
        }
        else
        {
            currentMaxBank = 0;
            IsMaxBankValid = false;
        }

        if (!IsMaxBankValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinAverageBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageBank = coasterBrick.TrackLayoutParameters.averageBanking;
            IsMinAverageBankValid = currentChallenge.minAverageBank == 0 || Mathf.RoundToInt(currentAverageBank) >= currentChallenge.minAverageBank;
        }
        else
        {
            currentAverageBank = 0;
            IsMinAverageBankValid = false;
        }

        if (!IsMinAverageBankValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxAverageBank(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentAverageBank = coasterBrick.TrackLayoutParameters.averageBanking;
            IsMaxAverageBankValid = currentChallenge.maxAverageBank == 0 || Mathf.RoundToInt(currentAverageBank) <= currentChallenge.maxAverageBank;
        }
        else
        {
            currentAverageBank = 0;
            IsMaxAverageBankValid = false;
        }

        if (!IsMaxAverageBankValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Measures the spline length and rounds it up, as ValidIsOpen does. The value is already
    /// whole, so the later RoundToInt does not change it. For example, 88.1 is stored as 89 and
    /// passes a minimum of 89.
    /// </summary>
    private void ValidMinLength(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            SplineComputer currentSplineComputer = coasterBrick.entity.SplineComp;
            if (currentSplineComputer != null)
            {
                int trackLength = Mathf.CeilToInt((float)(currentSplineComputer.CalculateLength(0, 1, 1)));
                currentLength = trackLength;
                IsMinLengthValid = currentChallenge.minLength == 0 || Mathf.RoundToInt(currentLength) >= currentChallenge.minLength;
            }
            else
            {
                currentLength = 0;
                IsMinLengthValid = false;
            }
        }
        else
        {
            currentLength = 0;
            IsMinLengthValid = false;
        }

        if (!IsMinLengthValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Takes the same rounded-up length as ValidMinLength and tests it against the challenge's
    /// maxLength, which is a separate limit from the brick's MaxLength used in ValidIsOpen.
    /// </summary>
    private void ValidMaxLength(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            SplineComputer currentSplineComputer = coasterBrick.entity.SplineComp;
            if (currentSplineComputer != null)
            {
                int trackLength = Mathf.CeilToInt((float)(currentSplineComputer.CalculateLength(0, 1, 1)));
                currentLength = trackLength;
                IsMaxLengthValid = currentChallenge.maxLength == 0 || Mathf.RoundToInt(currentLength) <= currentChallenge.maxLength;
            }
            else
            {
                currentLength = 0;
                IsMaxLengthValid = false;
            }
        }
        else
        {
            currentLength = 0;
            IsMaxLengthValid = false;
        }


        if (!IsMaxLengthValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Ride duration from the track layout, rounded before comparing.
    /// </summary>
    private void ValidMinDuration(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentDuration = coasterBrick.TrackLayoutParameters.duration;
            IsMinDurationValid = currentChallenge.minDuration == 0 || Mathf.RoundToInt(currentDuration) >= currentChallenge.minDuration;
        }
        else
        {
            currentDuration = 0;
            IsMinDurationValid = false;
        }

        if (!IsMinDurationValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxDuration(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentDuration = coasterBrick.TrackLayoutParameters.duration;
            IsMaxDurationValid = currentChallenge.maxDuration == 0 || Mathf.RoundToInt(currentDuration) <= currentChallenge.maxDuration;
        }
        else
        {
            currentDuration = 0;
            IsMaxDurationValid = false;
        }

        if (!IsMaxDurationValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Excitement, intensity and nausea are integers read from the brick and compared without
    /// rounding.
    /// </summary>
    private void ValidMinE(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentE = coasterBrick.Excitement;
            IsMinEValid = currentChallenge.minE == 0 || currentE >= currentChallenge.minE;
        }
        else
        {
            currentE = 0;
            IsMinEValid = false;
        }

        if (!IsMinEValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxE(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentE = coasterBrick.Excitement;
            IsMaxEValid = currentChallenge.maxE == 0 || currentE <= currentChallenge.maxE;
        }
        else
        {
            currentE = 0;
            IsMaxEValid = false;
        }

        if (!IsMaxEValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinI(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentI = coasterBrick.Intensity;
            IsMinIValid = currentChallenge.minI == 0 || currentI >= currentChallenge.minI;
        }
        else
        {
            currentI = 0;
            IsMinIValid = false;
        }

        if (!IsMinIValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxI(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentI = coasterBrick.Intensity;
            IsMaxIValid = currentChallenge.maxI == 0 || currentI <= currentChallenge.maxI;
        }
        else
        {
            currentI = 0;
            IsMaxIValid = false;
        }

        if (!IsMaxIValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMinN(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentN = coasterBrick.Nausea;
            IsMinNValid = currentChallenge.minN == 0 || currentN >= currentChallenge.minN;
        }
        else
        {
            currentN = 0;
            IsMinNValid = false;
        }

        if (!IsMinNValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxN(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentN = coasterBrick.Nausea;
            IsMaxNValid = currentChallenge.maxN == 0 || currentN <= currentChallenge.maxN;
        }
        else
        {
            currentN = 0;
            IsMaxNValid = false;
        }

        if (!IsMaxNValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Uses the brick's MaxCapacity as the measured capacity.
    /// </summary>
    private void ValidMinCapacity(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentCapacity = coasterBrick.MaxCapacity;
            IsMinCapacityValid = currentChallenge.minCapacity == 0 || currentCapacity >= currentChallenge.minCapacity;
        }
        else
        {
            currentCapacity = 0;
            IsMinCapacityValid = false;
        }

        if (!IsMinCapacityValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxCapacity(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentCapacity = coasterBrick.MaxCapacity;
            IsMaxCapacityValid = currentChallenge.maxCapacity == 0 || currentCapacity <= currentChallenge.maxCapacity;
        }
        else
        {
            currentCapacity = 0;
            IsMaxCapacityValid = false;
        }

        if (!IsMaxCapacityValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Counts the special inserts placed on the coaster through GetNumberOfSpecialInserts.
    /// </summary>
    private void ValidMinInsertCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentInsertCount = coasterBrick.GetNumberOfSpecialInserts();
            IsMinInsertCountValid = currentChallenge.minInsertCount == 0 || currentInsertCount >= currentChallenge.minInsertCount;
        }
        else
        {
            currentInsertCount = 0;
            IsMinInsertCountValid = false;
        }

        if (!IsMinInsertCountValid)
        {
            IsGoalValid = false;
        }
    }

    private void ValidMaxInsertCount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentInsertCount = coasterBrick.GetNumberOfSpecialInserts();
            IsMaxInsertCountValid = currentChallenge.maxInsertCount == 0 || currentInsertCount <= currentChallenge.maxInsertCount;
        }
        else
        {
            currentInsertCount = 0;
            IsMaxInsertCountValid = false;
        }

        if (!IsMaxInsertCountValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// When the challenge requires a station modifier, any modifier on the coaster passes; a
    /// specific card is checked only through the required-special slots.
    /// </summary>
    private void ValidStationModifier(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentStationModifier = coasterBrick.GetCoasterStationModifierData() != null;
            IsStationModifierValid = !currentChallenge.stationModifier || currentStationModifier;
        }
        else
        {
            currentStationModifier = false;
            IsStationModifierValid = false;
        }

        if (!IsStationModifierValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// Same rule as the station modifier, for the train modifier.
    /// </summary>
    private void ValidTrainModifier(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        if (coasterBrick != null)
        {
            currentTrainModifier = coasterBrick.GetCoasterTrainModifierData() != null;
            IsTrainModifierValid = !currentChallenge.trainModifier || currentTrainModifier;
        }
        else
        {
            currentTrainModifier = false;
            IsTrainModifierValid = false;
        }

        if (!IsTrainModifierValid)
        {
            IsGoalValid = false;
        }
    }

    /// <summary>
    /// An empty or null id in a slot passes. Otherwise the card is looked up. A special insert
    /// passes when it is placed at least once. A station or train modifier passes only when it is
    /// the very modifier data the coaster uses. Any other card type, an unknown id or a missing
    /// card dictionary fails. Without a coaster, a filled slot fails.
    /// </summary>
    private void ValidRequiredSpecialId(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        
        for (int csi = 0; csi < 3; csi++)
        {
            IsRequiredSpecialIdValid[csi] = currentChallenge.requiredSpecialId[csi] == null || currentChallenge.requiredSpecialId[csi] == string.Empty;

            if (coasterBrick != null && !IsRequiredSpecialIdValid[csi])
            {
                BaseCardData cardData;
                if (CardDatabase.AllCardDictionary != null && CardDatabase.AllCardDictionary.TryGetValue(currentChallenge.requiredSpecialId[csi], out cardData))
                {
                    if (cardData is CoasterSpecialInsertData)
                    {
                        IsRequiredSpecialIdValid[csi] = coasterBrick.GetSpecialInsertPlacingNumber((CoasterSpecialInsertData)cardData) >= 1;
                    }
                    else if (cardData is CoasterStationModifierData)
                    {
                        IsRequiredSpecialIdValid[csi] = coasterBrick.GetCoasterStationModifierData() == (CoasterStationModifierData)cardData;
                    }
                    else if (cardData is CoasterTrainModifierData)
                    {
                        IsRequiredSpecialIdValid[csi] = coasterBrick.GetCoasterTrainModifierData() == (CoasterTrainModifierData)cardData;
                    }
                    else
                    {
                        IsRequiredSpecialIdValid[csi] = false;
                    }
                }
                else
                {
                    IsRequiredSpecialIdValid[csi] = false;
                }
            }

            if (!IsRequiredSpecialIdValid[csi])
            {
                IsGoalValid = false;
            }
        }
    }

    /// <summary>
    /// A slot passes when its amount is 0 or its id is empty. Otherwise the count is measured. A
    /// special insert needs at least that many placements; for example, two placed against an
    /// amount of 3 fails. An equipped station or train modifier counts as 1 and passes whatever the
    /// amount. Without a coaster, the slot fails and its stored count is left unchanged.
    /// </summary>
    private void ValidRequiredSpecialAmount(ChallengeTable currentChallenge, CoasterBrick coasterBrick)
    {
        for (int csi = 0; csi < 3; csi++)
        {
            IsRequiredSpecialAmountValid[csi] = currentChallenge.requiredSpecialAmount[csi] == 0;
            if (!IsRequiredSpecialAmountValid[csi])
            {
                IsRequiredSpecialAmountValid[csi] = currentChallenge.requiredSpecialId[csi] == null || currentChallenge.requiredSpecialId[csi] == string.Empty;
            }

            if (coasterBrick != null && !IsRequiredSpecialAmountValid[csi])
            {
                BaseCardData cardData;
                if (CardDatabase.AllCardDictionary != null && CardDatabase.AllCardDictionary.TryGetValue(currentChallenge.requiredSpecialId[csi], out cardData))
                {
                    if (cardData is CoasterSpecialInsertData)
                    {
                        currentRequiredSpecialAmount[csi] = coasterBrick.GetSpecialInsertPlacingNumber((CoasterSpecialInsertData)cardData);
                        IsRequiredSpecialAmountValid[csi] = currentRequiredSpecialAmount[csi] >= currentChallenge.requiredSpecialAmount[csi];
                    }
                    else if (cardData is CoasterStationModifierData)
                    {
                        if (coasterBrick.GetCoasterStationModifierData() == (CoasterStationModifierData)cardData)
                        {
                            currentRequiredSpecialAmount[csi] = 1;
                            IsRequiredSpecialAmountValid[csi] = true;
                        }
                        else
                        {
                            currentRequiredSpecialAmount[csi] = 0;
                            IsRequiredSpecialAmountValid[csi] = false;
                        }
                    }
                    else if (cardData is CoasterTrainModifierData)
                    {
                        if (coasterBrick.GetCoasterTrainModifierData() == (CoasterTrainModifierData)cardData)
                        {
                            currentRequiredSpecialAmount[csi] = 1;
                            IsRequiredSpecialAmountValid[csi] = true;
                        }
                        else
                        {
                            currentRequiredSpecialAmount[csi] = 0;
                            IsRequiredSpecialAmountValid[csi] = false;
                        }
                    }
                    else
                    {
                        currentRequiredSpecialAmount[csi] = 0;
                        IsRequiredSpecialAmountValid[csi] = false;
                    }
                }
                else
                {
                    currentRequiredSpecialAmount[csi] = 0;
                    IsRequiredSpecialAmountValid[csi] = false;
                }

                
            }

            if (!IsRequiredSpecialAmountValid[csi])
            {
                IsGoalValid = false;
            }
        }
    }

    /// <summary>
    /// Recomputes every flag for the current challenge. It clears all flags first and then needs a
    /// current challenge and a remaining time that is known and not negative, so an expired
    /// challenge never validates. It prefers the coaster open in the building view and falls back
    /// to the first matching park coaster.
    /// </summary>
    public void ValidGoal()
    {
        SetAllGoalValid(false);

        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            TimeSpan? delta = GetDelta();

            if (delta.HasValue)
            {
                if (delta.Value.TotalSeconds >= 0)
                {
                    CoasterBrick coasterBrick = null;
                    CoasterBuildingView coasterBuildingView = CoasterBuildingView.coasterBuildingView;
                    if (coasterBuildingView != null)
                    {
                        coasterBrick = coasterBuildingView.entity.construction.GetBrick<CoasterBrick>();
                    }
                    if (coasterBrick == null)
                    {
                        coasterBrick = GetCoaster();
                    }

                    ValidCoasterType(currentChallenge, coasterBrick);
                    // IsGoalValid becomes true only after the type gate passes. Each check below
                    // can only set it back to false, so the order of the remaining checks does not
                    // change the result.
                    if (IsCoasterTypeValid)
                    {
                        IsGoalValid = true;

                        ValidIsOpen(currentChallenge, coasterBrick);
                        ValidMinInversionCount(currentChallenge, coasterBrick);
                        ValidMaxInversionCount(currentChallenge, coasterBrick);
                        ValidMinDropCount(currentChallenge, coasterBrick);
                        ValidMaxDropCount(currentChallenge, coasterBrick);
                        ValidMinAirTimeCount(currentChallenge, coasterBrick);
                        ValidMaxAirTimeCount(currentChallenge, coasterBrick);
                        ValidMinSpeed(currentChallenge, coasterBrick);
                        ValidMaxSpeed(currentChallenge, coasterBrick);
                        ValidMinAverageSpeed(currentChallenge, coasterBrick);
                        ValidMaxAverageSpeed(currentChallenge, coasterBrick);
                        ValidMinHeight(currentChallenge, coasterBrick);
                        ValidMaxHeight(currentChallenge, coasterBrick);
                        ValidMinAverageHeight(currentChallenge, coasterBrick);
                        ValidMaxAverageHeight(currentChallenge, coasterBrick);
                        ValidMinBank(currentChallenge, coasterBrick);
                        ValidMaxBank(currentChallenge, coasterBrick);
                        ValidMinAverageBank(currentChallenge, coasterBrick);
                        ValidMaxAverageBank(currentChallenge, coasterBrick);
                        ValidMinLength(currentChallenge, coasterBrick);
                        ValidMaxLength(currentChallenge, coasterBrick);
                        ValidMinDuration(currentChallenge, coasterBrick);
                        ValidMaxDuration(currentChallenge, coasterBrick);
                        ValidMinE(currentChallenge, coasterBrick);
                        ValidMaxE(currentChallenge, coasterBrick);
                        ValidMinI(currentChallenge, coasterBrick);
                        ValidMaxI(currentChallenge, coasterBrick);
                        ValidMinN(currentChallenge, coasterBrick);
                        ValidMaxN(currentChallenge, coasterBrick);
                        ValidMinCapacity(currentChallenge, coasterBrick);
                        ValidMaxCapacity(currentChallenge, coasterBrick);
                        ValidMinInsertCount(currentChallenge, coasterBrick);
                        ValidMaxInsertCount(currentChallenge, coasterBrick);
                        ValidStationModifier(currentChallenge, coasterBrick);
                        ValidTrainModifier(currentChallenge, coasterBrick);
                        ValidRequiredSpecialId(currentChallenge, coasterBrick);
                        ValidRequiredSpecialAmount(currentChallenge, coasterBrick);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the challenge Claimed and saves it right away, before the payout coroutine finishes,
    /// so a second claim is refused by state. Both ceremony locks are set before the coroutine
    /// starts, which makes ClaimRewards ignore new calls until DelayedRewards releases them.
    /// </summary>
    private void GiveReward()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            MainHUDView.triggerOpenPackCeremonyLock = true;
            MainHUDView.ceremonyLock = true;
            CoroutineRunner.RunCoroutine(DelayedRewards(currentChallenge));

            currentChallengeState = ChallengeState.Claimed;
            SaveChallenge();
            RefreshUI();

            MissionButton missionButton = MissionButton.Instance;
            if (missionButton)
            {
                missionButton.RefreshRedBadge();
            }

            AnalyticsWrapper.SendEvent(AnalyticsConstants.CoasterChallengeEventName, new Dictionary<string, object>
                {
                    {"coasterChallengeID", currentChallenge.assetName},
                    {"coasterChallengePlayerLevel", Account.Instance.PlayerLevel}
                });

            AnalyticsWrapper.SendAppsFlyerEvent(AnalyticsConstants.CoasterChallengeEventName, new Dictionary<string, string>
                {
                    {"coasterChallengeID", currentChallenge.assetName}                   
                });

            EventSystem.Dispatch(PictureFrameUnlockEvents.Champion);
        }
    }

    /// <summary>
    /// Delay of 1.5 seconds used after opening the mission view; one instance is kept for reuse.
    /// </summary>
    private WaitForSeconds waitForSeconds = new WaitForSeconds(1.5f);
    /// <summary>
    /// Plays the payout. When the building view is open, it presses validate, waits a frame, opens
    /// the challenge tab and waits 1.5 seconds. It then adds tickets, coins and XP, each with its
    /// HUD ceremony, and opens a generated card pack if one is set.
    /// </summary>
    IEnumerator DelayedRewards(ChallengeTable currentChallenge)
    {
        CoasterBuildingView coasterBuildingView = CoasterBuildingView.coasterBuildingView;
        if (coasterBuildingView != null)
        {
            coasterBuildingView.ValidateButtonPressed(true);

            yield return null;

            MissionBubble.OpenMissionViewBubble(1); // the challenge tab of the mission view

            yield return waitForSeconds;
        }

        ulong lastHardCurrency = 0;
        ulong lastSoftCurrency = 0;
        if (currentChallenge != null)
        {
            // Mission effects are held back while the rewards play; the flag is cleared again near
            // the end of this coroutine.
            MissionManager.DelayMissionFX = true;

            if (currentChallenge.tickets > 0)
            {
                lastHardCurrency = Wallet.Instance.HardCurrency;

                // The balance is read before and after the credit, so the ticket ceremony can
                // animate from the old amount to the new one.
                Wallet.Instance.AddHardCurrency(currentChallenge.tickets);

                StartTicketCeremony(lastHardCurrency, Wallet.Instance.HardCurrency, true);
            }

            if (currentChallenge.coins > 0)
            {
                lastSoftCurrency = Wallet.Instance.SoftCurrency;

                Wallet.Instance.AddSoftCurrency((ulong)currentChallenge.coins);

                StartCoinCeremony(lastSoftCurrency, Wallet.Instance.SoftCurrency, true);
            }

            if (currentChallenge.rewardXp > 0)
            {
                Account.Instance.AddXP(currentChallenge.rewardXp);

                StartXpCeremony(true);
            }
        }

        if (currentChallenge.cardPack != null && currentChallenge.cardPack != string.Empty)
        {
            CardPack packData = CardPack.GetCardPackOfPackId(currentChallenge.cardPack);

            if (packData != null)
            {
                CardPack pack = new CardPack();
                pack.Generate(packData);

                // The lock is set again after asking to open the pack. The loop waits until code
                // elsewhere clears it, which marks the end of the pack ceremony.
                EventSystem.Dispatch(UIEvent.OpenPackPressed, new object[] { pack, false });
                MainHUDView.triggerOpenPackCeremonyLock = true;

                while (MainHUDView.triggerOpenPackCeremonyLock)
                {
                    yield return null;
                }
            }
        }

        MissionManager.DelayMissionFX = false;
        // Waits one more frame before releasing both locks.
        yield return null;
        MainHUDView.triggerOpenPackCeremonyLock = false;
        MainHUDView.ceremonyLock = false;
    }

    /// <summary>
    /// Event data for OnTrigger: a command plus optional parameters, which are null for RefreshUI.
    /// </summary>
    public class CustomEventArgs : EventArgs
    {
        public CustomEventArgs(ChallengeViewCommand command, object[] parameters)
        {
            this.command = command;
            this.parameters = parameters;
        }

        public ChallengeViewCommand command { get; set; }

        public object[] parameters { get; set; }
    }

    /// <summary>
    /// The backing delegate is kept private; OnTrigger only lets outside code subscribe and
    /// unsubscribe.
    /// </summary>
    private EventHandler<CustomEventArgs> onTrigger;
    public event EventHandler<CustomEventArgs> OnTrigger
    {
        add
        {
            onTrigger += value;
        }
        remove
        {
            onTrigger -= value;
        }
    }
    /// <summary>
    /// Calls the subscribers synchronously; with no subscribers nothing happens.
    /// </summary>
    private void Trigger(CustomEventArgs e)
    {
        if (onTrigger != null)
        {
            onTrigger(this, e);
        }
    }

    /// <summary>
    /// Asks the top HUD to play the claim animation for XP, with no currency type and no amounts.
    /// </summary>
    private void StartXpCeremony(bool isMainHudFXParent)
    {
        MissionView.MissionViewCommandObject viewCommandObject = new MissionView.MissionViewCommandObject();
        viewCommandObject.type = MissionView.MissionViewCommand.ClaimMission;
        viewCommandObject.position = 0;
        viewCommandObject.currency = CurrencyTypeEnum.None;
        viewCommandObject.isMainHudFXParent = isMainHudFXParent;
        ViewManager.Instance.UpdateView(ViewEnum.TopHud, viewCommandObject);
    }

    /// <summary>
    /// Sends the coin balance from before and after the credit, so the top HUD can animate the
    /// change.
    /// </summary>
    private void StartCoinCeremony(ulong lastSoftCurrency, ulong newSoftCurrency, bool isMainHudFXParent)
    {
        MissionView.MissionViewCommandObject viewCommandObject = new MissionView.MissionViewCommandObject();
        viewCommandObject.type = MissionView.MissionViewCommand.ClaimMission;
        viewCommandObject.position = 0;
        viewCommandObject.currency = CurrencyTypeEnum.Coin;
        viewCommandObject.previousCurrency = lastSoftCurrency;
        viewCommandObject.currentCurrency = newSoftCurrency;
        viewCommandObject.isMainHudFXParent = isMainHudFXParent;
        ViewManager.Instance.UpdateView(ViewEnum.TopHud, viewCommandObject);
    }

    /// <summary>
    /// Same as the coin ceremony, with the ticket currency.
    /// </summary>
    private void StartTicketCeremony(ulong lastHardCurrency, ulong newHardCurrency, bool isMainHudFXParent)
    {
        MissionView.MissionViewCommandObject viewCommandObject = new MissionView.MissionViewCommandObject();
        viewCommandObject.type = MissionView.MissionViewCommand.ClaimMission;
        viewCommandObject.position = 0;
        viewCommandObject.currency = CurrencyTypeEnum.Ticket;
        viewCommandObject.previousCurrency = lastHardCurrency;
        viewCommandObject.currentCurrency = newHardCurrency;
        viewCommandObject.isMainHudFXParent = isMainHudFXParent;
        ViewManager.Instance.UpdateView(ViewEnum.TopHud, viewCommandObject);
    }

    /// <summary>
    /// Tells every subscriber to redraw; it is raised after each state change in this class.
    /// </summary>
    private void RefreshUI()
    {
        Trigger(new CustomEventArgs(ChallengeViewCommand.RefreshUI, null));
    }

    /// <summary>
    /// Clears the timing, the state, every flag and the verified mark. The ids and
    /// failedRegularChallenge are kept on purpose, because GenerateChallenge calls this and still
    /// needs them afterward.
    /// </summary>
    public void Reset()
    {
        currentChallengeEnding = null;
        currentChallengeState = ChallengeState.None;
        SetAllGoalValid(false);        
        isVerified = false;
    }

    /// <summary>
    /// Called by the refresh loop. It does nothing while challenges are locked. When the parameters
    /// are inactive, it resets a running challenge and stops. Otherwise it generates a new
    /// challenge when there is none or its time is up, then saves and refreshes listeners.
    /// </summary>
    public void RefreshChallenge()
    {
        if (IsLocked())
        {
            return;
        }

        bool needNewChallenge = false;

        if (challengeParameters != null && !challengeParameters.isActive)
        {
            if (currentChallengeState != ChallengeState.None)
            {
                Reset();

                needNewChallenge = true;
            }

            return;
        }

        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            TimeSpan? delta = GetDelta();

            // A null delta (no end time, or no known current time) counts as expired just like a
            // time that has passed.
            if (!delta.HasValue || delta.Value.TotalSeconds <= 0)
            {
                GenerateChallenge();
                needNewChallenge = true;
            }
        }
        else
        {
            GenerateChallenge();
            needNewChallenge = true;
        }

        if (needNewChallenge)
        {
            SaveChallenge();
            RefreshUI();
        }
    }

    /// <summary>
    /// Decides which kind to pick from how the last challenge ended. Resolved or later resets the
    /// failure count and picks regular. A failed regular challenge adds one failure and stays
    /// regular while the count is below 3, so the 3rd failure in a row switches to tutorial. A
    /// failed tutorial, or no current challenge at all, picks tutorial.
    /// </summary>
    private void GenerateChallenge()
    {
        bool needTuto = true;
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null)
        {
            if (currentChallengeState >= ChallengeState.Resolved)
            {
                failedRegularChallenge = 0;
                needTuto = false;
            }
            else
            {
                if (!currentChallenge.tuto)
                {
                    failedRegularChallenge += 1;
                    if (failedRegularChallenge < 3)
                    {
                        needTuto = false;
                    }
                }
            }
        }

        Reset();
        if (challengeParameters != null && challengeParameters.isActive)
        {
            ChallengeTable nextChallenge = GetNextChallenge(needTuto);
            if (nextChallenge != null)
            {
                // The ids and state change only when an end time can be computed, so without a
                // known current time the manager stays in Reset state with its old ids.
                currentChallengeEnding = GetNextChallengeEnding();
                if (currentChallengeEnding.HasValue)
                {
                    previousChallengeId = currentChallengeId;
                    currentChallengeId = nextChallenge.assetName;
                    currentChallengeState = ChallengeState.New;

                    if (nextChallenge.tuto)
                    {
                        previousTutoChallengeId = nextChallenge.assetName;
                    }
                    else
                    {
                        previousRegularChallengeId = nextChallenge.assetName;
                    }

                    if (SystemManager.IsPlayingMainPark())
                    {
                        NotificationsManager.Instance.CancelNotification(CHALLENGE_ENDING_HASH);
                        // Replaces both scheduled notes. The ending note fires pushNote hours
                        // before the end, and the started note fires at the end, which is also
                        // when the next challenge begins.
                        NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Event, currentChallengeEnding.Value.AddHours(-challengeParameters.pushNote), Localization.Instance.GetLocalizedString(CHALLENGE_ENDING), CHALLENGE_ENDING_HASH);

                        NotificationsManager.Instance.CancelNotification(CHALLENGE_START_HASH);
                        NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Event, currentChallengeEnding.Value, Localization.Instance.GetLocalizedString(CHALLENGE_START), CHALLENGE_START_HASH);
                    }

                    // Looked up after the ids are moved, so this is the challenge that was just
                    // replaced, which the analytics event needs.
                    ChallengeTable previousChallenge = GetChallengeByAssetName(previousChallengeId);

                    AnalyticsWrapper.SendEvent(AnalyticsConstants.CoasterChallengeStartedEventName, new Dictionary<string, object>
                        {
                            {"coasterChallengeStartedID", currentChallengeId},
                            {"coasterChallengeStartedPlayerLevel", Account.Instance.PlayerLevel},
                            {"coasterChallengeStartedWeeksFailed", failedRegularChallenge},
                            {"coasterChallengeStartedPreviousIsBeginner", previousChallenge != null && previousChallenge.tuto}
                        });

                    EventSystem.Dispatch(UIEvent.StartNewChallenge);
                }
            }
        }
    }

    /// <summary>
    /// Returns the next configured weekday at the configured hour in local time, always after the
    /// current hour. Returns null without parameters or a current time.
    /// </summary>
    private static DateTime? GetNextChallengeEnding()
    {
        if (challengeParameters != null)
        {
            DateTime? currentDateTime = TimeManager.Instance.GetDateTime();
            if (currentDateTime != null)
            {
                DayOfWeek whichDayOfTheStartingWeek = (DayOfWeek)challengeParameters.startingDay;
                int specificHourOfDay = challengeParameters.startingHour;

                DateTime nextDate = new DateTime(currentDateTime.Value.ToLocalTime().Year, currentDateTime.Value.ToLocalTime().Month, currentDateTime.Value.ToLocalTime().Day, currentDateTime.Value.ToLocalTime().Hour, 0, 0, DateTimeKind.Local);
                // Trace for startingDay Monday (1) and hour 10 at Tuesday 14:25. The value
                // truncates to 14:00, then becomes 15:00, then 15:00 plus (10 - 15 + 24) % 24 = 19
                // hours gives Wednesday 10:00. Adding (1 - 3 + 7) % 7 = 5 days gives Monday 10:00.
                // At Monday 9:30 the result is Monday 10:00 that same day; at Monday 10:15 it is
                // the Monday a week later.
                nextDate = nextDate.AddHours(1);
                nextDate = nextDate.AddHours((specificHourOfDay - nextDate.Hour + 24) % 24);
                nextDate = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, nextDate.Hour, 0, 0, DateTimeKind.Local);
                nextDate = nextDate.AddDays(((int)whichDayOfTheStartingWeek - (int)nextDate.DayOfWeek + 7) % 7);
                return nextDate;
            }
        }

        return null;
    }

    /// <summary>
    /// Time left until currentChallengeEnding, measured against the current time in local time; it
    /// is negative once the end has passed. Returns null when there is no end time or no current
    /// time.
    /// </summary>
    public TimeSpan? GetDelta()
    {
        TimeSpan? output = null;

        if (currentChallengeEnding != null)
        {
            DateTime? deltaToWhen = TimeManager.Instance.GetDateTime();

            if (deltaToWhen.HasValue)
            {
                DateTime tmp = currentChallengeEnding.Value;
                output = tmp.Subtract(deltaToWhen.Value.ToLocalTime());
            }
        }

        return output;
    }

    /// <summary>
    /// Moves a New challenge to InProgress and saves it. It does not do so while a challenge popup
    /// is still waiting to be shown.
    /// </summary>
    public void SetInProgress()
    {
        ChallengeTable currentChallenge = GetCurrentChallenge();
        if (currentChallenge != null && CurrentChallengeState == ChallengeState.New && !PlayerNotificationPopupManager.needShowChallengePopup)
        {
            currentChallengeState = ChallengeState.InProgress;
            SaveChallenge();
        }
    }

    /// <summary>
    /// Opens the mission popup on the weekly challenge entry; TestCoaster calls it when a test
    /// first resolves the goal.
    /// </summary>
    public void OpenPopup()
    {
        MissionBubble.OpenMissionPrefabPopup(MissionType.WEEKLY_CHALLENGE);
    }
}
