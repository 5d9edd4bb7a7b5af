using System;
using System.Collections.Generic;
using Evrivik.RCTM.Player;

/// <summary>
/// The game's local push notes: each one has an id (the hash of its message key), a kind, a time
/// and a text. Scheduling with an id already pending replaces that note; cancelling removes it.
/// The notes wait here for the device to show them.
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

	private static NotificationsManager instance;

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
	}

	public void CancelNotification(int id)
	{
		pendingNotifications.Remove(id);
	}

	/// <summary>
	/// Asks the player's permission for push notes; the account keeps that it was asked.
	/// </summary>
	public void SetNotificationPermissions()
	{
		Account.Instance.HasAskedForPushNotifications = true;
	}
}
