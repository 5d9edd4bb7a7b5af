/*
 * Keeps a game clock anchored to a server time fetched through a PlayFab cloud script, and
 * advances it locally with a Stopwatch between fetches. It also offers helpers for elapsed-time
 * and deadline checks against that clock. A fetch starts on Awake and on every return from pause
 * or focus loss. Each fetch waits for an internet check and for PlayFab authentication, then tries
 * the cloud script up to amountOfRetries times before closing the game. While offline, GetDateTime
 * serves the time saved at pause, or null if none was saved. When a response arrives after a
 * pause, the gap since that saved time can trigger a forced park reload, and the time factor
 * drives only Unity's Time.timeScale.
 */
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Evrivik.RCTM.DeLorean
{ 
	public class TimeManager : MonoBehaviour
    {
		private static readonly string ErrorTitle = "error_title_data_problem";
		private static readonly string ErrorMessage = "TimeManager:GetDateTimeFromPlayfab";
		private static readonly string ErrorInternetTitle = "error_no_internet_connection";
		private static readonly string popup__social__retry_connection__message = "popup__social__retry_connection__message";


		// FIELDS

		private float timeFactor = 1.0f;
        private DateTime? dateTime = null;
		private DateTime? previousDateTime = null;
        private Stopwatch chrono;
        private Stopwatch ping;
        private bool online = false;
        private int amountOfRetries = 3;
        private static TimeManager instance = null;


		// CONSTRUCTOR

		public TimeManager ()
		{
		}
		 
		// PROPERTIES

		public static TimeManager Instance {
			// Lazily creates a GameObject carrying this component on first access and resets
			// Time.timeScale. DontDestroyOnLoad keeps the clock alive across scene loads, and
			// adding the component runs Awake, which starts the first server request.
			get { 
				if (instance == null) {
					Time.timeScale = 1.0f;  // set scalefactor to 1.0 at creation of TimeManager
					GameObject objTimeManager = new GameObject("TimeManager", typeof(RectTransform));
					instance = objTimeManager.AddComponent<TimeManager>();
					DontDestroyOnLoad(objTimeManager);
				}
				return instance;
			}

		}
	 

        // METHODS
        #region MonoBehaviour
        public void Awake()
        {
            // The first request skips the cached internet-check result and goes straight to
            // waiting for PlayFab.
            RequestDateTimeServer(true);
        }

        #endregion

        #region Singleton

        public void Initialize()
        {
        }

        #endregion

        #region Editor

        /// <summary>
        /// Losing focus is handled exactly like pausing, and regaining focus like resuming.
        /// </summary>
        private void OnApplicationFocus(bool focusStatus)
        {
            OnApplicationPause(!focusStatus);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // Going to pause mode
                if (previousDateTime == null)
                {
                    // Only the first pause records the time, so further pause or focus-loss events
                    // keep the earliest value; it stays set until ResultDateTime consumes it after
                    // a fresh server time.
                    previousDateTime = GetDateTimeDirectly();
                }

                // Clearing online makes GetDateTime return the pause snapshot, and clearing
                // dateTime stops the live clock until the server answers again.
                online = false;

                dateTime = null;
            }
            else
            {
                // Going back from pause mode
                RequestDateTimeServer();
            }
        }
        #endregion


        private void RequestDateTimeServer(bool bypassInternetConnectionCheck = false)
        {
            // The live clock is cleared before the request, so GetDateTimeDirectly returns null
            // until the cloud script answers.
            SetServerDateTime(null);
            CoroutineRunner.RunCoroutine(RunRequestDateTimeServer(bypassInternetConnectionCheck));
        }

        private IEnumerator RunRequestDateTimeServer(bool bypassInternetConnectionCheck)
        {
            if (bypassInternetConnectionCheck)
            {
                CheckPlayfabConnectionAndContinue();
            }
            else
            {
                // When the last check failed, this polls each frame until a new check can be
                // started with the retry popup message, then until checkingDone. If the connection
                // is still absent, the coroutine ends without requesting the time.
                if (!ConnectionManager.GetLastInternetConnectionCheckResult())
                {
                    while (!ConnectionManager.StartCheckForInternetConnection(popup__social__retry_connection__message))
                    {
                        yield return null;
                    }

                    while (!ConnectionManager.checkingDone)
                    {
                        yield return null;
                    }
                }

                if (ConnectionManager.GetLastInternetConnectionCheckResult())
                {
                    // playfab must connect using google/fb credentials because the method Playfab.ExecuteCloudScript does not work if player does not have user
                    // this is why we listen an event

                    CheckPlayfabConnectionAndContinue();
                }
            }
        }

        private void CheckPlayfabConnectionAndContinue()
        {
            if (SocialPlatformsManager.Instance.IsPlayfabConnected())
            {
                // Removing any earlier subscription keeps the event from calling the handler a
                // second time once PlayFab is already connected; otherwise the handler waits for
                // the authentication event.
                SocialEventManager.OnPlayfabAuthenticated -= OnPlayfabAuthenticated;
                OnPlayfabAuthenticated(true);
            }
            else
            {
                SocialEventManager.OnPlayfabAuthenticated += OnPlayfabAuthenticated;
            }
        }

        private void OnPlayfabAuthenticated(bool success)
        {
            // A failed authentication does nothing here, and the handler stays subscribed for a
            // later event.
            if (success)
            {
                CheckInternetConnection(amountOfRetries);
                // ping times the round trip and is stopped when ResultDateTime receives a JSON
                // result.
                ping = Stopwatch.StartNew();
            }
        }

        private void CheckInternetConnection(int retries)
        {
            CoroutineRunner.RunCoroutine(CheckInternetConnectionAndGetDateTime(retries));
        }

        private IEnumerator CheckInternetConnectionAndGetDateTime(int retries)
        {
            if (!ConnectionManager.GetLastInternetConnectionCheckResult())
            {
                // This is the same wait as in RunRequestDateTimeServer but without a popup
                // message, and here a failed check closes the game instead of ending silently.
                while (!ConnectionManager.StartCheckForInternetConnection(string.Empty))
                {
                    yield return null;
                }

                while (!ConnectionManager.checkingDone)
                {
                    yield return null;
                }
            }

            if (!ConnectionManager.GetLastInternetConnectionCheckResult())
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(ErrorInternetTitle), ErrorMessage);
            }
            else
            {
                GetDateTimeWithRetries(retries);
            }
        }

        private void GetDateTimeWithRetries(int retries)
        {
            if (retries > 0)
            {
                // The failure callback decrements and recurses, so amountOfRetries of 3 gives at
                // most three attempts (3, 2, 1), after which 0 closes the game. A success passes
                // no callback and ends the chain, though ResultDateTime may restart it.
                GetDateTimeFromPlayfab(null, () => GetDateTimeWithRetries(--retries));
            }
            else
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
            }
        }

        public void GetDateTimeFromPlayfab(Action OnSuccessAction = null, Action OnFailAction = null)
        {
            try
            {
                ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
                {
                    FunctionName = "GetDateTime"
                };

                // The result and error lambdas run when PlayFab answers and call the caller's
                // actions after ResultDateTime or ResultDateTimeError. The catch below covers only
                // exceptions thrown while issuing the request, and routes them to the failure
                // action.
                PlayFabClientAPI.ExecuteCloudScript(
                    request,
                    result =>
                    {
                        ResultDateTime(result);

                        if (OnSuccessAction != null)
                        {
                            OnSuccessAction();
                        }
                    },
                    error =>
                    {
                        ResultDateTimeError(error);

                        if (OnFailAction != null)
                        {
                            OnFailAction();
                        }
                    });
            }
            catch (Exception)
            {
                if (OnFailAction != null)
                {
                    OnFailAction();
                }
            }
        }
        

        private void ResultDateTimeError(PlayFabError error)
        {
        }

        private void ResultDateTime(ExecuteCloudScriptResult result)
        {
            // A null result, a missing "messageValue", or text that is not a number each restart
            // the retry chain with the full amountOfRetries count.
            JsonObject jsonResult = (JsonObject)result.FunctionResult;

            if (jsonResult != null)
            {
                ping.Stop();
                jsonResult.TryGetValue("messageValue", out object time);

                string data = (string)time;
                double milliSecondsTimestamp = 0;

                if (double.TryParse(data, out milliSecondsTimestamp))
                {
                    // The value is read as milliseconds since the Unix epoch in UTC; for example,
                    // "1500" becomes the epoch plus 1.5 seconds.
                    DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliSecondsTimestamp);

                    SetServerDateTime(dateTime);
                    // online is set only after a valid server time, so from here GetDateTime
                    // switches from the pause snapshot to the live clock.
                    online = true;

                    if (this.dateTime != null && previousDateTime != null)
                    {
                        // Because GetDateTime is now live, this compares the fresh server time
                        // against the time saved at pause. For example, paused at 10:00 with the
                        // server at 10:45 and a threshold of 30 minutes, 45 > 30, so the reload is
                        // requested; the snapshot is then cleared so the next pause records a new
                        // one.
                        if (IsTimeOver(SimulationParameters.GetForceReloadDeltaTimeInMinutes(), previousDateTime))
                        {
                            SocialPlatformsManager.Instance.ExecuteChecksBeforeForcedReload();
                            EventSystem.Dispatch(GameStateEvent.ReloadParkRequested);
                        }

                        previousDateTime = null;
                    }
                }
                else
                {
					GetDateTimeWithRetries(amountOfRetries);
                }
            }
            else
            {
				GetDateTimeWithRetries(amountOfRetries);
			}
        }

    


    private void SetServerDateTime(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                // Restarting the stopwatch makes the stored time the base to which elapsed real
                // time is added.
                chrono = Stopwatch.StartNew();
            }
            else
            {
                chrono = null;
            }

            this.dateTime = dateTime;
        }

        private void RefreshTimeScale()
        {
            // Factors 0, 0.5 and 1 map directly, and others map logarithmically. For example, 60
            // gives ln 60 / ln 86400 ≈ 0.360, times 100 plus 1 ≈ 37.0; a factor of 86400 would
            // give 101, clamped to 100, and 0.25 gives about -11.2, clamped to 0.
            if (timeFactor == 0)
            {
                Time.timeScale = 0.0f;
                return;
            }
            else if (timeFactor == 0.5f)
            {
                Time.timeScale = 0.5f;
                return;
            }
            else if (timeFactor == 1.0f)
            {
                Time.timeScale = 1.0f;
                return;
            }

            Time.timeScale = Mathf.Clamp((Mathf.Log(timeFactor) / Mathf.Log(86400.0f)) * 100.0f + 1, 0.0f, 100.0f);
        }

        // In this method the time does not change if time is paused; it depends of DateTimeChrono only
        private DateTime? GetDateTimeDirectly()
        {
            if (dateTime != null && chrono != null)
            {
                // timeFactor plays no part here, so the clock always advances at wall-clock rate.
                return dateTime.Value.AddSeconds(chrono.Elapsed.TotalSeconds);
            }

            return null;
        }

        #region Public methods
        public void ForceDateTime(string datetime)
        {
            // The parsed result is read with .Value, so the string must parse to a non-null date.
            ForceDateTime(JsonUtilityX.String2DateTime(datetime).Value);            
        }

       

        public void ForceDateTime(DateTime datetime)
        {
            // This replaces the server base and restarts the stopwatch without touching online, so
            // while offline GetDateTime still returns the pause snapshot.
            SetServerDateTime(datetime);
        }

        public void ForceRequestDateTime()
        {
            RequestDateTimeServer();
        }

        public void SetTimeFactor(float factor)
        {
            // Rebasing to the current computed time makes the change count from now; if the clock
            // is unknown, this stores null and stops it.
            SetServerDateTime(GetDateTimeDirectly());
            timeFactor = factor;
            RefreshTimeScale();
					
        }

        public float GetTimeFactor()
        {
            return timeFactor;
        }

        public DateTime? GetDateTime()
        {
            if (!online)
            {
                return previousDateTime;
            }
            else
            {
                return GetDateTimeDirectly();
            }
        }

        /**
         * Returns delta time in minutes (double)!!
         * Also sets providing val. to new value.
         * */
        public double GetDeltaTime(ref DateTime? lastTime)
        {
            // Returns the minutes since lastTime and moves lastTime to now. A first call with a
            // null lastTime only stores the time and returns 0, and an unknown clock returns 0 and
            // leaves lastTime untouched.
            DateTime? time = GetDateTime();

            if (time != null)
            {
                TimeSpan? timespan = null;

                if (lastTime != null)
                {
                    timespan = time.Value.Subtract(lastTime.Value);
                }

                lastTime = time;

                if (timespan != null)
                {
                    return timespan.Value.TotalMinutes;
                }
            }

            return 0;
        }

        public double GetDeltaTime(DateTime? time, DateTime? lastTime)
        {
            // Either argument being null gives 0, and a lastTime later than time gives a negative
            // result.
            if (time != null)
            {
                TimeSpan? timespan = null;

                if (lastTime != null)
                {
                    timespan = time.Value.Subtract(lastTime.Value);
                }

                if (timespan != null)
                {
                    return timespan.Value.TotalMinutes;
                }
            }

            return 0;
        }

        public bool GetTimeInSecondsOver(float waitTimeInSeconds, ref DateTime? lastTime)
        {
            DateTime? time = GetDateTime();

            if (time != null)
            {
                TimeSpan? timespan = null;

                if (lastTime != null)
                {
                    timespan = time.Value.Subtract(lastTime.Value);
                }

                if (timespan != null)
                {
                    // lastTime moves only when the wait is strictly exceeded or when it starts as
                    // null, so it marks the last trigger rather than the last call. For example,
                    // with a 5-second wait, lastTime 6 s ago returns true and resets; 4 s ago
                    // returns false and keeps it.
                    if (timespan.Value.TotalSeconds > waitTimeInSeconds)
                    {
                        lastTime = time;
                        return true;
                    }
                }

                if (lastTime == null)
                {
                    lastTime = time;
                }
            }

            return false;
        }

        public bool GetTimeOver(float waitTimeInMinute, ref DateTime? lastTime)
        {
            DateTime? time = GetDateTime();

            if (time != null)
            {
                TimeSpan? timespan = null;

                if (lastTime != null)
                {
                    timespan = time.Value.Subtract(lastTime.Value);
                }

                if (timespan != null)
                {
                    // This follows the same rule as GetTimeInSecondsOver, measured in minutes.
                    if (timespan.Value.TotalMinutes > waitTimeInMinute)
                    {
                        lastTime = time;
                        return true;
                    }
                }

                if (lastTime == null)
                {
                    lastTime = time;
                }
            }

            return false;
        }

        public bool IsTimeOver(float waitTimeInMinute, DateTime? lastTime)
        {
            // Nothing is updated here, and a null lastTime or an unknown clock returns false.
            if (lastTime != null)
            {
                DateTime? time = GetDateTime();

                if (time != null)
                {
                    TimeSpan? timespan = time.Value.Subtract(lastTime.Value);

                    if (timespan != null)
                    {
                        if (timespan.Value.TotalMinutes > waitTimeInMinute)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public DateTime? GetDateTimeForWaitTime(float waitTimeInMinute, DateTime? startTime)
        {
            // A zero wait returns the start time, or now when there is no start. Otherwise the
            // wait is added to the start, or to now, which stays null while the clock is unknown.
            if(!startTime.HasValue && waitTimeInMinute == 0)
            {
                return GetDateTime();
            }
            else if(waitTimeInMinute == 0)
            {
                return startTime;
            }
            else if(!startTime.HasValue)
            {
                return GetDateTime()?.AddMinutes(waitTimeInMinute);
            }
            else
            {
                return startTime.Value.AddMinutes(waitTimeInMinute);
            }
        }

        public bool IsDateTimeInTheFuture(DateTime? timeToCheck, DateTime? timeBase = default(DateTime?))
        {
            // A null base means the current clock. Equal times count as neither future nor past,
            // and any remaining null yields false.
            if (timeBase == null)
            {
                timeBase = GetDateTime();
            }

            if (timeBase != null && timeToCheck != null)
            {
                return (DateTime.Compare(timeToCheck.Value, timeBase.Value) > 0);
            }

            return false;
        }

        public bool IsDateTimeInThePast(DateTime? timeToCheck, DateTime? timeBase = default(DateTime?))
        {
            if (timeBase == null)
            {
                timeBase = GetDateTime();
            }

            if (timeBase != null && timeToCheck != null)
            {
                return (DateTime.Compare(timeBase.Value, timeToCheck.Value) > 0);
            }

            return false;
        }

        public DateTime? GetLastKnownDateTime()
        {
            // Returns the server base without the elapsed stopwatch time, and falls back to the
            // pause snapshot once that base is cleared.
            return (dateTime == null)
                ? previousDateTime
                : dateTime
                ;
        }

        public static TimeSpan ConvertMinutesToTimeSpan(double minutes)
        {
            return TimeSpan.FromMinutes(minutes);
        }
        #endregion

        private void Slower()
        {
            // Steps 1 → 0.5 → 0 and then stays at 0; factors above 1 drop by 60 but never below 1,
            // so 120 → 60 and 60 → 1.
            if (GetTimeFactor() == 1f)
            {
                SetTimeFactor(0.5f);
            }
            else if (GetTimeFactor() == 0.5f)
            {
                SetTimeFactor(0f);
            }
            else if (GetTimeFactor() == 0f)
            {
                SetTimeFactor(0f);
            }
            else
            {
                SetTimeFactor(Mathf.Max(GetTimeFactor() - 60.0f, 1));
            }
        }

        private void Faster()
        {
            // Steps 0 → 0.5 → 1 → 60, then adds 60 at each step.
            if (GetTimeFactor() == 0f)
            {
                SetTimeFactor(0.5f);
            }
            else if (GetTimeFactor() == 0.5f)
            {
                SetTimeFactor(1f);
            }
            else if (GetTimeFactor() == 1f)
            {
                SetTimeFactor(Mathf.Max(GetTimeFactor() + 59.0f, 1));
            }
            else
            {
                SetTimeFactor(Mathf.Max(GetTimeFactor() + 60.0f, 1));
            }
        }

		public void OpenCloseTimeManagementUi ()
		{
		}

		public void CloseTimeManagementUi ()
		{
		}
    }
}
