/*
 * Schedules local retention notifications: either a set of park reminders at 1, 3, 7, 14 and 28
 * days, or a single waterpark reminder after one day. Each coroutine waits until TimeManager gives
 * a time, then cancels any pending notification with the same id before scheduling it again, so
 * calling Schedule repeatedly replaces earlier reminders instead of adding copies.
 */
using System;
using System.Collections;

using UnityEngine;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.L10N;

public struct RetentionNotification
{
    public string messageKey;
    public float time;

    public RetentionNotification(string messageKey, float time)
    {
        this.messageKey = messageKey;
        this.time = time;
    }
}

public static class RetentionNotificationsScheduler
{
    /// <summary>
    /// The time field is a number of days added to the current time, not seconds.
    /// </summary>
    static RetentionNotification[] notifications =
    {
        new RetentionNotification("pushnotes__d1", 1),
        new RetentionNotification("pushnotes__d3", 3),
        new RetentionNotification("pushnotes__d7", 7),
        new RetentionNotification("pushnotes__d14", 14),
        new RetentionNotification("pushnotes__d28", 28),
    };

    static readonly string PushNoteRetentionWP = "pushnotes__waterpark__d1";
    /// <summary>
    /// Notification id derived from the key's hash, so cancel and schedule refer to the same
    /// notification.
    /// </summary>
    static readonly int PushNoteRetentionWPHash = PushNoteRetentionWP.GetHashCode();


    /// <summary>
    /// Returns immediately. The scheduling itself runs in a coroutine that may span several frames.
    /// </summary>
    public static void Schedule(bool waterParkRetention = false)
    {
        if(waterParkRetention)
        {
            Copper.Utils.CoroutineRunner.RunCoroutine(DelayedWPSchedule());
        }
        else
        {
            Copper.Utils.CoroutineRunner.RunCoroutine(DelayedSchedule());
        }
    }

    static IEnumerator DelayedSchedule()
    {
        DateTime? currentTime = TimeManager.Instance.GetDateTime();

        // Polls once per frame until the time source returns a value.
        while(!currentTime.HasValue)
        {
            yield return null;
            currentTime = TimeManager.Instance.GetDateTime();
        }

        for(int i = 0; i < notifications.Length; i++)
        {
            var messageKey = notifications[i].messageKey;
            // Each key's hash is its id, so the five reminders never collide with each other.
            var notificationHash = messageKey.GetHashCode();

            // Cancelling first makes a repeat call push each reminder forward from the new current
            // time. For example, calling on day 2 moves the first reminder to day 3.
            NotificationsManager.Instance.CancelNotification(notificationHash);
            
            NotificationsManager.Instance.ScheduleNotification(
                NotificationsManager.NotificationType.Park,
                currentTime.Value.AddDays(notifications[i].time),
                Localization.Instance.GetLocalizedString(messageKey),
                notificationHash);
        }
    }

    static IEnumerator DelayedWPSchedule()
    {
        DateTime? currentTime = TimeManager.Instance.GetDateTime();

        while(!currentTime.HasValue)
        {
            yield return null;
            currentTime = TimeManager.Instance.GetDateTime();
        }

        // Cancel notification:
        NotificationsManager.Instance.CancelNotification(PushNoteRetentionWPHash);

        // Scheduled one day after the time read from TimeManager, with the localized text for the
        // waterpark key.
        NotificationsManager.Instance.ScheduleNotification(
            NotificationsManager.NotificationType.Park,
            currentTime.Value.AddDays(1f),
            Localization.Instance.GetLocalizedString(PushNoteRetentionWP),
            PushNoteRetentionWPHash);
    }
}
