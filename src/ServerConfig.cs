/*
 * Settings about the servers and matchmaking (timeouts, retries, the master servers, network
 * connection config), loaded with the rest of the configuration.
 */
using System;

public static class ServerConfig
{
	public static bool _serverConfigLoaded = false;
	public static Action OnServerConfigLoaded;

	static JSONObject _config;

	internal static void Load(JSONObject json)
	{
		_config = json;
		_serverConfigLoaded = true;
		if (OnServerConfigLoaded != null)
			OnServerConfigLoaded();
	}

	public static T GetConfigValue<T>(string key, T defaultValue)
	{
		return ConfigData.ReadValue(_config, key, defaultValue);
	}

	public static JSONObject GetConfigValue(string key, JSONObject defaultValue)
	{
		return ConfigData.ReadObject(_config, key, defaultValue);
	}
}
