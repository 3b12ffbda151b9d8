/*
 * The chests on sale, by chest id, in the order the configuration lists them.
 */
using System.Collections.Generic;

public class ChestConfig
{
	readonly Dictionary<string, ChestData> _chests = new Dictionary<string, ChestData>();

	public bool IsLoaded { get; private set; }

	internal void Load(JSONObject json)
	{
		_chests.Clear();
		for (int i = 0; json != null && i < json.Count; i++)
		{
			ChestData chest = new ChestData(json[i]);
			if (!string.IsNullOrEmpty(chest.Id))
				_chests[chest.Id] = chest;
		}
		IsLoaded = true;
	}

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public ChestData GetChestData(string id)
	{
		ChestData chest;
		return id != null && _chests.TryGetValue(id, out chest) ? chest : null;
	}

	public Dictionary<string, ChestData> GetData()
	{
		return _chests;
	}
}
