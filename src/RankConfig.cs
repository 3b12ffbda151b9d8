/*
 * Player rank table: the experience each rank starts at, in rank order.
 */
using System.Collections.Generic;

public class RankConfig
{
	readonly List<int> _xpForRank = new List<int>();

	internal void Load(JSONObject json)
	{
		_xpForRank.Clear();
		if (json == null) return;
		for (int i = 0; i < json.Count; i++)
			_xpForRank.Add(json[i].GetInt("xp", 0));
	}

	public bool HasConfig()
	{
		return _xpForRank.Count > 0;
	}

	public int MaxRank { get { return _xpForRank.Count; } }

	/// <summary>
	/// The highest rank whose experience is reached; rank 1 at the least.
	/// </summary>
	public int GetRankForXP(int xp)
	{
		int rank = 1;
		for (int i = 0; i < _xpForRank.Count; i++)
		{
			if (_xpForRank[i] <= xp)
				rank = i + 1;
		}
		return rank;
	}

	/// <summary>
	/// Experience a rank starts at; ranks past the last give the last rank's value.
	/// </summary>
	public int GetXPForRank(int rank)
	{
		if (_xpForRank.Count == 0) return 0;
		int index = UnityEngine.Mathf.Clamp(rank - 1, 0, _xpForRank.Count - 1);
		return _xpForRank[index];
	}
}
