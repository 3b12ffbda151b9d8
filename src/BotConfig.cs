/*
 * The bot table, by bot id. The bot named DEFAULT is the one used when a match asks for none.
 */
using System.Collections.Generic;

public class BotConfig
{
	public const string DEFAULT_BOT_ID = "DEFAULT";

	readonly Dictionary<string, BotData> _bots = new Dictionary<string, BotData>();

	internal void Load(JSONObject json)
	{
		_bots.Clear();
		for (int i = 0; json != null && i < json.Count; i++)
		{
			BotData bot = new BotData(json[i]);
			if (!string.IsNullOrEmpty(bot.BotId))
				_bots[bot.BotId] = bot;
		}
	}

	/// <summary>
	/// An unknown id gives an empty bot (empty BotId), which callers treat as "not found".
	/// </summary>
	public BotData GetBotData(string botId)
	{
		BotData bot;
		if (botId != null && _bots.TryGetValue(botId, out bot))
			return bot;
		return new BotData();
	}

	public BotData GetDefaultBotData()
	{
		return GetBotData(DEFAULT_BOT_ID);
	}
}
