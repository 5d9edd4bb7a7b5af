using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Player;

/// <summary>
/// The game's local push notes: each one has an id (the hash of its message key), a kind, a time
/// and a text. Scheduling with an id already pending replaces that note; cancelling removes it.
/// On Android each note is handed to the device's notes plug-in, which shows it at its time (and
/// drops a cancelled one), unless the player dismissed the push notes.
/// </summary>
public class NotificationsManager
{
	public enum NotificationType
	{
		None,
		Park,
		Event,
		Scenario
	}

	public class Notification
	{
		public NotificationType type;
		public DateTime time;
		public string text;
		public int id;
	}

	private static readonly string DeviceNotificationsClassName = "localnotifications.evrivik.com.localnotificationsmanager.LocalNotifications";
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static NotificationsManager instance;

	private AndroidJavaClass deviceNotificationsClass;

	private readonly Dictionary<int, Notification> pendingNotifications = new Dictionary<int, Notification>();
	private bool initialized;

	public static NotificationsManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new NotificationsManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Drops the notes whose time has passed: the game is open again, so they are no longer shown.
	/// Later calls do nothing.
	/// </summary>
	public void Initialize()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;

		DateTime now = DateTime.UtcNow;
		List<int> shown = new List<int>();
		foreach (KeyValuePair<int, Notification> pair in pendingNotifications)
		{
			if (pair.Value.time.ToUniversalTime() <= now)
			{
				shown.Add(pair.Key);
			}
		}
		for (int i = 0; i < shown.Count; i++)
		{
			pendingNotifications.Remove(shown[i]);
		}
	}

	public void ScheduleNotification(NotificationType type, DateTime time, string text, int id)
	{
		pendingNotifications[id] = new Notification { type = type, time = time, text = text, id = id };

		if (Application.platform == RuntimePlatform.Android && !Account.Instance.HasDismissedNotifications)
		{
			// The device takes the time in milliseconds since 1970 (UTC).
			long triggerAtMillis = (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
			DeviceNotifications.CallStatic("ScheduleNotification", id, triggerAtMillis, text, (int)type);
		}
	}

	public void CancelNotification(int id)
	{
		pendingNotifications.Remove(id);

		if (Application.platform == RuntimePlatform.Android)
		{
			DeviceNotifications.CallStatic("CancelNotification", id);
		}
	}

	/// <summary>
	/// The notes plug-in in the built .apk, reached as the clipboard plug-in is: it is handed the
	/// current activity once, before the first note.
	/// </summary>
	private AndroidJavaClass DeviceNotifications
	{
		get
		{
			if (deviceNotificationsClass == null)
			{
				AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				deviceNotificationsClass = new AndroidJavaClass(DeviceNotificationsClassName);
				deviceNotificationsClass.CallStatic("Init", activity);
			}
			return deviceNotificationsClass;
		}
	}

	/// <summary>
	/// Asks the player's permission for push notes; the account keeps that it was asked.
	/// </summary>
	public void SetNotificationPermissions()
	{
		Account.Instance.HasAskedForPushNotifications = true;
	}
}
