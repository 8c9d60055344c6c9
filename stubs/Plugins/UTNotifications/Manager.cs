// Stand-in for UTNotifications' UTNotifications.Manager: posts and schedules the device's local
// notifications and reports the push registration and the notifications received or clicked.
// The device's notification centre is not part of this player: notifications are kept (a later
// one with the same id replaces the earlier), not shown, so none is ever received or clicked;
// and there is no push service, so no registration id is ever sent.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public class Manager
	{
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
		public delegate void OnNotificationClickedHandler(ReceivedNotification notification);
		public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

		private static Manager sInstance;

		private readonly List<Scheduled> mNotifications = new List<Scheduled>();
		private bool mInitialized;

		/// <summary>A kept notification: when it first fires and, when it repeats, how often.</summary>
		private class Scheduled
		{
			public ReceivedNotification notification;
			public DateTime firstTime;
			public int intervalSeconds;
		}

		public static Manager Instance
		{
			get
			{
				if (sInstance == null)
					sInstance = new Manager();
				return sInstance;
			}
		}

		public event OnSendRegistrationIdHandler OnSendRegistrationId;
		public event OnNotificationClickedHandler OnNotificationClicked;
		public event OnNotificationsReceivedHandler OnNotificationsReceived;

		/// <summary>
		/// Sets the notifications up; willHandleReceivedNotifications asks for the received ones to
		/// be reported. Succeeds for local notifications; push has no provider here.
		/// </summary>
		public bool Initialize(bool willHandleReceivedNotifications)
		{
			mInitialized = true;
			return true;
		}

		public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			Keep(title, text, id, userData, notificationProfile, badgeNumber, DateTime.Now, 0);
		}

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			Keep(title, text, id, userData, notificationProfile, badgeNumber, DateTime.Now.AddSeconds(triggerInSeconds), 0);
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			Keep(title, text, id, userData, notificationProfile, badgeNumber, triggerDateTime, 0);
		}

		public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			Keep(title, text, id, userData, notificationProfile, badgeNumber, DateTime.Now.AddSeconds(firstTriggerInSeconds), intervalSeconds);
		}

		public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			Keep(title, text, id, userData, notificationProfile, badgeNumber, firstTriggerDateTime, intervalSeconds);
		}

		private void Keep(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, DateTime firstTime, int intervalSeconds)
		{
			if (!mInitialized)
			{
				UnityEngine.Debug.LogWarning("UTNotifications.Manager : notification " + id + " ignored, Initialize() was not called");
				return;
			}

			mNotifications.RemoveAll(x => x.notification.id == id);
			mNotifications.Add(new Scheduled
			{
				notification = new ReceivedNotification(title, text, id, userData, notificationProfile, badgeNumber),
				firstTime = firstTime,
				intervalSeconds = intervalSeconds,
			});
		}
	}
}
