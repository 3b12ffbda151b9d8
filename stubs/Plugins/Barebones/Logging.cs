// Stand-in for the Barebones master server's logging (Barebones.Logging): a named logger writing to the
// engine's Debug log at or above its level.
namespace Barebones.Logging
{
	public enum LogLevel { All, Trace, Debug, Info, Warn, Error, Fatal, Off }

	public class BmLogger
	{
		public readonly string Name;
		public LogLevel LogLevel = LogLevel.Warn;

		public BmLogger(string name) { Name = name; }

		public void Debug(object message) { Log(LogLevel.Debug, message); }
		public void Info(object message) { Log(LogLevel.Info, message); }
		public void Warn(object message) { Log(LogLevel.Warn, message); }
		public void Error(object message) { Log(LogLevel.Error, message); }

		void Log(LogLevel level, object message)
		{
			if (level < LogLevel) return;
			string text = "[" + Name + "] " + message;
			if (level >= LogLevel.Error) UnityEngine.Debug.LogError(text);
			else if (level == LogLevel.Warn) UnityEngine.Debug.LogWarning(text);
			else UnityEngine.Debug.Log(text);
		}
	}
}
