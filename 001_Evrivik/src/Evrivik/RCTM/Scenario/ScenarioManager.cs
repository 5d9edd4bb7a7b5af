/*
 * Runs timed scenario parks from setup to payout. Init builds one Scenario per database entry, and
 * LoadScenarioData or Prepare then picks the active one by index. Entering the park sets a start
 * time if there is none and derives the end moment held in timeDuration. A coroutine ticks against
 * server time and completes the scenario once that moment passes. Claim, cancel and hub-complete
 * record the result in Account, reset the active scenario, save to the server after a delay,
 * delete scenario save files and only then fire the matching callback. Most state lives on the
 * lazily created singleton, with scenarioType held statically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.AI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Copper.Utils;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Debugging;

namespace Evrivik.RCTM.Scenario
{
    /// <summary>
    /// Singleton that listens for GameStateEvent so it can react to the park being entered, exited
    /// or edited, and owns the current scenario's timer and notification state.
    /// </summary>
    public class ScenarioManager : IEventObserver
    {
        /// <summary>
        /// Localization key for the reminder sent one day before the scenario ends; its hash below
        /// doubles as the notification ID.
        /// </summary>
        private static readonly string PushNoteScenarioTimer = "pushnotes__scenario__1_day_remaining";
        /// <summary>
        /// Localization key for the reminder sent seven days before the scenario ends.
        /// </summary>
        private static readonly string PushNoteScenarioSevenTimer = "pushnotes__scenario__7_days_remaining";

        /// <summary>
        /// Hashes of the keys serve as stable notification IDs, so the same value is used both to
        /// schedule and to cancel each reminder.
        /// </summary>
        private static readonly int PushNoteScenarioTimerHash = PushNoteScenarioTimer.GetHashCode();
        private static readonly int PushNoteScenarioSevenTimerHash = PushNoteScenarioSevenTimer.GetHashCode();

        /// <summary>
        /// Handles land blockers; listeners are registered on park entry and removed on park exit,
        /// and blockers are instantiated when the editor loads.
        /// </summary>
        private ScenarioLandBlocker scenarioLandBlocker;
        /// <summary>
        /// 24 * 60 * 60 seconds.
        /// </summary>
        public const int            SecondsInDay = 86400;

        // list of all scenario is in the game
        public List<Scenario> Scenarios { get; set; }

        /// <summary>
        /// Cached wait objects reused by TimerUpdate on every loop pass instead of allocating a new
        /// WaitForSeconds each time.
        /// </summary>
        private WaitForSeconds wait1Second    = new WaitForSeconds(1);
        private WaitForSeconds wait30Second   = new WaitForSeconds(30);
        /// <summary>
        /// Loop flag for TimerUpdate; clearing it lets the coroutine end on its next pass.
        /// </summary>
        private bool           updateScenarioTimer;
        /// <summary>
        /// Handle of the running timer coroutine, kept so StartScenarioTimer never launches a
        /// second one and StopScenarioTimer can stop it.
        /// </summary>
        private IEnumerator timeManagerTimerCoroutine;

        // Callback Action
        public System.Action            OnScenarioEnded;
        public System.Action            OnScenarioClaimed;
        public System.Action            OnCancelScenario;
        public System.Action<ulong> OnScenarioCoinsCollectCalculated;

        public static ulong scenarioCoinsToCollect = 0;

        /// <summary>
        /// The integer value of each member is used as an index into both Scenarios and
        /// Account.Instance.ScenarioResults, so member order must match scenario database order;
        /// None (-1) means no active scenario.
        /// </summary>
        public enum ScenarioType
        {
            None = -1,
            ScenarioSmallBuildings = 0,
            ScenarioNoPriceChange,
            ScenarioNoDecoration,
            ScenarioPathMax,
            ScenarioFreeRides,
            ScenarioFoodFair,
            ScenarioEden,
            ScenarioGardenPark,
            ScenarioFunOverFood,
            ScenarioUtilitarianism,
        };

        // static key
        public static ScenarioType scenarioType = ScenarioType.None;
        /// <summary>
        /// Static selection of the active scenario; read by the analytics in HandleEvent and
        /// ClaimScenario, and reset to None when scenario files are deleted.
        /// </summary>
        public static bool shouldClaimScenario  = false;
        /// <summary>
        /// Despite its name this is a point in time: the scenario end, computed as StartTime plus
        /// Duration days, or null when no scenario has started.
        /// </summary>
        public        DateTime? TimeDuration
        {
            get { return timeDuration; }
        }

        // non static key
        public Scenario currentScenario;
        /// <summary>
        /// Backing field for TimeDuration; set when an in-progress save is loaded or when a
        /// scenario starts on park entry.
        /// </summary>
        private DateTime? timeDuration;

        private static ScenarioManager instance;

        /// <summary>
        /// Created lazily on first access; the constructor also registers the event observer, so
        /// the instance starts receiving game state events from that moment.
        /// </summary>
        public static ScenarioManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ScenarioManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Private so all access goes through Instance; registering here ties event handling to the
        /// singleton's lifetime.
        /// </summary>
        private ScenarioManager()
        {
            Scenarios = new List<Scenario>();
            EventSystem.Register(this, typeof(GameStateEvent));
            scenarioLandBlocker = new ScenarioLandBlocker();
        }

        private void OnDestroy()
        {
            EventSystem.Unregister(this, typeof(GameStateEvent));
        }

        /// <summary>
        /// Each Dispatch method invokes its callback only when something is subscribed, so firing
        /// with no listeners does nothing.
        /// </summary>
        void DispatchOnScenarioEnded()
        {
            if (OnScenarioEnded != null)
            {
                OnScenarioEnded.Invoke();
            }
        }

        void DispatchOnScenarioClaimed()
        {
            if (OnScenarioClaimed != null)
            {
                OnScenarioClaimed.Invoke();
            }
        }

        void DispatchOnCancelScenario()
        {
            if (OnCancelScenario != null)
            {
                OnCancelScenario.Invoke();
            }
        }

        void DispatchOnScenarioCoinsCollectCalculated(ulong coinsAmount)
        {
            if (OnScenarioCoinsCollectCalculated != null)
            {
                OnScenarioCoinsCollectCalculated.Invoke(coinsAmount);
            }
        }


        /// <summary>
        /// Chooses the subclass by comparing the data's identificationName to the enum member
        /// names; a name that matches no member, for example one added to the database but not to
        /// ScenarioType, falls through to ScenarioDefault.
        /// </summary>
        Scenario CreateSenario(ScenarioData scenarioData)
        {
            if (scenarioData.identificationName == ScenarioType.ScenarioSmallBuildings.ToString())
            {
                return new ScenarioSmallBuildings(scenarioData);
            }

            if (scenarioData.identificationName == ScenarioType.ScenarioNoDecoration.ToString())
            {
                return new ScenarioNoDecoration(scenarioData);
            }

            if (scenarioData.identificationName == ScenarioType.ScenarioNoPriceChange.ToString())
            {
                return new ScenarioNoPriceChange(scenarioData);
            }


            if (scenarioData.identificationName == ScenarioType.ScenarioPathMax.ToString())
            {
                return new ScenarioPathMax(scenarioData);
            }

            if (scenarioData.identificationName == ScenarioType.ScenarioFreeRides.ToString())
            {
                return new ScenarioFreeRides(scenarioData);
            }
            if (scenarioData.identificationName == ScenarioType.ScenarioFoodFair.ToString())
            {
                return new ScenarioFoodFair(scenarioData);
            }
            if (scenarioData.identificationName == ScenarioType.ScenarioEden.ToString())
            {
                return new ScenarioEden(scenarioData);
            }
            if (scenarioData.identificationName == ScenarioType.ScenarioGardenPark.ToString())
            {
                return new ScenarioGardenPark(scenarioData);
            }
            if (scenarioData.identificationName == ScenarioType.ScenarioFunOverFood.ToString())
            {
                return new ScenarioFunOverFood(scenarioData);
            }
            if (scenarioData.identificationName == ScenarioType.ScenarioUtilitarianism.ToString())
            {
                return new ScenarioUtilitarianism(scenarioData);
            }
            return new ScenarioDefault(scenarioData);
        }

        /// <summary>
        /// Must run before LoadScenarioData or Prepare, because both index into the Scenarios list
        /// this fills; calling it again rebuilds the list from scratch.
        /// </summary>
        public void Init()
        {
            ScenariosDatabase.InitScenarios();
            RewardDatabase.InitRewards();
            // Clears any remaining time left over from a previous session so Tick's last value is
            // not reported.
            ScenarioRemaningTime = null;

            Scenarios.Clear();
            for (int i = 0; i < ScenariosDatabase.scenarios.Count; ++i)
            {
                ScenarioData scenarioData = ScenariosDatabase.GetScenarioDataByID(i);
                // A missing entry is logged and skipped, so it adds nothing to Scenarios, and
                // every later scenario moves down one position in the list.
                if (scenarioData == null)
                {
                    DebugTools.LogError("ScenarioData number: " + i + " doesn't exist.");
                    continue;
                }

                // Each scenario gets its own save folder named after its identificationName, which
                // is also the key used for all of its save data.
                SaveManager.CreateSaveFolder(scenarioData.identificationName);

                Scenario scenario = CreateSenario(scenarioData);
                // Every scenario starts unstarted and idle; saved progress is restored later only
                // for the active one in LoadScenarioData.
                scenario.StartTime = null;
                scenario.CurrentStatus = Scenario.Status.Idle;

                Scenarios.Add(scenario);
            }
        }

        // function to access after player in scenario hub
        public void Prepare(int scenarioID)
        {
            // scenarioID is a position in Scenarios, and the status change is made in memory only;
            // the timer starts later, when the park is entered.
            currentScenario = Scenarios[scenarioID];
            currentScenario.CurrentStatus = Scenario.Status.InProgress;
        }

        public string GetCurrentScenarioIdentificationName()
        {
            if (currentScenario == null)
            {
                return null;
            }

            return currentScenario.IdentificationName;
        }

        public bool IsCurrentScenarioCompleted()
        {
            if (currentScenario == null)
            {
                return false;
            }

            return currentScenario.CurrentStatus == Scenario.Status.Completed;
        }

        public TimeSpan? ScenarioRemaningTime;
        /// <summary>
        /// Recomputes ScenarioRemaningTime and returns it, or null when there is no scenario, it is
        /// completed, server time is unavailable, or it has not started. Example: end at start + 7
        /// days, now at start + 6.5 days, result 12 hours. A negative span completes the scenario
        /// and also yields null.
        /// </summary>
        public TimeSpan? Tick()
        {
            if (currentScenario == null)
            {
                ScenarioRemaningTime = null;
                return null;
            }

            // if scenario status already Completed, so
            if (currentScenario.CurrentStatus == Scenario.Status.Completed)
            {
                ScenarioRemaningTime = null;
                return null;
            }

            // if we still in local datetime, just null.
            DateTime? now = DeLorean.TimeManager.Instance.GetDateTime();
            if (now == null)
            {
                ScenarioRemaningTime = null;
                return null;
            }

            // if scenario is not start yet.
            if (currentScenario.StartTime == null)
            {
                ScenarioRemaningTime = null;
                return null;
            }

            if (TimeDuration == null)
            {
                ScenarioRemaningTime = null;
                return null;
            }

            // End moment minus now; both are nullable, so the result is nullable, but the checks
            // above ensure both have values here.
            ScenarioRemaningTime = timeDuration - now;

            if (ScenarioRemaningTime.Value.TotalSeconds < 0)
            {
                // Checked again because the earlier guard does not cover a status changed
                // elsewhere between calls; it keeps CompleteScenario from running twice.
                if (currentScenario.CurrentStatus != Scenario.Status.Completed)
                {
                    CompleteScenario();
                }
                ScenarioRemaningTime = null;
                return null;
            }
            return ScenarioRemaningTime;
        }

        /// <summary>
        /// Expects the scenario type's integer value to be a valid index into Scenarios, which Init
        /// must have filled first; None only refreshes each scenario's previous goal status.
        /// </summary>
        public void LoadScenarioData(ScenarioType scenarioType)
        {
            int totalScenarios = Scenarios.Count;
            for (int i = 0; i < totalScenarios; ++i)
            {
                // Passes each scenario its own list position, which the scenario uses as its ID.
                Scenarios[i].SetPreviousGoalStatus(i);
            }

            if (scenarioType != ScenarioType.None)
            {
                // get scenario data
                int scenarioID = (int)scenarioType;
                currentScenario = Scenarios[scenarioID];

                // trying to load saved data
                ScenarioSaveData data = SaveData<Scenario, ScenarioSaveData>.LoadSaveData(false, currentScenario.IdentificationName);

                if (data != null)
                {
                    // Restores the saved start time and status; the stored status integer is cast
                    // straight back to Scenario.Status.
                    currentScenario.StartTime = JsonUtilityX.String2DateTime(data.startTime);
                    currentScenario.CurrentStatus = (Scenario.Status)data.status;

                    // Only an in-progress save gets its end moment rebuilt and its timer and
                    // reminders restarted; Idle or Completed saves leave timeDuration untouched.
                    if (currentScenario.CurrentStatus == Scenario.Status.InProgress)
                    {
                        // End = start + Duration days. For example, a start at midnight on day 0
                        // with Duration 14 gives an end at midnight on day 14.
                        timeDuration = new DateTime(currentScenario.StartTime.Value.Ticks).AddDays(currentScenario.Duration);
                        StartScenarioTimer();
                        SchedulePushNotification();
                    }
                }
                else
                {
                    // This is a fresh scenario
                    currentScenario.starting = true;
                }

                // trying to load goal data
                LoadScenarioGoalData();
            }
        }

        public void InitializeLandBlockerDatabase()
        {
            scenarioLandBlocker.InitializeDatabase();
        }

        /// <summary>
        /// Reads through the static instance rather than this, so it assumes the singleton is the
        /// object being loaded.
        /// </summary>
        private void LoadScenarioGoalData()
        {
            ScenarioGoalSaveData scenarioGoalData = SaveData<Scenario, ScenarioGoalSaveData>.LoadSaveData(false, instance.currentScenario.IdentificationName);

            if (scenarioGoalData != null)
            {
                // Copies saved goal status by position, so the saved list must not hold more goals
                // than the current scenario has.
                for (int goalIdx1 = 0, size1 = scenarioGoalData.listOfScenarioGoal.Count; goalIdx1 < size1; ++goalIdx1)
                {
                    instance.currentScenario.listOfScenarioGoal[goalIdx1].goalStatus = scenarioGoalData.listOfScenarioGoal[goalIdx1].goalStatus;
                    // Saved criteria replace the defaults only when the saved list is non-empty,
                    // which keeps the defaults when a save stored no criteria.
                    if (scenarioGoalData.listOfScenarioGoal[goalIdx1].listOfGoalCriteria != null && scenarioGoalData.listOfScenarioGoal[goalIdx1].listOfGoalCriteria.Count > 0)
                    {
                        instance.currentScenario.listOfScenarioGoal[goalIdx1].listOfGoalCriteria = scenarioGoalData.listOfScenarioGoal[goalIdx1].listOfGoalCriteria;
                    }
                }

                // When no gathered coins are recorded yet, takes the gather-coins progress from
                // the first in-progress goal that has it. The outer loop stops once a non-zero
                // amount has been found, so a goal with zero progress lets the search continue to
                // the next goal.
                if (instance.currentScenario.CoinsGatheredAmount == 0)
                {
                    foreach (ScenarioGoal scenarioGoal in instance.currentScenario.listOfScenarioGoal)
                    {
                        if (scenarioGoal.goalStatus == Scenario.ScenarioGoalStatus.InProgress)
                        {
                            foreach (GoalCriteria goalCriteria in scenarioGoal.listOfGoalCriteria)
                            {
                                // Criteria are matched by the hash of the gather-coins constant,
                                // boxed to object first; this must agree with how criteriaHash was
                                // produced when it was stored.
                                if (goalCriteria.criteriaHash == ((object)ScenarioConstants.GOAL_CRITERIA_GATHER_COINS).GetHashCode())
                                {
                                    instance.currentScenario.SetGatherCoinsValue(goalCriteria.goalProgress);
                                    break;
                                }
                            }

                            if (instance.currentScenario.CoinsGatheredAmount > 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves only the active scenario; the others hold no progress in memory.
        /// </summary>
        public void SaveScenarios()
        {
            if(currentScenario != null)
            {
                currentScenario.SaveData();
            }
        }

        /// <summary>
        /// Only GameStateEvent is handled, and only while a scenario park is being played with a
        /// current scenario set; other modes ignore these events.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is GameStateEvent)
            {
                if (!SystemManager.IsPlayingScenario() || currentScenario == null)
                {
                    return;
                }

                GameStateEvent evt = (GameStateEvent)gameEvent;

                // if player enter scenario park
                if (evt == GameStateEvent.ParkEntered)
                {
                    bool isScenarioStartingFirstTime = false;
                    // Sets the first start on park entry, but only once server time exists. The
                    // start is saved right away so a restart reloads the same end moment instead
                    // of starting a new countdown.
                    if (currentScenario.StartTime == null && DeLorean.TimeManager.Instance.GetDateTime() != null)
                    {
                        currentScenario.StartTime = DeLorean.TimeManager.Instance.GetDateTime();
                        timeDuration = new DateTime(currentScenario.StartTime.Value.Ticks).AddDays(currentScenario.Duration);
                        currentScenario.SaveData();
                        StartScenarioTimer();
                        SchedulePushNotification();
                        currentScenario.starting = true;
                        isScenarioStartingFirstTime = true;
                    }


                    // The length check guards the lookup; a result of 0 or more means this
                    // scenario has a recorded result from an earlier play.
                    bool isScenarioAlreadyCompleted = Account.Instance.ScenarioResults.Count > (int)scenarioType ? Account.Instance.ScenarioResults[(int)scenarioType] >= 0 : false;
                    int scenarioMinutesLeft = 0;
                    int scenarioHoursLeft = 0;
                    // Uses the remaining time from the most recent Tick; if no tick has run since
                    // the start, both values stay 0. Rounding is up, so 90.2 minutes left reports
                    // 91 minutes and 2 hours.
                    if (ScenarioRemaningTime != null && ScenarioRemaningTime.HasValue)
                    {
                        scenarioMinutesLeft = (int)Mathf.CeilToInt((float) ScenarioRemaningTime.Value.TotalMinutes);
                        scenarioHoursLeft = (int)Mathf.CeilToInt((float) ScenarioRemaningTime.Value.TotalHours);
                    }
                    scenarioLandBlocker.RegisterListeners();
                    AnalyticsWrapper.SendEvent(AnalyticsConstants.ScenarioParkLaunchEventName,
                            new Dictionary<string, object>()
                            {
                                {"scenarioLaunchIsNew", isScenarioStartingFirstTime},
                                {"scenarioLaunchCoins", Wallet.Instance.SoftCurrency},
                                {"scenarioLaunchTickets", Wallet.Instance.HardCurrency},
                                {"scenarioLaunchHearts", Wallet.Instance.HeartCurrency},
                                {"scenarioLaunchPlayerLevel", Account.Instance.PlayerLevel},
                                {"scenarioLaunchScenarioID", scenarioType.ToString()},
                                {"scenarioLaunchIsReplayed", isScenarioAlreadyCompleted},
                                {"scenarioLaunchTimeLeftMinute", scenarioMinutesLeft},
                                {"scenarioLaunchTimeLeftHour", scenarioHoursLeft},
                                {"scenarioLaunchGoal1Done", currentScenario.listOfScenarioGoal[0].goalStatus != Scenario.ScenarioGoalStatus.InProgress},
                                {"scenarioLaunchGoal2Done", currentScenario.listOfScenarioGoal[1].goalStatus != Scenario.ScenarioGoalStatus.InProgress},
                                {"scenarioLaunchGoal3Done", currentScenario.listOfScenarioGoal[2].goalStatus != Scenario.ScenarioGoalStatus.InProgress}
                            }, false);
                }
                else if (evt == GameStateEvent.ParkExited)
                {
                    // player exited all scenario
                    currentScenario.starting = false;
                    // Removes the blocker listeners that park entry registered.
                    scenarioLandBlocker.UnregisterListeners();
                }
                else if (evt == GameStateEvent.ParkEditorLoaded)
                {
                    scenarioLandBlocker.InstantiateLandBlockers();
                }
            }
        }

        /// <summary>
        /// Cancels both reminders first, so calling this again after a restart or a new start never
        /// leaves duplicate or stale reminders.
        /// </summary>
        public void SchedulePushNotification()
        {
            NotificationsManager.Instance.CancelNotification(PushNoteScenarioTimerHash);
            NotificationsManager.Instance.CancelNotification(PushNoteScenarioSevenTimerHash);

            if (timeDuration == null)
            {
                return;
            }

            // The one-day reminder fires 24 hours before the end moment.
            var time = ((DateTime) timeDuration).AddDays(-1);

            // don't schedule if it's in the past
            if (!DeLorean.TimeManager.Instance.IsDateTimeInTheFuture(time))
            {
                // Returning here also skips the seven-day reminder, which is even earlier and so
                // also past.
                return;
            }

            NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Scenario, time,
                Localization.Instance.GetLocalizedString(PushNoteScenarioTimer), PushNoteScenarioTimerHash);

            // The seven-day reminder is only scheduled when it is still in the future. For
            // example, with a 5-day scenario it would fall before the start, so only the one-day
            // reminder is set.
            time = ((DateTime)timeDuration).AddDays(-7);


            // don't schedule if it's in the past
            if (!DeLorean.TimeManager.Instance.IsDateTimeInTheFuture(time))
            {
                return;
            }
            NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Scenario, time,
                Localization.Instance.GetLocalizedString(PushNoteScenarioSevenTimer), PushNoteScenarioSevenTimerHash);
        }

        // Function for completing scenario

        /// Unlock new scenario.
        private void UnlockNextScenario()
        {
            // Unlocks another scenario only the first time this one is finished; a negative result
            // means it has none yet. This must run before UpdateScenarioResult, which writes that
            // result.
            if (Account.Instance.ScenarioResults[(int)Account.Instance.ActiveScenario] < 0)
            {
                Account.Instance.AddUnlockedScenario();
            }
        }

        // Update past scenario result after finish scenario.
        private void UpdateScenarioResult()
        {
            // Stores the number of leading finished goals as this scenario's result.
            int winningTier = GetCurrentScenarioWinningTier();

            Account.Instance.AddNewScenarioResult((int)Account.Instance.ActiveScenario, winningTier);
        }
        /// <summary>
        /// Counts goals from the start of the list until the first one still in progress. For
        /// example, [Claimed, Completed, InProgress] gives 2 and [InProgress, Completed, Completed]
        /// gives 0. Returns 0 without a current scenario.
        /// </summary>
        public int GetCurrentScenarioWinningTier()
        {
            if (currentScenario == null)
            {
                return 0;
            }

            // Get Last Goal that already claimed
            int winningTier = 0;
            foreach (ScenarioGoal goal in currentScenario.listOfScenarioGoal)
            {
                if (goal.goalStatus == Scenario.ScenarioGoalStatus.InProgress)
                {
                    break;
                }
                winningTier += 1;
            }
            return winningTier;
        }

        /// <summary>
        /// Reads ActiveScenario before clearing it, so it must come after every step that indexes
        /// by the active scenario.
        /// </summary>
        public void ResetScenarioStatus()
        {
            int scenarioID = (int)Account.Instance.ActiveScenario;
            Scenarios[scenarioID].ResetScenarioData(scenarioID);

            // no any scenario active yet
            Account.Instance.ScenarioResearchTimeDone = null;
            Account.Instance.ActiveScenario = ScenarioType.None;
        }

        /// <summary>
        /// Starts deleting on the server with the callback and removes local files right away. With
        /// nothing to delete, the callback runs directly. Either way the selection is cleared at
        /// once, so later code must not rely on currentScenario.
        /// </summary>
        void DeleteScenarioFiles(System.Action callbackAction = null)
        {
            List<string> scenarioSaveFiles = SaveManager.GetScenarioSaveFiles(false);
            if (scenarioSaveFiles != null && scenarioSaveFiles.Count > 0)
            {
                SocialPlatformsManager.Instance.DeleteScenarioDataFromServer(scenarioSaveFiles, callbackAction);

                SaveManager.DeleteScenarioSaveFiles(scenarioSaveFiles);
            }
            else
            {
                callbackAction();
            }

            scenarioType = ScenarioType.None;
            currentScenario = null;
        }

        /// function that triggered when player finish the Scenario
        public void CompleteScenario()
        {
            // The status is set first, so Tick and callers see the scenario as completed even
            // while goal monitoring and the timer shut down. The data is saved last so the
            // completed state is stored.
            currentScenario.CurrentStatus = Scenario.Status.Completed;
            currentScenario.StopGoalMonitoring();
            StopScenarioTimer();
            DispatchOnScenarioEnded();
            currentScenario.SaveData();
        }

        /// <summary>
        /// Order matters: analytics read the goal states before reset; unlock and result read
        /// ActiveScenario before ResetScenarioStatus clears it. The server save then chains to file
        /// deletion and finally to OnScenarioClaimed.
        /// </summary>
        public void ClaimScenario()
        {
            // get data of amount of research
            int numberOfResearch = 0;
            string scenarioIdentification = currentScenario.IdentificationName;

            // The research count is only used for analytics and defaults to 0 when no research
            // save exists.
            ScenarioResearchSaveData scenarioResearchSaveData = SaveData<ScenarioResearchManager, ScenarioResearchSaveData>.LoadSaveData(false, scenarioIdentification);
            if (scenarioResearchSaveData != null)
            {
                numberOfResearch = scenarioResearchSaveData.researchCount;
                scenarioResearchSaveData = null;
            }

            AnalyticsWrapper.SendEvent(AnalyticsConstants.ScenarioEndEventName,
                    new Dictionary<string, object>()
                    {
                        {"scenarioEndPlayerLevel", Account.Instance.PlayerLevel},
                        {"scenarioEndScenarioID", scenarioType.ToString()},
                        {"scenarioEndGoal1State", currentScenario.listOfScenarioGoal[0].goalStatus.ToString()},
                        {"scenarioEndGoal2State", currentScenario.listOfScenarioGoal[1].goalStatus.ToString()},
                        {"scenarioEndGoal3State", currentScenario.listOfScenarioGoal[2].goalStatus.ToString()},
                        {"scenarioEndNumberResearch", numberOfResearch},
                    }, false);

            UnlockNextScenario();
            UpdateScenarioResult();
            ResetScenarioStatus();
            ParkHubIconMarkersManager.Instance.UpdateParkHubScenarioIconMarkersState(-1);

            // UploadCallback runs after the server save and starts the deletion step.
            DoServerSave(UploadCallback);
        }

        public void DoServerSave(System.Action callbackAction = null)
        {
            CoroutineRunner.RunCoroutine(DoServerSaveCoroutine(callbackAction));
        }

        /// <summary>
        /// Waits one second before asking the social platform to save, and passes the callback
        /// along so the next step runs once saving is done.
        /// </summary>
        IEnumerator DoServerSaveCoroutine(System.Action callbackAction = null)
        {
            yield return new WaitForSeconds(1.0f);

            SocialPlatformsManager.Instance.DoServerSave(callbackAction);
        }

        /// <summary>
        /// Second step of claim and hub completion: deletes scenario files, then DeleteCallback
        /// finishes.
        /// </summary>
        void UploadCallback()
        {
            DeleteScenarioFiles(DeleteCallback);
        }

        void DeleteCallback()
        {
            // Stops the timer again as a final step, since the claim path itself does not stop it,
            // before listeners hear that the claim is complete.
            StopScenarioTimer();
            DispatchOnScenarioClaimed();
        }

        // Function that activate when player cancel Scenario
        public void CancelScenario()
        {
            // Analytics are sent only when a scenario is loaded; the reset, the server save and
            // the callbacks run in any case.
            if (currentScenario != null)
            {
                // get data of amount of research
                int numberOfResearch = 0;
                string scenarioIdentification = currentScenario.IdentificationName;
                                
                ScenarioResearchSaveData scenarioResearchSaveData = SaveData<ScenarioResearchManager, ScenarioResearchSaveData>.LoadSaveData(false, scenarioIdentification);
                if (scenarioResearchSaveData != null)
                {
                    numberOfResearch = scenarioResearchSaveData.researchCount;
                    scenarioResearchSaveData = null;
                }

                int scenarioDaysLeft = 0;
                if (ScenarioRemaningTime != null && ScenarioRemaningTime.HasValue)
                {
                    // Rounds up, so 2.1 days left reports 3.
                    scenarioDaysLeft = (int)Mathf.CeilToInt((float) ScenarioRemaningTime.Value.TotalDays);
                }
                
                AnalyticsWrapper.SendEvent(AnalyticsConstants.ScenarioCancelEventName,
                        new Dictionary<string, object>()
                        {
                            {"scenarioCancelPlayerLevel", Account.Instance.PlayerLevel},
                            {"scenarioCancelScenarioID", Account.Instance.ActiveScenario.ToString()},
                            {"scenarioCancelTimeLeftDays", scenarioDaysLeft},
                            {"scenarioCancelNumberResearch", numberOfResearch}
                        }, false);
            }
            
            StopScenarioTimer();
            ResetScenarioStatus();
            ParkHubIconMarkersManager.Instance.UpdateParkHubScenarioIconMarkersState(-1);

            // Chain: server save, then CancelUploadCallback deletes files and clears reminders,
            // then CancelDeleteCallback fires OnCancelScenario.
            DoServerSave(CancelUploadCallback);
        }

        public void OpenScenarioSummaryPopup()
        {
            // Shows nothing when the scenario has no extended description ID; the dialog title
            // comes from the name ID.
            if (currentScenario.LocExtendedDescID != null)
            {
                Localization loc = Localization.Instance;
                GameDialog popup = new GameDialog(loc.GetLocalizedString(currentScenario.LocExtendedDescID));
                popup.title = loc.GetLocalizedString(currentScenario.LocNameID);
                ViewManager.Instance.AddView(ViewEnum.GameDialog, popup);
            }
        }

        void CancelUploadCallback()
        {
            DeleteScenarioFiles(CancelDeleteCallback);

            // The reminders are cancelled here, after the upload, rather than in CancelScenario
            // itself.
            NotificationsManager.Instance.CancelNotification(PushNoteScenarioTimerHash);
            NotificationsManager.Instance.CancelNotification(PushNoteScenarioSevenTimerHash);
        }

        void CancelDeleteCallback()
        {
            DispatchOnCancelScenario();
        }

        /// <summary>
        /// Marks the target goal and every goal before it as Completed, leaving Claimed goals as
        /// they are. For example, goalIndex 1 in three goals updates goals 0 and 1 and leaves goal
        /// 2 alone. The save flag is passed to SaveGoalData unchanged.
        /// </summary>
        public void CompleteScenarioGoal(int goalIndex)
        {
            // set complete goal from target index and all previous goal.
            for (int indexGoal = 0; indexGoal < currentScenario.listOfScenarioGoal.Count; ++indexGoal)
            {
                if (indexGoal <= goalIndex)
                {
                    if(currentScenario.listOfScenarioGoal[indexGoal].goalStatus != Scenario.ScenarioGoalStatus.Claimed)
                    {
                        currentScenario.listOfScenarioGoal[indexGoal].goalStatus = Scenario.ScenarioGoalStatus.Completed;
                    }
                }
            }
            currentScenario.SaveGoalData(true);
        }

        /// <summary>
        /// Finishes a scenario from the hub with tier 0 whatever its goals. It mirrors
        /// UnlockNextScenario, UpdateScenarioResult and ResetScenarioStatus but uses the given ID
        /// instead of ActiveScenario. It shares UploadCallback, so OnScenarioClaimed fires at the
        /// end.
        /// </summary>
        public void CompleteScenarioFromHUB(int scenarioID)
        {
            if (Account.Instance.ScenarioResults[scenarioID] < 0)
            {
                Account.Instance.AddUnlockedScenario();
            }

            Account.Instance.AddNewScenarioResult(scenarioID, 0);
            Scenarios[scenarioID].ResetScenarioData(scenarioID);
            Account.Instance.ScenarioResearchTimeDone = null;

            // no any scenario active yet
            Account.Instance.ActiveScenario = ScenarioType.None;
            ParkHubIconMarkersManager.Instance.UpdateParkHubScenarioIconMarkersState(-1);

            DoServerSave(UploadCallback);
        }

        /// <summary>
        /// A scenario's own size applies only while playing it; water park and normal parks both
        /// use 64.
        /// </summary>
        public int GetLevelWidth()
        {
            if (SystemManager.IsPlayingScenario())
            {
                return currentScenario.GetLevelWidth();
            }
            if (SystemManager.IsPlayingWaterPark())
            {
                return 64;
            }
            // non-scenario mode
            return 64;
        }

        public int GetLevelHeight()
        {
            if (SystemManager.IsPlayingScenario())
            {
                return currentScenario.GetLevelHeight();
            }

            if (SystemManager.IsPlayingWaterPark())
            {
                return 64;
            }

            // non-scenario mode
            return 64;
        }

        /// <summary>
        /// Forwards a gathered-coins value only while playing a scenario, and only when the
        /// scenario's current amount is not negative.
        /// </summary>
        public void SetGatherCoinsAmountGoal(int amount)
        {
            if (SystemManager.IsPlayingScenario() && currentScenario.CoinsGatheredAmount >= 0)
            {
                currentScenario.SetGatherCoinsValue(amount);
            }
        }

        /// <summary>
        /// Scenarios decide per landmark, the water park allows only the train station, and other
        /// modes allow every landmark.
        /// </summary>
        public bool IsLandmarkAvailable(LandmarksIconMarkerManager.LandmarksMarker landmarksMarker)
        {
            if (SystemManager.IsPlayingScenario())
            {
                return currentScenario.IsLandmarkAvailable(landmarksMarker);
            }

            if (SystemManager.IsPlayingWaterPark())
            {
                return landmarksMarker == LandmarksIconMarkerManager.LandmarksMarker.TrainStation;
            }

            // non-scenario mode
            return true;
        }

        /// <summary>
        /// Can be called repeatedly: the flag is always set, but a second coroutine is never
        /// started while one handle is held.
        /// </summary>
        public void StartScenarioTimer()
        {
            updateScenarioTimer = true;
            if (timeManagerTimerCoroutine == null)
            {
                timeManagerTimerCoroutine = TimerUpdate();
                CoroutineRunner.RunCoroutine(timeManagerTimerCoroutine);
            }
        }

        public void StopScenarioTimer()
        {
            updateScenarioTimer = false;
            if (timeManagerTimerCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(timeManagerTimerCoroutine);
                timeManagerTimerCoroutine = null;
            }
            // Also clears the last remaining time, so readers such as the analytics see no
            // countdown once the timer stops.
            ScenarioRemaningTime = null;
        }


        public void GetScenarioCoinsCollect()
        {
            CoroutineRunner.RunCoroutine(GetScenarioCoinsCollectCoroutine());
        }

        /// <summary>
        /// Waits one frame, then totals collectable cash plus refund values and reports the total
        /// through OnScenarioCoinsCollectCalculated. Outside both the scenario park and the hub, it
        /// reports 0.
        /// </summary>
        IEnumerator GetScenarioCoinsCollectCoroutine()
        {
            yield return null;

            ulong coinsToCollect = 0;

            if (SystemManager.IsPlayingScenario())
            {
                List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntities();
                for (int i = 0, size = parkEntities.Count; i < size; ++i)
                {
                    ParkEntity parkEntity = parkEntities[i];
                    CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
                    if (collectableBrick != null)
                    {
                        // Add Cash directly Without Animation
                        collectableBrick.AddCash();
                        coinsToCollect += (ulong) Mathf.FloorToInt(collectableBrick.Cash);
                    }

                    coinsToCollect += parkEntity.GetRefundAmount();
                }

                // count for tickets gate
                ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
                if (parkEntrance != null)
                {
                    parkEntrance.AddCash();
                    coinsToCollect += (ulong)Mathf.FloorToInt(parkEntrance.Cash);
                }
            }
            else if (SystemManager.IsInParkHub())
            {
                ViewManager.Instance.AddView(ViewEnum.UILoadingScreenViews, null);
                
                //PARK HUB only need card inventory
                CardInventory.Instance.LoadAbstractCardInventory(currentScenario.IdentificationName, GameStatus.Scenario);
                BaseCoasterData.ComputeAllCoasterStats();
                yield return null;

                SimulationManager.Instance.LoadAbstractSimulation(currentScenario.IdentificationName, GameStatus.Scenario);
                LandmarksManager.Instance.LoadAbstractLandmarks(currentScenario.IdentificationName, GameStatus.Scenario);
                yield return null;

                ParkManager.AbstractParkEntitiesLoaded loaded = ParkManager.LoadAbstractParkEntities(currentScenario.IdentificationName);
                if (loaded.parkEntities != null)
                {
                    // so we wont bring temp park into current park, if we are not in the edit mode.
                    for (int i = 0, size = loaded.parkEntities.Count; i < size; ++i)
                    {
                        ParkEntity parkEntity = loaded.parkEntities[i];
                        CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
                        if (collectableBrick != null)
                        {
                            coinsToCollect += (ulong) Mathf.FloorToInt(collectableBrick.Cash);
                        }

                        coinsToCollect += parkEntity.GetRefundAmount();
                        // Yields one frame after every fourth entity (i = 4, 8, 12, ...) to keep
                        // long entity lists from stalling a single frame.
                        if (i > 0 && (i % 4 == 0))
                        {
                            yield return null;
                        }
                    }
                }

                if (loaded.parkEntranceCash > 0)
                {
                    coinsToCollect += (ulong)loaded.parkEntranceCash;
                }

                // Releases the abstract data loaded above and removes the loading screen before
                // the total is reported.
                CardInventory.Instance.Dispose();
                CardDatabase.Dispose();
                SimulationManager.Instance.Dispose();
                LandmarksManager.Instance.Dispose();
                ViewManager.Instance.RemoveView(ViewEnum.UILoadingScreenViews);
            }

            DispatchOnScenarioCoinsCollectCalculated(coinsToCollect);
        }

        /// <summary>
        /// For each scenario with result r greater than 0, goes through the reward lists of goals 0
        /// to r-1 and collects card IDs that exist but are not owned. For example, r = 2 covers the
        /// rewards of the first two goals. Every ID found is queued on the account, and the method
        /// returns whether any were found.
        /// </summary>
        public bool ShouldGiveRewardSkin()
        {
            List<string> rewardSkinIDs = new List<string>();

            // how many the scenario unlocked and complete
            int scenarioUnlocked = 0;

            for (int scenarioIndex = 0, scenarioCount = Account.Instance.ScenarioResults.Count; scenarioIndex < scenarioCount; ++scenarioIndex)
            {
                scenarioUnlocked = Account.Instance.ScenarioResults[scenarioIndex];

                if (scenarioUnlocked <= 0)
                {
                    continue;
                }

                for (int goalIndex = 0, goalCount = scenarioUnlocked; goalIndex < goalCount; ++goalIndex)
                {
                    // Uses the same index for ScenarioResults and Scenarios, and expects at least
                    // r reward lists for each scenario.
                    foreach (var reward in Scenarios[scenarioIndex].listOfScenarioRewards[goalIndex])
                    {
                        if (reward.type == RewardTypeEnum.Card)
                        {
                            foreach (string cardID in reward.card)
                            {
                                BaseCardData baseCardData = CardDatabase.GetCardByIdentificationName(cardID);
                                if (baseCardData != null && baseCardData.ownedCard == null)
                                {
                                    rewardSkinIDs.Add(cardID);
                                }
                            }
                        }
                    }
                }
            }

            Account.Instance.AddScenarioCardsToGive(rewardSkinIDs);
            return rewardSkinIDs.Count > 0;
        }

    /// <summary>
    /// Ticks while the flag stays set: every 30 seconds while at least an hour remains, counting
    /// the Days and Hours parts of the span, and every second in the last hour or when there is no
    /// countdown. For example, 0 days 0 hours 45 minutes left means 1-second ticks, so completion
    /// is noticed within about a second.
    /// </summary>
    IEnumerator TimerUpdate()
    {
        while (updateScenarioTimer)
        {
            TimeSpan? span = Tick();
            
            if (span != null && span.HasValue)
            {
                if (span.Value.Days > 0 || span.Value.Hours > 0)
                {
                    yield return wait30Second;
                }
                else
                {
                    yield return wait1Second;
                }
            }
            else
            {
                yield return wait1Second;
            }
        }
    }
}
}
