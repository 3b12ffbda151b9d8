// Stand-in for the Area730 Android local-notification plug-in: notifications are built and scheduled nowhere.
using System;

namespace Area730.Notifications
{
	public class Notification { }

	public class NotificationBuilder
	{
		public NotificationBuilder(int id, string title, string body) { }
		public NotificationBuilder setTicker(string ticker) { return this; }
		public NotificationBuilder setDefaults(int flags) { return this; }
		public NotificationBuilder setAlertOnlyOnce(bool flag) { return this; }
		public NotificationBuilder setDelay(TimeSpan delay) { return this; }
		public NotificationBuilder setRepeating(bool isRepeating) { return this; }
		public NotificationBuilder setAutoCancel(bool autoCancel) { return this; }
		public NotificationBuilder setSmallIcon(string iconName) { return this; }
		public NotificationBuilder setLargeIcon(string iconName) { return this; }
		/// <summary>
		/// build returns an empty Notification that keeps none of the builder's id, texts, delay or
		/// flags, unlike the plug-in's.
		/// </summary>
		public Notification build() { return new Notification(); }
	}

	public static class AndroidNotifications
	{
		public static void scheduleNotification(Notification notification) { }
		public static void cancelAll() { }
		public static void clearAll() { }
	}
}
