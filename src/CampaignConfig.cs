/*
 * The campaign battles, ordered by battle index.
 */
using System.Collections.Generic;

public class CampaignConfig
{
	readonly SortedDictionary<int, CampaignBattleData> _battles = new SortedDictionary<int, CampaignBattleData>();

	internal void Load(JSONObject json)
	{
		_battles.Clear();
		for (int i = 0; json != null && i < json.Count; i++)
		{
			CampaignBattleData battle = new CampaignBattleData(json[i]);
			_battles[battle.BattleIndex] = battle;
		}
	}

	public SortedDictionary<int, CampaignBattleData> GetData()
	{
		return _battles;
	}

	/// <summary>
	/// The first battle after the given progress (the index of the last battle won); once the
	/// campaign is done, the last battle. Null while nothing is loaded.
	/// </summary>
	public CampaignBattleData GetNextBattle(int progress)
	{
		CampaignBattleData last = null;
		foreach (KeyValuePair<int, CampaignBattleData> battle in _battles)
		{
			if (battle.Key > progress)
				return battle.Value;
			last = battle.Value;
		}
		return last;
	}
}
