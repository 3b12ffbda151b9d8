/*
 * A raid live event: acts that open one after the other, each a row of missions against a bot.
 * The event's "content" holds the acts and the energy cost of a battle. Progress is the index, over
 * all acts, of the mission being played; it moves on when the mission's rewards are claimed.
 */
using System;
using System.Collections.Generic;

public class LiveEventRaid : LiveEvent
{
	public class Reward
	{
		public int amount;
		public InGameCurrency currency;
	}

	public class RaidMission
	{
		public string name;
		public string description;
		public string enemy_bot;
		public string scene;
		public float battle_duration;
		public bool isCompleted;
		public bool hasClaimedRewards;
		public Reward[] rewards;
	}

	public class RaidAct
	{
		public int actNumber;
		public string title;
		public DateTime start_date;
		public RaidMission[] missions;
	}

	public Reward battleCost = new Reward();
	RaidAct[] _acts = new RaidAct[0];

	/// <summary>
	/// content: {"battle_cost": {amount, currency}, "acts": [{title, start_date, missions: [{name,
	/// description, enemy_bot, scene, battle_duration, isCompleted, hasClaimedRewards, rewards:
	/// [{amount, currency}]}]}]}. An act without a start date opens a day after the one before.
	/// </summary>
	public override void Initialize(JSONObject json)
	{
		base.Initialize(json);

		battleCost = ReadReward(content ? content.GetField("battle_cost") : null, InGameCurrency.ENERGY);
		JSONObject acts = content ? content.GetField("acts") : null;
		List<RaidAct> actList = new List<RaidAct>();
		for (int i = 0; acts != null && i < acts.Count; i++)
		{
			RaidAct act = new RaidAct();
			act.actNumber = acts[i].GetInt("actNumber", i + 1);
			act.title = GetLocalizedString(acts[i], "title");
			act.start_date = acts[i].GetDate("start_date", startDate.AddDays(i));

			JSONObject missions = acts[i].GetField("missions");
			act.missions = new RaidMission[missions ? missions.Count : 0];
			for (int m = 0; m < act.missions.Length; m++)
			{
				JSONObject mj = missions[m];
				RaidMission mission = new RaidMission();
				mission.name = GetLocalizedString(mj, "name");
				mission.description = GetLocalizedString(mj, "description");
				mission.enemy_bot = mj.GetString("enemy_bot", string.Empty);
				mission.scene = mj.GetString("scene", "01_Summer_HQ");
				mission.battle_duration = mj.GetFloat("battle_duration", GameConfig.RANKED_BATTLE_DURATION);
				mission.isCompleted = mj.GetBool("isCompleted", false);
				mission.hasClaimedRewards = mj.GetBool("hasClaimedRewards", false);
				JSONObject rewards = mj.GetField("rewards");
				mission.rewards = new Reward[rewards ? rewards.Count : 0];
				for (int r = 0; r < mission.rewards.Length; r++)
					mission.rewards[r] = ReadReward(rewards[r], InGameCurrency.GOLD);
				act.missions[m] = mission;
			}
			actList.Add(act);
		}
		_acts = actList.ToArray();
	}

	static Reward ReadReward(JSONObject json, InGameCurrency defaultCurrency)
	{
		Reward reward = new Reward();
		reward.currency = defaultCurrency;
		if (!json) return reward;
		reward.amount = json.GetInt("amount", 0);
		ToolKit.TryParseEnum(ref reward.currency, json.GetString("currency", string.Empty));
		return reward;
	}

	// The raid only changes with server replies; nothing runs per frame.
	public override void Update()
	{
	}

	public override bool IsCompleted()
	{
		return progress >= TotalMissionCount();
	}

	public override int CurrentStep()
	{
		return progress;
	}

	public override float ProgressPercent()
	{
		int total = TotalMissionCount();
		return total == 0 ? 0f : (float)progress / total;
	}

	public override int MaxProgress()
	{
		return TotalMissionCount();
	}

	public RaidAct[] GetRaidActs()
	{
		return _acts;
	}

	public int TotalMissionCount()
	{
		int count = 0;
		for (int i = 0; i < _acts.Length; i++)
			count += _acts[i].missions.Length;
		return count;
	}

	/// <summary>
	/// The mission at that index over all acts; -1 means the current progress. Null past the last.
	/// </summary>
	public RaidMission GetMissionByProgress(int index = -1)
	{
		if (index < 0) index = progress;
		for (int i = 0; i < _acts.Length; i++)
		{
			if (index < _acts[i].missions.Length)
				return _acts[i].missions[index];
			index -= _acts[i].missions.Length;
		}
		return null;
	}

	/// <summary>
	/// The act holding the current mission; the last act once all are done.
	/// </summary>
	public RaidAct GetCurrentAct()
	{
		int index = progress;
		for (int i = 0; i < _acts.Length; i++)
		{
			if (index < _acts[i].missions.Length)
				return _acts[i];
			index -= _acts[i].missions.Length;
		}
		return _acts.Length > 0 ? _acts[_acts.Length - 1] : null;
	}

	public Reward GetBattleCost()
	{
		return battleCost;
	}
}
