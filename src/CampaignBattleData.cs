/*
 * One campaign battle: texts, enemy bot, map, length, starting points and rewards.
 */
public class CampaignBattleData
{
	public int BattleIndex;
	public string BattleName = string.Empty;
	public string BattleTitle = string.Empty;
	public string BattleDescription = string.Empty;
	public string TitleText = string.Empty;
	public string BattleTitleData = string.Empty;
	public string EnemyBot = string.Empty;
	public string Scene = string.Empty;
	public float BattleDuration;
	public bool BonusMap;
	public bool IsAssassinationMission;
	public int EnemyPoints;
	public int PlayerPoints;
	public int WinGold;
	public int WinGoldenKeys;
	public int WinSilverKeys;
	public MatchType Type = MatchType.DestroyHQ;
	public ProfileManager.ACHIEVEMENT_ID achievementId = ProfileManager.ACHIEVEMENT_ID.NONE;

	/// <summary>
	/// A missing key falls back to an empty string, 0 or false, except duration, type and
	/// achievement, whose fallbacks are the ranked duration, DestroyHQ and NONE.
	/// </summary>
	internal CampaignBattleData(JSONObject json)
	{
		// CampaignConfig keys its sorted table on this index. A missing index counts as 0, and a
		// later battle with the same index replaces the earlier one.
		BattleIndex = json.GetInt("battle_index", 0);
		BattleName = json.GetString("battle_name", BattleName);
		BattleTitle = json.GetString("battle_title", BattleTitle);
		BattleDescription = json.GetString("battle_description", BattleDescription);
		TitleText = json.GetString("title_text", TitleText);
		BattleTitleData = json.GetString("battle_title_data", BattleTitleData);
		EnemyBot = json.GetString("enemy_bot", EnemyBot);
		Scene = json.GetString("scene", Scene);
		// A campaign battle without its own duration lasts as long as a ranked battle.
		BattleDuration = json.GetFloat("battle_duration", GameConfig.RANKED_BATTLE_DURATION);
		BonusMap = json.GetBool("bonus_map", false);
		IsAssassinationMission = json.GetBool("is_assassination_mission", false);
		EnemyPoints = json.GetInt("enemy_points", 0);
		PlayerPoints = json.GetInt("player_points", 0);
		WinGold = json.GetInt("win_gold", 0);
		WinGoldenKeys = json.GetInt("win_golden_keys", 0);
		WinSilverKeys = json.GetInt("win_silver_keys", 0);
		Type = json.GetEnum("type", Type);
		achievementId = json.GetEnum("achievement_id", achievementId);
	}
}
