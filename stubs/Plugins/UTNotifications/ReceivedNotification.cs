// Stand-in for UTNotifications' UTNotifications.ReceivedNotification: a notification as the app
// gets it back when it arrives or is clicked: its text, id, user data, profile and badge.
using System.Collections.Generic;

namespace UTNotifications
{
	public class ReceivedNotification
	{
		public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			this.title = title;
			this.text = text;
			this.id = id;
			this.userData = userData;
			this.notificationProfile = notificationProfile;
			this.badgeNumber = badgeNumber;
		}

		public readonly string title;
		public readonly string text;
		public readonly int id;
		public readonly IDictionary<string, string> userData;
		/// <summary>The profile (sound, icon...) it was shown with; null for the default one.</summary>
		public readonly string notificationProfile;
		/// <summary>The badge number it set; -1 leaves the badge as it is.</summary>
		public readonly int badgeNumber;
	}
}
