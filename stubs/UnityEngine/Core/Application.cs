// Stand-in for the engine's Application: settings from environment variables, quit, log events, data paths.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event LowMemoryCallback lowMemory;

		static string Env(string name, string fallback) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }

		public static string version { get { return Env("APP_VERSION", "1.0"); } }
		public static string identifier { get { return Env("APP_IDENTIFIER", "com.example.game"); } }
		public static string productName { get { return Env("APP_PRODUCT_NAME", "Game"); } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isLoadingLevel { get { return SceneManagement.SceneManager.IsLoading; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string persistentDataPath
		{
			// Unity picks a per-platform folder. Here the path is the PERSISTENT_DATA_PATH
			// variable or a temp subfolder, and the folder is created on every read.
			get { string p = Env("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-data")); Directory.CreateDirectory(p); return p; }
		}
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		public static void Quit() { FrameLoop.s_Quit = true; }
		/// <summary>
		/// This only logs the address. Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}
		// Raises the low-memory event (tests, the start).
		public static void RaiseLowMemory() { lowMemory?.Invoke(); }
	}
}
