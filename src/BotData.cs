/*
 * One bot opponent: name, officer, pacing, and the weighted units, boss units and commands it
 * deploys.
 */
using System.Collections.Generic;
using CharacterModule;
using CommandModule;

/// <summary>
/// Read-only after construction. The bot table builds one per JSON entry, and a default-constructed
/// one stands for an unknown bot id.
/// </summary>
public class BotData
{
	public class Unit
	{
		public CharacterManager.SquadTypes type;
		public int level;
		public int rank;
		// weight1 applies when the player owns the unit, weight2 when not
		public int weight1;
		public int weight2;
	}

	public class Command
	{
		public CommandManager.CommandTypes type;
		public int level;
	}

	/// <summary>
	/// Stays empty when the JSON has no bot_id. BotConfig.Load skips such entries, so an empty
	/// BotId marks a bot that was not found.
	/// </summary>
	public string BotId = string.Empty;
	public string BotName = string.Empty;
	public Officer.OfficerType BotOfficer = Officer.OfficerType.NONE;
	/// <summary>
	/// Each Min/Max pair bounds a range. The defaults give 2 to 5 for the battle start delay and 3
	/// to 8 for the spawn cooldown.
	/// </summary>
	public float BattleStartDelayMin = 2f;
	public float BattleStartDelayMax = 5f;
	public float SpawnCooldownMin = 3f;
	public float SpawnCooldownMax = 8f;
	public float ThinkInterval = 1f;
	public List<Unit> Units = new List<Unit>();
	public List<Unit> BossUnits = new List<Unit>();
	public List<Command> Commands = new List<Command>();

	public BotData()
	{
	}

	/// <summary>
	/// Field initializers run before this body, so every GetString, GetEnum or GetFloat call gets
	/// the field's default as its fallback for a missing key.
	/// </summary>
	internal BotData(JSONObject json)
	{
		BotId = json.GetString("bot_id", BotId);
		BotName = json.GetString("bot_name", BotName);
		BotOfficer = json.GetEnum("bot_officer", BotOfficer);
		BattleStartDelayMin = json.GetFloat("battle_start_delay_min", BattleStartDelayMin);
		BattleStartDelayMax = json.GetFloat("battle_start_delay_max", BattleStartDelayMax);
		SpawnCooldownMin = json.GetFloat("spawn_cooldown_min", SpawnCooldownMin);
		SpawnCooldownMax = json.GetFloat("spawn_cooldown_max", SpawnCooldownMax);
		ThinkInterval = json.GetFloat("think_interval", ThinkInterval);
		// A missing field gives null, and the loop in ReadUnits then leaves the list empty.
		ReadUnits(json.GetField("units"), Units);
		ReadUnits(json.GetField("boss_units"), BossUnits);

		JSONObject commands = json.GetField("commands");
		for (int i = 0; commands != null && i < commands.Count; i++)
		{
			Command command = new Command();
			// An entry with no type gets NONE, and one with no level gets 1.
			command.type = commands[i].GetEnum("type", CommandManager.CommandTypes.NONE);
			command.level = commands[i].GetInt("level", 1);
			Commands.Add(command);
		}
	}

	/// <summary>
	/// Appends to the list without clearing it, so it relies on the list starting empty.
	/// </summary>
	static void ReadUnits(JSONObject units, List<Unit> list)
	{
		for (int i = 0; units != null && i < units.Count; i++)
		{
			Unit unit = new Unit();
			unit.type = units[i].GetEnum("type", CharacterManager.SquadTypes.NONE);
			unit.level = units[i].GetInt("level", 1);
			unit.rank = units[i].GetInt("rank", 1);
			// Both weights default to 1 when the entry omits them.
			unit.weight1 = units[i].GetInt("weight1", 1);
			unit.weight2 = units[i].GetInt("weight2", 1);
			list.Add(unit);
		}
	}

	/// <summary>
	/// Level the bot uses for this command; 1 when the bot doesn't list it.
	/// </summary>
	public int GetCommandLevel(CommandManager.CommandTypes type)
	{
		// The first entry of the type wins. For example, entries for one type at levels 3 and 5
		// return 3.
		for (int i = 0; i < Commands.Count; i++)
		{
			if (Commands[i].type == type)
				return Commands[i].level;
		}
		return 1;
	}
}
