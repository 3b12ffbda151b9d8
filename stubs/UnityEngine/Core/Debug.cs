// Stand-in for the engine's Debug and log plumbing: writes to the console and raises Application.logMessageReceived*.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public partial interface ILogger
	{
		bool logEnabled { get; set; }
		LogType filterLogType { get; set; }
		void Log(LogType logType, object message);
	}

	public partial class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
		public LogType filterLogType { get; set; } = LogType.Log;
		public void Log(LogType logType, object message) { if (logEnabled) Debug.Write(logType, message, null); }
	}

	public static partial class Debug
	{
		public static ILogger unityLogger { get; } = new Logger();
		/// <summary>
		/// Always true in this stub; Unity reports true only in the Editor and in development
		/// builds, and false in release players.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static bool developerConsoleVisible { get; set; }

		internal static void Write(LogType type, object message, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			lock (unityLogger)
			{
				if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(prefix + text);
				else Console.Error.WriteLine(prefix + text + (stack != null ? "\n" + stack : ""));
			}
			Application.Raise(text, stack ?? "", type);
		}
		static void Emit(LogType type, object message) { if (unityLogger.logEnabled) Write(type, message, null); }

		public static void Log(object message) { Emit(LogType.Log, message); }
		public static void Log(object message, Object context) { Emit(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Emit(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Emit(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Emit(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Emit(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Emit(LogType.Error, message); }
		public static void LogError(object message, Object context) { Emit(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Emit(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			if (unityLogger.logEnabled) Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}
		public static void Assert(bool condition) { if (!condition) Emit(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Emit(LogType.Assert, message); }
		/// <summary>
		/// The draw and break calls do nothing here, unlike Unity, where the lines show in the
		/// Scene view and Break pauses the Editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
		public static void Break() { }
	}
}
