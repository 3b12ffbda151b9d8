// Stand-in for the Adjust attribution SDK (com.adjust.sdk): configuration and events are accepted and sent nowhere.
namespace com.adjust.sdk
{
	public enum AdjustLogLevel { Verbose, Debug, Info, Warn, Error, Assert, Suppress }
	public enum AdjustEnvironment { Sandbox, Production }

	public class AdjustConfig
	{
		public AdjustLogLevel logLevel;
		public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel) { }
		public void setSendInBackground(bool sendInBackground) { }
		public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink) { }
		public void setEventBufferingEnabled(bool eventBufferingEnabled) { }
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) { }
		public void setRevenue(double amount, string currency) { }
		public void setTransactionId(string transactionId) { }
	}

	public static class Adjust
	{
		/// <summary>
		/// start ignores the config and starts no tracking, unlike the Adjust SDK, which
		/// initializes from it.
		/// </summary>
		public static void start(AdjustConfig adjustConfig) { }
		public static void trackEvent(AdjustEvent adjustEvent) { }
	}
}
