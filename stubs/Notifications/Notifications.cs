// Stand-in for the device's local-notification service (Notifications): keeps the scheduled
// notifications in a list, one per id, and logs each change.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Notifications
{
	public class ScheduledNotification
	{
		public int Id { get; private set; }
		public TimeSpan Delay { get; private set; }
		public string Title { get; private set; }

		public ScheduledNotification(int id, TimeSpan delay, string title)
		{
			Id = id;
			Delay = delay;
			Title = title;
		}
	}

	static readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();

	/// <summary>The notifications waiting to be shown, in the order they were scheduled.</summary>
	public static IReadOnlyList<ScheduledNotification> Scheduled { get { return scheduled; } }

	/// <summary>Schedules a notification after the delay; one already scheduled with this id is replaced.</summary>
	public static void SendNotification(int id, TimeSpan delay, string title, string text)
	{
		scheduled.RemoveAll(n => n.Id == id);
		scheduled.Add(new ScheduledNotification(id, delay, title));
		Debug.Log("Notification " + id + " scheduled in " + delay + " (at " + (DateTime.Now + delay) + "): " + title + " - " + text);
	}

	public static void Clear()
	{
		Debug.Log("Notifications cleared (" + scheduled.Count + " scheduled)");
		scheduled.Clear();
	}

	public static void RequestPermission()
	{
		Debug.Log("Notification permission requested");
	}
}
