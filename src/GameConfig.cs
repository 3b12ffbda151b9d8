/*
 * The game's tuning values (supply, match length, deck sizes, prices, damage modifiers, chests,
 * daily operations and medal ranks), loaded with the rest of the configuration. The named fields
 * keep their defaults until the load replaces them.
 */
using System;
using System.Collections.Generic;

public static class GameConfig
{
	/// <summary>
	/// One step of the medal (ranked) ladder. Ranks are grouped in divisions by name.
	/// </summary>
	public class MedalRank
	{
		public int rankLevel;
		public string rankName;
		public int requirement;
		public int rewardAmount;
	}

	public static int BASE_SUPPLY_CAP = 10;
	public static float BASE_SUPPLY_REGEN = 0.5f;
	public static float CAPTURE_POINT_GENERATION = 1f;
	public static float RANKED_BATTLE_DURATION = 180f;
	public static float SHOOT_SOUND_BLOCKER_TIME = 0.1f;
	public static int SUPPLY_GAIN_INCREASE_TIME = 60;
	public static int CardAmountNeeded = 6;
	public static int CommandAmountNeeded = 3;
	public static int NAME_CHANGE_COST = 50;
	public static string NAME_CHANGE_CURRENCY = "SILVER_KEYS";
	public static bool NML_HQ_DAMAGE_ACTIVE = true;

	public static bool _gameConfigLoaded = false;
	public static Action OnGameConfigLoaded;

	static JSONObject _config;
	static readonly Dictionary<int, DailyOperation> _dailyOperations = new Dictionary<int, DailyOperation>();
	static readonly List<Tuple<string, MedalRank>> _medalRanks = new List<Tuple<string, MedalRank>>();

	internal static void Load(JSONObject json)
	{
		_config = json;
		BASE_SUPPLY_CAP = GetConfigValue("BASE_SUPPLY_CAP", BASE_SUPPLY_CAP);
		BASE_SUPPLY_REGEN = GetConfigValue("BASE_SUPPLY_REGEN", BASE_SUPPLY_REGEN);
		CAPTURE_POINT_GENERATION = GetConfigValue("CAPTURE_POINT_GENERATION", CAPTURE_POINT_GENERATION);
		RANKED_BATTLE_DURATION = GetConfigValue("RANKED_BATTLE_DURATION", RANKED_BATTLE_DURATION);
		SHOOT_SOUND_BLOCKER_TIME = GetConfigValue("SHOOT_SOUND_BLOCKER_TIME", SHOOT_SOUND_BLOCKER_TIME);
		SUPPLY_GAIN_INCREASE_TIME = GetConfigValue("SUPPLY_GAIN_INCREASE_TIME", SUPPLY_GAIN_INCREASE_TIME);
		CardAmountNeeded = GetConfigValue("CARD_AMOUNT_NEEDED", CardAmountNeeded);
		CommandAmountNeeded = GetConfigValue("COMMAND_AMOUNT_NEEDED", CommandAmountNeeded);
		NAME_CHANGE_COST = GetConfigValue("NAME_CHANGE_COST", NAME_CHANGE_COST);
		NAME_CHANGE_CURRENCY = GetConfigValue("NAME_CHANGE_CURRENCY", NAME_CHANGE_CURRENCY);
		NML_HQ_DAMAGE_ACTIVE = GetConfigValue("NML_HQ_DAMAGE_ACTIVE", NML_HQ_DAMAGE_ACTIVE);

		_dailyOperations.Clear();
		JSONObject operations = GetConfigValue("DAILY_OPERATIONS", (JSONObject)null);
		for (int i = 0; operations != null && i < operations.Count; i++)
		{
			DailyOperation op = new DailyOperation(operations[i]);
			if (op.id != DailyOperation.INVALID_OPERATION_ID)
				_dailyOperations[op.id] = op;
		}

		_medalRanks.Clear();
		JSONObject ranks = GetConfigValue("MEDAL_RANKS", (JSONObject)null);
		for (int i = 0; ranks != null && i < ranks.Count; i++)
		{
			MedalRank rank = new MedalRank();
			rank.rankLevel = ranks[i].GetInt("rankLevel", i);
			rank.rankName = ranks[i].GetString("rankName", string.Empty);
			rank.requirement = ranks[i].GetInt("requirement", 0);
			rank.rewardAmount = ranks[i].GetInt("rewardAmount", 0);
			_medalRanks.Add(new Tuple<string, MedalRank>(ranks[i].GetString("division", string.Empty), rank));
		}
		_medalRanks.Sort((a, b) => a.Second.rankLevel.CompareTo(b.Second.rankLevel));

		// Every achievement has the same steps; names and step texts come from the localization terms.
		ProfileManager.achievements.Clear();
		JSONObject steps = GetConfigValue("ACHIEVEMENT_STEPS", (JSONObject)null);
		for (ProfileManager.ACHIEVEMENT_ID id = 0; steps != null && id < ProfileManager.ACHIEVEMENT_ID.NONE; id++)
		{
			ProfileManager.Achievement achievement = new ProfileManager.Achievement(I2.Loc.ScriptLocalization.Get("Achievements/" + id), id);
			for (int i = 0; i < steps.Count; i++)
				achievement.InitStep(new ProfileManager.AchievementStep((int)steps[i].n, I2.Loc.ScriptLocalization.Get("Achievements/" + id + "_STEP0")));
			ProfileManager.achievements[id] = achievement;
		}

		JSONObject donations = GetConfigValue("DONATION_REWARDS", (JSONObject)null);
		if (donations != null) CharacterModule.CharacterManager.LoadDonationRewards(donations);
		JSONObject clanDonations = GetConfigValue("DONATION_CLAN_REWARDS", (JSONObject)null);
		if (clanDonations != null) CharacterModule.CharacterManager.LoadDonationClanRewards(clanDonations);

		_gameConfigLoaded = true;
		if (OnGameConfigLoaded != null)
			OnGameConfigLoaded();
	}

	public static T GetConfigValue<T>(string key, T defaultValue)
	{
		return ConfigData.ReadValue(_config, key, defaultValue);
	}

	public static JSONObject GetConfigValue(string key, JSONObject defaultValue)
	{
		return ConfigData.ReadObject(_config, key, defaultValue);
	}

	/// <summary>
	/// Scales damage by the modifier DAMAGE_MODIFIERS[attacker][target]; 1 when none is set.
	/// </summary>
	public static float GetDamage(float damage, string attacker, string target)
	{
		JSONObject modifiers = GetConfigValue("DAMAGE_MODIFIERS", (JSONObject)null);
		if (modifiers == null || attacker == null || target == null || !modifiers.HasField(attacker)) return damage;
		return damage * modifiers.GetField(attacker).GetFloat(target, 1f);
	}

	/// <summary>
	/// Gold price of one card of this rank in the shop; entries are keyed by rank.
	/// </summary>
	public static int GetCardSellPriceByRank(int rank)
	{
		return GetByRank("CARD_SELL_PRICES", rank);
	}

	/// <summary>
	/// How many cards of this rank the shop sells in one offer.
	/// </summary>
	public static int GetCardMaxSellAmountByRank(int rank)
	{
		return GetByRank("CARD_MAX_SELL_AMOUNTS", rank);
	}

	static int GetByRank(string key, int rank)
	{
		JSONObject byRank = GetConfigValue(key, (JSONObject)null);
		return byRank == null ? 0 : byRank.GetInt(rank.ToString(), 0);
	}

	public static JSONObject GetDailyChestData()
	{
		return GetConfigValue("DAILY_CHEST", (JSONObject)null);
	}

	public static JSONObject GetFreeChestData()
	{
		return GetConfigValue("FREE_CHEST", (JSONObject)null);
	}

	/// <summary>
	/// The operation's definition, or null for an unknown id.
	/// </summary>
	public static DailyOperation GetDailyOperation(int operationId)
	{
		DailyOperation op;
		return _dailyOperations.TryGetValue(operationId, out op) ? op : null;
	}

	/// <summary>
	/// The rank with this level and the name of its division, or null.
	/// </summary>
	public static Tuple<string, MedalRank> GetMedalRank(int rankLevel)
	{
		for (int i = 0; i < _medalRanks.Count; i++)
		{
			if (_medalRanks[i].Second.rankLevel == rankLevel)
				return _medalRanks[i];
		}
		return null;
	}

	/// <summary>
	/// The highest rank whose requirement the medals reach (the lowest rank when none does).
	/// </summary>
	public static MedalRank GetRankFromMedals(int medals)
	{
		MedalRank result = null;
		for (int i = 0; i < _medalRanks.Count; i++)
		{
			if (result == null || _medalRanks[i].Second.requirement <= medals)
				result = _medalRanks[i].Second;
		}
		return result;
	}

	/// <summary>
	/// The rank after this one, or null at the top.
	/// </summary>
	public static MedalRank GetNextMedalRank(int rankLevel)
	{
		for (int i = 0; i < _medalRanks.Count; i++)
		{
			if (_medalRanks[i].Second.rankLevel > rankLevel)
				return _medalRanks[i].Second;
		}
		return null;
	}

	public static MedalRank GetLastMedalRank()
	{
		return _medalRanks.Count == 0 ? null : _medalRanks[_medalRanks.Count - 1].Second;
	}

	/// <summary>
	/// Ranks grouped by division, divisions and ranks in ladder order.
	/// </summary>
	public static Dictionary<string, List<MedalRank>> GetMedalRankFullList()
	{
		Dictionary<string, List<MedalRank>> result = new Dictionary<string, List<MedalRank>>();
		for (int i = 0; i < _medalRanks.Count; i++)
		{
			List<MedalRank> list;
			if (!result.TryGetValue(_medalRanks[i].First, out list))
			{
				list = new List<MedalRank>();
				result.Add(_medalRanks[i].First, list);
			}
			list.Add(_medalRanks[i].Second);
		}
		return result;
	}
}
