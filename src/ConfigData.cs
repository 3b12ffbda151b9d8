/*
 * The game's configuration as the game server serves it (GET /config): the tuning values
 * (GameConfig), the server settings (ServerConfig), and the bot, campaign, chest, in-app purchase
 * and rank tables. Loaded once at boot by NG.GameServer; everything that needs it waits for
 * ConfigsLoaded().
 */
using System;
using System.Collections;

public static class ConfigData
{
	static bool _loaded;
	static BotConfig _botConfig = new BotConfig();
	static CampaignConfig _campaignConfig = new CampaignConfig();
	static ChestConfig _chestConfig = new ChestConfig();
	static IapConfig _iapConfig = new IapConfig();
	static RankConfig _rankConfig = new RankConfig();

	public static bool ConfigsLoaded()
	{
		return _loaded;
	}

	public static BotConfig GetBotConfig() { return _botConfig; }
	public static CampaignConfig GetCampaignConfig() { return _campaignConfig; }
	public static ChestConfig GetChestConfig() { return _chestConfig; }
	public static IapConfig GetIapConfig() { return _iapConfig; }
	public static RankConfig GetRankConfig() { return _rankConfig; }

	/// <summary>
	/// Waits for the request manager, then asks once; a failed request is retried after a pause.
	/// </summary>
	internal static IEnumerator LoadConfigs()
	{
		while (!_loaded)
		{
			while (NetworkRequestManager.Instance == null)
				yield return null;

			bool answered = false;
			NetworkRequestManager.Instance.Request("/config", reply =>
			{
				answered = true;
				if (!string.IsNullOrEmpty(reply))
					OnConfigsLoaded(new JSONObject(reply));
			});
			float waitUntil = UnityEngine.Time.realtimeSinceStartup + 5f;
			while (!answered && UnityEngine.Time.realtimeSinceStartup < waitUntil)
				yield return null;
			if (!_loaded)
				yield return new UnityEngine.WaitForSecondsRealtime(2f);
		}
	}

	static void OnConfigsLoaded(JSONObject json)
	{
		if (_loaded || json == null || !json.isContainer) return;

		_botConfig.Load(json.GetField("bots"));
		_campaignConfig.Load(json.GetField("campaign"));
		_chestConfig.Load(json.GetField("chests"));
		_iapConfig.Load(json.GetField("iap"));
		_rankConfig.Load(json.GetField("ranks"));
		ServerConfig.Load(json.GetField("server"));
		GameConfig.Load(json.GetField("game"));
		_loaded = true;
	}

	/// <summary>
	/// Reads a value of the default's type (int, float, bool or string); anything else, or a
	/// missing key, gives the default.
	/// </summary>
	internal static T ReadValue<T>(JSONObject json, string key, T defaultValue)
	{
		if (json == null || !json.HasField(key)) return defaultValue;
		object value = defaultValue;
		Type type = typeof(T);
		if (type == typeof(int)) value = json.GetInt(key, (int)value);
		else if (type == typeof(float)) value = json.GetFloat(key, (float)value);
		else if (type == typeof(bool)) value = json.GetBool(key, (bool)value);
		else if (type == typeof(string)) value = json.GetString(key, (string)value);
		return (T)value;
	}

	internal static JSONObject ReadObject(JSONObject json, string key, JSONObject defaultValue)
	{
		if (json == null || !json.HasField(key)) return defaultValue;
		return json.GetField(key);
	}
}
