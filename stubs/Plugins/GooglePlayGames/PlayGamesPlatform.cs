// Stand-in for the Google Play Games plug-in (GooglePlayGames, GooglePlayGames.BasicApi): there is no signed-in
// account; the platform only holds its configuration.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;
		public static bool DebugLogEnabled { get; set; }
		public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { instance = new PlayGamesPlatform(); }
		public static PlayGamesPlatform Activate() { return Instance; }
		public void SignOut() { }
	}
}
