/*
 * Fetches the card bucket list from the server once Start runs and fills BucketList with one
 * BucketStat per reply element. Each element gives a level requirement and five rarity arrays.
 * Their card names are split into command types and squad types, and the rarity itself is not
 * kept.
 */
using CharacterModule;
using CommandModule;
using System.Collections.Generic;
using UnityEngine;

public class BucketManager : MonoBehaviour 
{
	public static BucketManager instance;

	public List<BucketStat> BucketList = new List<BucketStat>();

	public class BucketStat 
	{
		public int levelRequirement = -1;
		public List<CommandManager.CommandTypes> commands = new List<CommandManager.CommandTypes>();
		public List<CharacterManager.SquadTypes> units = new List<CharacterManager.SquadTypes>();
	}

	public void Start()
	{
		// Only the first instance is registered, but every instance still calls LoadBuckets.
		if (instance == null)
		{
			instance = this;
		}
		LoadBuckets();
	}

	internal void ParseCardArray(JSONObject json, string arrayName, ref BucketStat bucketStat)
	{
		JSONObject cards = json.GetField(arrayName);
		// A missing array counts as zero cards, so it adds nothing.
		var cardCount = cards ? cards.Count : 0;
		for (int i = 0; i < cardCount; i++)
		{
			string cardTypeString = cards[i].str;
			// Any name containing "COMMAND" is parsed only as a command type; names that fail to
			// parse in either enum are dropped.
			if (cardTypeString.Contains("COMMAND"))					// this is a Command ( card )
			{
				CommandManager.CommandTypes command = CommandManager.CommandTypes.NONE;
				if (ToolKit.TryParseEnum<CommandManager.CommandTypes>(ref command, cardTypeString))
				{
					bucketStat.commands.Add(command);
				}
			}
			else
			{														// parse as an unit picker
				CharacterManager.SquadTypes squad = CharacterManager.SquadTypes.NONE;
				if (ToolKit.TryParseEnum<CharacterManager.SquadTypes>(ref squad, cardTypeString))
				{
					bucketStat.units.Add(squad);
				}
			}
		}
	}

	internal void LoadBuckets()
	{
		NetworkRequestManager.Instance.Request("/player_cards/buckets", (string reply) => {
			if (string.IsNullOrEmpty(reply))
			{
				return;
			}

			JSONObject json = new JSONObject(reply, -2, false, false);
			if (json == null)
			{
				return;
			}

			for (int i = 0; i < json.Count; i++)
			{
				var bucket = new BucketStat();
				// A missing level field leaves the default of -1.
				bucket.levelRequirement = json[i].GetInt("player_level_requirement", -1);

				ParseCardArray(json[i], "COMMON", ref bucket);
				ParseCardArray(json[i], "UNCOMMON", ref bucket);
				ParseCardArray(json[i], "RARE", ref bucket);
				ParseCardArray(json[i], "EPIC", ref bucket);
				ParseCardArray(json[i], "LEGENDARY", ref bucket);

				BucketList.Add(bucket);
			}
		});
	}

}
