// Stand-in for the engine's Android bridge (AndroidJavaObject/AndroidJavaClass) and the Social API with
// UnityEngine.SocialPlatforms. There is no Android: calls do nothing; a call that returns a Java object gives an
// inert one, anything else the default value. The default social platform has no signed-in user.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public partial class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return Default<T>(); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return Default<T>(); }
		public T Get<T>(string fieldName) { return Default<T>(); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return Default<T>(); }
		public void SetStatic<T>(string fieldName, T val) { }
		public void Dispose() { }
		/// <summary>
		/// Only a T of exactly AndroidJavaObject gets the inert object. AndroidJavaClass, string or
		/// any other reference type comes back null, where the engine would return the Java call's
		/// result.
		/// </summary>
		static T Default<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default(T); }
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static partial class Social
	{
		public static ISocialPlatform Active { get; set; } = new UnityEngine.SocialPlatforms.Impl.LocalPlatform();
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
		UserState state { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void Authenticate(Action<bool, string> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
		void Authenticate(ILocalUser user, Action<bool> callback);
		void LoadFriends(ILocalUser user, Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	/// <summary>No account: sign-in fails, reports answer false.</summary>
	public partial class LocalUser : ILocalUser
	{
		public string userName { get { return "Lerpz"; } }
		public string id { get { return "0"; } }
		public bool isFriend { get { return false; } }
		public UserState state { get { return UserState.Offline; } }
		public Texture2D image { get { return null; } }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public bool authenticated { get { return false; } }
		public bool underage { get { return false; } }
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		public void Authenticate(Action<bool, string> callback) { if (callback != null) callback(false, "No social platform"); }
		public void LoadFriends(Action<bool> callback) { if (callback != null) callback(false); }
	}

	public partial class LocalPlatform : ISocialPlatform
	{
		readonly LocalUser m_User = new LocalUser();
		public ILocalUser localUser { get { return m_User; } }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
		public void Authenticate(ILocalUser user, Action<bool> callback) { user.Authenticate(callback); }
		public void LoadFriends(ILocalUser user, Action<bool> callback) { user.LoadFriends(callback); }
	}
}

namespace UnityEngine.Analytics
{
	/// <summary>Stand-in for the engine's analytics namespace (the game only imports it).</summary>
	public static partial class Analytics
	{
	}
}
