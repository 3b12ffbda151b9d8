// Stand-in for Prime31's social plug-in (Facebook, FacebookAndroid, FacebookCombo, FacebookManager and the result
// types). There is no Facebook account: the session is never valid, login fails through loginFailedEvent,
// Graph requests answer with an error, and events are recorded nowhere.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class P31Error
	{
		public string message;
		public string domain;
		public int code;
		public override string ToString() { return string.Format("{0} ({1}): {2}", domain, code, message); }
	}

	public enum FacebookSessionLoginBehavior { WithFallbackToWebView, WithNoFallbackToWebView, ForcingWebView, UseSystemAccountIfPresent }

	public class FacebookFriend { public string id; public string name; }
	public class FacebookFriendsResult { public List<FacebookFriend> data = new List<FacebookFriend>(); }
	public class FacebookMeResult { public string id; public string name; }

	public static class FacebookManager
	{
#pragma warning disable 67 // never raised: no session opens and nothing is shared
		public static event Action sessionOpenedEvent;
		public static event Action<string> shareDialogSucceededEvent;
#pragma warning restore 67
		public static event Action<P31Error> loginFailedEvent;

		internal static void RaiseLoginFailed(P31Error e) { if (loginFailedEvent != null) loginFailedEvent(e); }
	}

	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();
		const string NoSession = "No Facebook session";

		/// <summary>
		/// The handler runs at once, inside this call, with the error text and no result, whereas
		/// the plug-in answers after its Graph request.
		/// </summary>
		public void getMe(Action<string, FacebookMeResult> completionHandler) { completionHandler(NoSession, null); }
		public void getFriends(Action<string, FacebookFriendsResult> completionHandler) { completionHandler(NoSession, null); }
		public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler) { completionHandler(null); }
	}

	public static class FacebookAndroid
	{
		public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior) { }
		public static string getAppLaunchUrl() { return string.Empty; }
		public static bool isSessionValid() { return false; }
		public static string getAccessToken() { return string.Empty; }
		public static void logout() { }
		public static void showAppInviteDialog(string appLinkUrl, string previewImageUrl) { }

		public static void loginWithReadPermissions(string[] permissions)
		{
			// Login fails at once, inside this call, whatever the permissions, whereas the plug-in
			// opens a login screen and reports through its events later.
			FacebookManager.RaiseLoginFailed(new P31Error { domain = "Facebook", code = -1, message = "No Facebook account on this device" });
		}
	}

	public static class FacebookCombo
	{
		public static void init() { }
		public static string getAccessToken() { return string.Empty; }
		public static void logEvent(string eventName, Dictionary<string, object> parameters) { }
		public static void logEvent(string eventName, double valueToSum, Dictionary<string, object> parameters) { }
		public static void logPurchaseEvent(double amount, string currency) { }
	}
}
