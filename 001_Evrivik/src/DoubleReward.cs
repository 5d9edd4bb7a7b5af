/*
 * Works out a weekly double-reward window from DoubleXPParameters, where the start and the end are
 * each a day of week plus an hour, measured against the TimeManager time converted to local time.
 * Every query rebuilds the window the same way. It jumps forward to the next matching hour, then
 * to the next matching day, pushes the ending past now, and pulls the beginning back a week when
 * the ending comes first, which means the window is already open. Each query caches its own answer
 * for 30 seconds of game time unless force is passed. LoadDatabase has to run first, because every
 * query returns false or null while the parameters are null, and SendDoubleRewardPushNotes
 * combines the beginning and ending queries to reschedule a start note and, during the window, an
 * end note.
 */
using System;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;

public static class DoubleReward
{
    /// <summary>
    /// Localization keys for the note texts; the same strings, hashed below, also serve as
    /// notification ids.
    /// </summary>
    private static readonly string PushNoteDoubleRewardStart = "pushnotes__double_reward_started";
    private static readonly string PushNoteDoubleRewardEnd = "pushnotes__double_reward_ending";

    /// <summary>
    /// Ids come from string.GetHashCode of the keys, so the cancel and the schedule in
    /// SendDoubleRewardPushNotes refer to one id per note.
    /// </summary>
    private static readonly int PushNoteDoubleRewardStartHash  = PushNoteDoubleRewardStart.GetHashCode();
    private static readonly int PushNoteDoubleRewardEndHash = PushNoteDoubleRewardEnd.GetHashCode();

    /// <summary>
    /// Null until LoadDatabase runs, and while it is null every query returns false or null. The
    /// widget also reads redWarning from it directly.
    /// </summary>
    [NonSerialized]
    public static DoubleXPParameters doubleXPParameters = null;

    /// <summary>
    /// Each query owns one pair of these fields: the TimeManager time of its last computation and
    /// the result. A result is reused until the current time is more than 30 seconds past the
    /// stored time, so forcing one query leaves the other caches as they were.
    /// </summary>
    private static DateTime? bufferedIsDoubleRewardWeekendTime = null;
    private static bool bufferedIsDoubleRewardWeekend = false;

    private static DateTime? bufferedDoubleRewardWeekendBeginningTime = null;
    private static DateTime? bufferedDoubleRewardWeekendBeginning = null;

    private static DateTime? bufferedDoubleRewardWeekendBeginningInTime = null;
    private static TimeSpan? bufferedDoubleRewardWeekendBeginningIn = null;

    private static DateTime? bufferedDoubleRewardWeekendEndingTime = null;
    private static DateTime? bufferedDoubleRewardWeekendEnding = null;

    private static DateTime? bufferedDoubleRewardWeekendEndsInTime = null;
    private static TimeSpan? bufferedDoubleRewardWeekendEndsIn = null;

    /// <summary>
    /// Must run before the queries can give answers. Reloading replaces the parameters, but cached
    /// results stay for up to 30 seconds unless a query is called with force.
    /// </summary>
    public static void LoadDatabase()
    {
        doubleXPParameters = GameDataManager.GetInstanceFromDatabase<DoubleXPParameters>("DoubleXPParameters", GameStatus.MainPark);
    }

    /// <summary>
    /// Unlike the other queries, this one also requires isActive. It returns false, not a cached
    /// value, while TimeManager has no time.
    /// </summary>
    public static bool IsDoubleRewardWeekend(bool force = false)
    {
        if (doubleXPParameters != null && doubleXPParameters.isActive)
        {
            var dateTime = TimeManager.Instance.GetDateTime();
            if (dateTime != null)
            {
                // Recomputes on force, on the first call, or once the time is more than half a
                // minute past the last computation. If the clock moves backwards, the old result
                // stays until the time passes the stored time plus 30 seconds.
                if (force || bufferedIsDoubleRewardWeekendTime == null || dateTime > bufferedIsDoubleRewardWeekendTime.Value.AddMinutes(0.5))
                {
                    bufferedIsDoubleRewardWeekendTime = dateTime;
                    
                    var dateDoubleRewardWeekendBeginning = dateTime.Value.ToLocalTime();
                    // Jumps forward 0 to 23 hours to the next startingHour and keeps the minutes.
                    // At 15:40 with startingHour 18 the shift is (18-15+24)%24 = 3, giving 18:40;
                    // with startingHour 10 it is 19, giving 10:40 the next day. Expects
                    // startingHour in 0 to 23.
                    dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddHours((doubleXPParameters.startingHour - dateDoubleRewardWeekendBeginning.Hour + 24) % 24);
                    // Drops minutes and seconds, so 18:40 becomes 18:00. The Kind is set to Utc
                    // although the value holds local wall-clock time; DateTime comparisons use
                    // only the ticks, so comparing it with ToLocalTime values below still lines
                    // up.
                    dateDoubleRewardWeekendBeginning = new DateTime(dateDoubleRewardWeekendBeginning.Year, dateDoubleRewardWeekendBeginning.Month, dateDoubleRewardWeekendBeginning.Day, dateDoubleRewardWeekendBeginning.Hour, 0, 0, DateTimeKind.Utc);
                    // Jumps 0 to 6 days forward to startingDay, using DayOfWeek numbering with
                    // Sunday as 0, taken from the date after the hour jump. Wednesday (3) with
                    // startingDay 5 adds (5-3+7)%7 = 2 days, landing on Friday.
                    dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddDays((doubleXPParameters.startingDay - (int)dateDoubleRewardWeekendBeginning.DayOfWeek + 7) % 7);

                    var dateDoubleRewardWeekendEnding = dateTime.Value.ToLocalTime();
                    // Same steps for the ending, from endingHour and endingDay.
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddHours((doubleXPParameters.endingHour - dateDoubleRewardWeekendEnding.Hour + 24) % 24);
                    dateDoubleRewardWeekendEnding = new DateTime(dateDoubleRewardWeekendEnding.Year, dateDoubleRewardWeekendEnding.Month, dateDoubleRewardWeekendEnding.Day, dateDoubleRewardWeekendEnding.Hour, 0, 0, DateTimeKind.Utc);
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays((doubleXPParameters.endingDay - (int)dateDoubleRewardWeekendEnding.DayOfWeek + 7) % 7);

                    // When now falls inside the ending hour on the ending day, the truncation
                    // leaves the ending at or before now; adding a week keeps the ending strictly
                    // after now.
                    if (dateDoubleRewardWeekendEnding <= dateTime.Value.ToLocalTime())
                    {
                        dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays(7);
                    }

                    // If the next ending comes before the next beginning, the window is open now,
                    // so the beginning moves back to last week's occurrence. With start Friday
                    // 18:00, end Sunday 22:00 and now Saturday 12:00, the steps give next Friday
                    // 18:00 and Sunday 22:00, so the start becomes yesterday 18:00. On a Tuesday
                    // the ending follows the beginning and nothing moves.
                    if (dateDoubleRewardWeekendEnding <= dateDoubleRewardWeekendBeginning)
                    {
                        dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddDays(-7);
                    }
                    
                    // Both bounds are inclusive. Outside the window the beginning is still in the
                    // future, so the first test fails.
                    bufferedIsDoubleRewardWeekend = ( dateTime.Value.ToLocalTime() >= dateDoubleRewardWeekendBeginning && dateTime.Value.ToLocalTime() <= dateDoubleRewardWeekendEnding );
                }
                
                return bufferedIsDoubleRewardWeekend;
            }
        }

        return false;
    }

    /// <summary>
    /// Same window steps without the isActive check. Inside the window this returns the open
    /// window's start, which lies in the past; otherwise it returns the next start.
    /// </summary>
    public static DateTime? GetDoubleRewardWeekendBeginning(bool force = false)
    {
        if (doubleXPParameters != null)
        {
            var dateTime = TimeManager.Instance.GetDateTime();
            if (dateTime != null)
            {
                if (force || bufferedDoubleRewardWeekendBeginningTime == null || dateTime > bufferedDoubleRewardWeekendBeginningTime.Value.AddMinutes(0.5))
                {
                    bufferedDoubleRewardWeekendBeginningTime = dateTime;
                    
                    var dateDoubleRewardWeekendBeginning = dateTime.Value.ToLocalTime();
                    dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddHours((doubleXPParameters.startingHour - dateDoubleRewardWeekendBeginning.Hour + 24) % 24);
                    dateDoubleRewardWeekendBeginning = new DateTime(dateDoubleRewardWeekendBeginning.Year, dateDoubleRewardWeekendBeginning.Month, dateDoubleRewardWeekendBeginning.Day, dateDoubleRewardWeekendBeginning.Hour, 0, 0, DateTimeKind.Utc);
                    dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddDays((doubleXPParameters.startingDay - (int)dateDoubleRewardWeekendBeginning.DayOfWeek + 7) % 7);

                    var dateDoubleRewardWeekendEnding = dateTime.Value.ToLocalTime();
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddHours((doubleXPParameters.endingHour - dateDoubleRewardWeekendEnding.Hour + 24) % 24);
                    dateDoubleRewardWeekendEnding = new DateTime(dateDoubleRewardWeekendEnding.Year, dateDoubleRewardWeekendEnding.Month, dateDoubleRewardWeekendEnding.Day, dateDoubleRewardWeekendEnding.Hour, 0, 0, DateTimeKind.Utc);
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays((doubleXPParameters.endingDay - (int)dateDoubleRewardWeekendEnding.DayOfWeek + 7) % 7);

                    if (dateDoubleRewardWeekendEnding <= dateTime.Value.ToLocalTime())
                    {
                        dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays(7);
                    }

                    if (dateDoubleRewardWeekendEnding <= dateDoubleRewardWeekendBeginning)
                    {
                        dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddDays(-7);
                    }
                    
                    bufferedDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning;
                }
                
                return bufferedDoubleRewardWeekendBeginning;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Time left until the window opens, cached like the others. Between recomputations the span is
    /// not reduced, so it can overstate the wait by up to 30 seconds.
    /// </summary>
    public static TimeSpan? GetDoubleRewardWeekendBeginningIn(bool force = false)
    {
        if (doubleXPParameters != null)
        {
            var dateTime = TimeManager.Instance.GetDateTime();
            if (dateTime != null)
            {
                if (force || bufferedDoubleRewardWeekendBeginningInTime == null || dateTime > bufferedDoubleRewardWeekendBeginningInTime.Value.AddMinutes(0.5))
                {
                    bufferedDoubleRewardWeekendBeginningInTime = dateTime;
                    
                    var dateDoubleRewardWeekendBeginning = dateTime.Value.ToLocalTime();
                    dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddHours((doubleXPParameters.startingHour - dateDoubleRewardWeekendBeginning.Hour + 24) % 24);
                    dateDoubleRewardWeekendBeginning = new DateTime(dateDoubleRewardWeekendBeginning.Year, dateDoubleRewardWeekendBeginning.Month, dateDoubleRewardWeekendBeginning.Day, dateDoubleRewardWeekendBeginning.Hour, 0, 0, DateTimeKind.Utc);
                    dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddDays((doubleXPParameters.startingDay - (int)dateDoubleRewardWeekendBeginning.DayOfWeek + 7) % 7);

                    var dateDoubleRewardWeekendEnding = dateTime.Value.ToLocalTime();
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddHours((doubleXPParameters.endingHour - dateDoubleRewardWeekendEnding.Hour + 24) % 24);
                    dateDoubleRewardWeekendEnding = new DateTime(dateDoubleRewardWeekendEnding.Year, dateDoubleRewardWeekendEnding.Month, dateDoubleRewardWeekendEnding.Day, dateDoubleRewardWeekendEnding.Hour, 0, 0, DateTimeKind.Utc);
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays((doubleXPParameters.endingDay - (int)dateDoubleRewardWeekendEnding.DayOfWeek + 7) % 7);

                    if (dateDoubleRewardWeekendEnding <= dateTime.Value.ToLocalTime())
                    {
                        dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays(7);
                    }

                    if (dateDoubleRewardWeekendEnding <= dateDoubleRewardWeekendBeginning)
                    {
                        dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.AddDays(-7);
                    }
                    
                    var timeSpan = dateDoubleRewardWeekendBeginning - dateTime.Value.ToLocalTime();
                    
                    // Inside the window the beginning is in the past and the span negative, so the
                    // result is null: a value exists only before the window opens.
                    if (timeSpan.TotalMinutes >= 0)
                    {
                        bufferedDoubleRewardWeekendBeginningIn = timeSpan;
                    }
                    else
                    {
                        bufferedDoubleRewardWeekendBeginningIn = null;
                    }
                }
                
                return bufferedDoubleRewardWeekendBeginningIn;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Only the next ending is computed, with no beginning adjustment, so the value is after now
    /// when computed, whether or not the window is open.
    /// </summary>
    public static DateTime? GetDoubleRewardWeekendEnding(bool force = false)
    {
        if (doubleXPParameters != null)
        {
            var dateTime = TimeManager.Instance.GetDateTime();
            if (dateTime != null)
            {
                if (force || bufferedDoubleRewardWeekendEndingTime == null || dateTime > bufferedDoubleRewardWeekendEndingTime.Value.AddMinutes(0.5))
                {
                    bufferedDoubleRewardWeekendEndingTime = dateTime;
                    
                    var dateDoubleRewardWeekendEnding = dateTime.Value.ToLocalTime();
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddHours((doubleXPParameters.endingHour - dateDoubleRewardWeekendEnding.Hour + 24) % 24);
                    dateDoubleRewardWeekendEnding = new DateTime(dateDoubleRewardWeekendEnding.Year, dateDoubleRewardWeekendEnding.Month, dateDoubleRewardWeekendEnding.Day, dateDoubleRewardWeekendEnding.Hour, 0, 0, DateTimeKind.Utc);
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays((doubleXPParameters.endingDay - (int)dateDoubleRewardWeekendEnding.DayOfWeek + 7) % 7);

                    if (dateDoubleRewardWeekendEnding <= dateTime.Value.ToLocalTime())
                    {
                        dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays(7);
                    }
                    
                    bufferedDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding;
                }
                
                return bufferedDoubleRewardWeekendEnding;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Counts down to the next ending even outside the window, which is why the widget checks
    /// IsDoubleRewardWeekend first. Like the other spans, it is frozen between recomputations for
    /// up to 30 seconds.
    /// </summary>
    public static TimeSpan? GetDoubleRewardWeekendEndsIn(bool force = false)
    {
        if (doubleXPParameters != null)
        {
            var dateTime = TimeManager.Instance.GetDateTime();
            if (dateTime != null)
            {
                if (force || bufferedDoubleRewardWeekendEndsInTime == null || dateTime > bufferedDoubleRewardWeekendEndsInTime.Value.AddMinutes(0.5))
                {
                    bufferedDoubleRewardWeekendEndsInTime = dateTime;
                    
                    var dateDoubleRewardWeekendEnding = dateTime.Value.ToLocalTime();
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddHours((doubleXPParameters.endingHour - dateDoubleRewardWeekendEnding.Hour + 24) % 24);
                    dateDoubleRewardWeekendEnding = new DateTime(dateDoubleRewardWeekendEnding.Year, dateDoubleRewardWeekendEnding.Month, dateDoubleRewardWeekendEnding.Day, dateDoubleRewardWeekendEnding.Hour, 0, 0, DateTimeKind.Utc);
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays((doubleXPParameters.endingDay - (int)dateDoubleRewardWeekendEnding.DayOfWeek + 7) % 7);

                    if (dateDoubleRewardWeekendEnding <= dateTime.Value.ToLocalTime())
                    {
                        dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.AddDays(7);
                    }
                    
                    var timeSpan = dateDoubleRewardWeekendEnding - dateTime.Value.ToLocalTime();
                    
                    if (timeSpan.TotalMinutes >= 0)
                    {
                        bufferedDoubleRewardWeekendEndsIn = timeSpan;
                    }
                    else
                    {
                        bufferedDoubleRewardWeekendEndsIn = null;
                    }
                }
                
                return bufferedDoubleRewardWeekendEndsIn;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Does nothing without a TimeManager time. Each call cancels and reschedules the start note,
    /// and does the same for the end note only while the window is open.
    /// </summary>
    public static void SendDoubleRewardPushNotes()
    {
        var now = TimeManager.Instance.GetDateTime();

        if (now != null)
        {
            var dateNow = now.Value.ToLocalTime();
            var dateDoubleRewardWeekendBeginning = GetDoubleRewardWeekendBeginning();
            
            // With no parameters the beginning is null, and the && stops before isActive is read.
            if (dateDoubleRewardWeekendBeginning != null && doubleXPParameters.isActive)
            {
                // Inside the window the returned beginning is the open window's past start, so a
                // week is added to target the next opening.
                if (!TimeManager.Instance.IsDateTimeInTheFuture(dateDoubleRewardWeekendBeginning, dateNow))
                {
                    dateDoubleRewardWeekendBeginning = dateDoubleRewardWeekendBeginning.Value.AddDays(7);
                }
                
                NotificationsManager.Instance.CancelNotification(PushNoteDoubleRewardStartHash);
                NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Event, dateDoubleRewardWeekendBeginning.Value, Localization.Instance.GetLocalizedString(PushNoteDoubleRewardStart), PushNoteDoubleRewardStartHash);
            }

            DateTime? dateDoubleRewardWeekendEnding = null;
            
            // Outside an open window the end note is neither cancelled nor rescheduled.
            if (IsDoubleRewardWeekend())
            {
                dateDoubleRewardWeekendEnding = GetDoubleRewardWeekendEnding();
            }
            
            if (dateDoubleRewardWeekendEnding != null)
            {
                // The end note fires four hours before the ending, so an ending of Sunday 22:00
                // gives Sunday 18:00. At Sunday 19:00 that time has passed, so the check below
                // moves it to the next Sunday 18:00.
                dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.Value.AddHours(-4);
                
                if (!TimeManager.Instance.IsDateTimeInTheFuture(dateDoubleRewardWeekendEnding, dateNow))
                {
                    dateDoubleRewardWeekendEnding = dateDoubleRewardWeekendEnding.Value.AddDays(7);
                }
                
                NotificationsManager.Instance.CancelNotification(PushNoteDoubleRewardEndHash);
                NotificationsManager.Instance.ScheduleNotification(NotificationsManager.NotificationType.Event, dateDoubleRewardWeekendEnding.Value, Localization.Instance.GetLocalizedString(PushNoteDoubleRewardEnd), PushNoteDoubleRewardEndHash);
            }
        }
    }
}
