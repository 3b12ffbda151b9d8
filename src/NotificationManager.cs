/*
 * Schedules and cancels local Android notifications and registers for push notifications through
 * one persistent instance. The first instance created becomes the shared Instance and survives
 * scene loads, while later copies destroy themselves. Every scheduling path ends in Schedule,
 * which does nothing on a server build and otherwise queues a one-shot notification with a new id.
 * Pausing the app clears all pending notifications and, outside the tutorial, queues one for the
 * next free chest.
 */
using UnityEngine;
using System;
using NG;

public class NotificationManager : MonoBehaviour {
  public NotificationManager() {
  }

  static int _androidId = 0;

  static NotificationManager s_Instance = null;

  public static NotificationManager Instance {
    get {
        return s_Instance;
    }
  }

  /// <summary>
  /// Returns false after destroying this GameObject when an instance already exists, so Awake stops
  /// before a duplicate does any setup.
  /// </summary>
  bool CreateSingleton() {
    if (s_Instance != null) {
        Destroy(gameObject);
        return false;
    }

    ToolKit.DontDestroyOnLoad(gameObject);

    s_Instance = this;

    return true;
  }

  void Awake() {
    if (!CreateSingleton()) return;
    if (GameServer.IsServer) return;
  }

	public void ScheduleComeBackNotifications() {
		// Clearing first leaves the one-day reminder as the only pending notification;
		// GetDaysInSeconds(1) gives 86400 seconds.
		CancelScheduledNotifications();
    Schedule(GetDaysInSeconds(1), "Come back today to get double XP for a day!", "NONE", 1);
    Debug.Log("ComeBackNotifications local notification scheduled");
	}

	//------------------------------------------------------------------------
	public void ScheduleAllLocalNotifications(bool clear) {
		if (clear) {
			CancelScheduledNotifications();
		}

		ScheduleFreeChestLocalNotification();
	}

	//------------------------------------------------------------------------
	public void ScheduleFreeChestLocalNotification() {
		// During the tutorial every pending notification is dropped, not only the chest reminder.
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()) {
			CancelScheduledNotifications();
			return;
		}

    TimeSpan timeToFreeChestActivation = FreeChestManager.GetChestNotificationSchedule();

    // A zero or negative span queues nothing; a chest due in 90.7 seconds is scheduled at 90
    // seconds, because the cast truncates.
    if (timeToFreeChestActivation.TotalSeconds > 0 && timeToFreeChestActivation != TimeSpan.Zero) {
      Schedule(
        (int)timeToFreeChestActivation.TotalSeconds,
        GameConfig.GetConfigValue("FREE_CHEST_NOTIFICATION_TEXT", string.Empty),
        "NONE",
        1
      );
    }
	}

	void OnApplicationPause(bool bPause) {
    if (GameServer.IsServer) return;
    // The bool cast uses Unity's object check, so a missing or destroyed instance is skipped.
    if ((bool)Instance) {
       Instance.CancelScheduledNotifications();
    }
   
		// A chest reminder is queued only when pausing, only if a TutorialManager exists and only
		// outside the tutorial. On resume the cancel above leaves nothing pending. This path reads
		// the chest time and localized text directly instead of calling
		// ScheduleFreeChestLocalNotification.
		if (bPause && TutorialManager.Instance != null && !TutorialManager.Instance.IsInTutorial()) {
      TimeSpan timeToFreeChestActivation = FreeChestManager.nextChestReceiveTime - DateTime.UtcNow;
      if (timeToFreeChestActivation.TotalSeconds > 0) {
        Schedule(
          (int)timeToFreeChestActivation.TotalSeconds,
          I2.Loc.ScriptLocalization.Get("MoW/FREE_CHEST_NOTIFICATION_TEXT"), "NONE",
          1
        );
      }
    }
  }

  int GetDaysInSeconds(int days) {
    return days * 24 * 60 * 60;
  }

  /// <summary>
  /// Only the live instance clears the static, so a destroyed duplicate leaves the real one in
  /// place.
  /// </summary>
  void OnDestroy() {
    if (s_Instance == this) s_Instance = null;
  }

  /// <summary>
  /// group and badgecount appear only in the log line.
  /// </summary>
  public void Schedule(int seconds, string text, string group = "NONE", int badgecount = 1) {
    if (GameServer.IsServer) return;
		string title   = Application.productName;
    string msgText = text;
    // The value fills the seconds field, so 86400 gives a one-day delay.
    TimeSpan delay = new TimeSpan(0, 0, seconds);

    // The static counter starts at 0 and increments on every call, so each notification in this
    // process gets its own id.
    Area730.Notifications.NotificationBuilder builder = new Area730.Notifications.NotificationBuilder(_androidId++, title, msgText);
    builder
      .setTicker("New notification arrived!")
      .setDefaults(1)
      .setAlertOnlyOnce(true)
      .setDelay(delay)
      .setRepeating(false)
      .setAutoCancel(true)
      .setSmallIcon("notify_icon_small")
      .setLargeIcon("notify_icon_large");
    Area730.Notifications.AndroidNotifications.scheduleNotification(builder.build());

    Debug.Log("NOTIFICATION - Schedule notification: Scheduled notification " + seconds + "s from now. Group: " + group + ". Text: " + text);
  }

	void ResetIconBadgeNumber() {
  }

  public void CancelScheduledNotifications() {
    Area730.Notifications.AndroidNotifications.cancelAll();

    Debug.Log("NOTIFICATION - Cancelled all scheduled local notifications");
  }
  
  public void AddScheduledNotifications() {
    ScheduleComeBackNotifications();
  }

  public void CancelScheduledNotificationsByGroup(string group) {
  }

  public void ClearReceivedNotifications() {
    Debug.Log("NOTIFICATION - " + name + ": Clearing all received notifications");
    Area730.Notifications.AndroidNotifications.clearAll();
    Debug.Log("NOTIFICATION - " + name + ": Cleared all received notifications");
  }

  // We need to do this to register for DDNA notifications.
  public void RegisterForPushNotifications() {
    // Only the registration token is logged; the other three handlers are empty.
    DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidRegisterForPushNotifications += n =>
            UnityEngine.Debug.Log("DDNA, Got an Android registration token: " + n);
    DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidFailToRegisterForPushNotifications += n => { };
    DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidReceivePushNotification += n => { };
    DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidLaunchWithPushNotification += n => { };

    DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.RegisterForPushNotifications(false);
  }
  // We need to do this to register for DDNA notifications.
  public static string m_NotificationToken = string.Empty;
  static bool registered = false;
  /// <summary>
  /// Stores the token in the public static field and hands it back to the DDNA push registration.
  /// </summary>
  void OnTokenReceived(string token) {
    Debug.LogWarning("NOTIFICATION - ****** RECEIVED PUSH TOKEN: " + token);
    m_NotificationToken = token;

    DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.DidRegisterForPushNotifications(m_NotificationToken);
  }
}
