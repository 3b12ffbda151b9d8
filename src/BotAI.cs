/*
 * Drives a bot opponent on team index 1. Configure picks a BotData set by match category, and the
 * spawn and command methods then read it to choose units, bosses and support commands. Configure
 * must run before those methods, because they read the static data, the command lists filled by
 * ConfigureAvailableCommands, and the spawnedTypes and LastTypeSpawned history. GetData runs
 * Configure lazily and InvalidateData forces a rerun. Target selection scans the shared
 * InterfaceInstances.healthInstances list, filtering by team, liveness, health share and what each
 * enemy is shooting at. The component part only caches its Squad and CharacterController when
 * networking starts.
 */
using BasicModule;
using CharacterModule;
using CommandModule;
using PlayerUnitsModule;
using System.Collections.Generic;
using Tactics.Waypoints;
using UnityEngine;
using UnityEngine.Networking;

public class BotAI : NGNetworkBehaviour {	
	/// <summary>
	/// Shared by all instances; null means not configured, so GetData calls Configure on its next
	/// use.
	/// </summary>
	private static BotData data = null;

	/// <summary>
	/// Filled by ConfigureAvailableCommands from the configured commands; NextCommandToSpawn uses
	/// damage types for strikes and healing types for first aid.
	/// </summary>
	private static List<CommandManager.CommandTypes> _damageCommands = new List<CommandManager.CommandTypes>();
	private static List<CommandManager.CommandTypes> _healingCommands = new List<CommandManager.CommandTypes>();

	/// <summary>
	/// Set from the level of the first boss unit only in raid and campaign matches; otherwise it
	/// keeps its previous value, starting at 1.
	/// </summary>
	internal static int BossLevel = 1;

	/// <summary>
	/// Distinct unit types chosen since the last Configure; once it holds four, NextUnitToSpawn
	/// only repeats those types.
	/// </summary>
	internal static List<CharacterManager.SquadTypes> spawnedTypes = new List<CharacterManager.SquadTypes>();

	[SerializeField]
	private Squad squad;
	private CharacterController controller;

	/// <summary>
	/// The first call at start or after InvalidateData runs the full Configure, which also
	/// registers the bot as a network player.
	/// </summary>
	internal static BotData GetData()
	{
		if (data == null)
		{
			Configure();
		}
		return data;
	}

	internal static void InvalidateData()
	{
		data = null;
	}

	#region Initialization
	/// <summary>
	/// Only defers to the base; no authority-specific work is done here.
	/// </summary>
	public override void OnStartAuthority()
	{
		base.OnStartAuthority();
	}
	
	public override void OnStartClient()
	{
		base.OnStartClient();
		
		// Falls back to the sibling components only when nothing was assigned in the inspector.
		if (squad == null)
		{
			squad = GetComponent<Squad>();
		}

		if (controller == null)
		{
			controller = GetComponent<CharacterController>();
		}
	}

	/// <summary>
	/// Same caching as the client path, so code running on the server also finds the components.
	/// </summary>
	public override void OnStartServer()
	{
		base.OnStartServer();
		
		if (squad == null)
		{
			squad = GetComponent<Squad>();
		}

		if (controller == null)
		{
			controller = GetComponent<CharacterController>();
		}
	}
	#endregion

	/// <summary>
	/// Rebuilds all bot state for a new match. The default data gets a random name from m_BotNames.
	/// A category-specific set replaces it, with its own name, only when its BotId is non-empty, so
	/// a missing entry keeps the default.
	/// </summary>
	internal static void Configure()
	{
		spawnedTypes.Clear();

		BotConfig config = ConfigData.GetBotConfig();

		data = config.GetDefaultBotData();
        data.BotName = m_BotNames[Random.Range(0, m_BotNames.Count)];

		// Built for every category because it is also the network player id for any match without
		// campaign data; for example, rank 3 gives RANKED_BOT_3.
		string rankedId = string.Format("RANKED_BOT_{0}", ProfileManager.BotRank);

		if (NGNetworkManager.instance._matchCategory == MatchCategory.RankedMatch || NGNetworkManager.instance._matchCategory == MatchCategory.RankedBotMatch)
		{
			BotData botData = config.GetBotData(rankedId);
			if (!string.IsNullOrEmpty(botData.BotId))
			{
				data = botData;
			}
		}else if(NGNetworkManager.instance._matchCategory == MatchCategory.RaidEvent)
		{
			// Treats the active live event as a raid; the mission is the one matching current
			// event progress.
			LiveEventRaid holyAssaultEvent = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
			LiveEventRaid.RaidMission missionData = holyAssaultEvent.GetMissionByProgress();

			BotData botData = config.GetBotData(missionData.enemy_bot);
			if (!string.IsNullOrEmpty(botData.BotId))
			{
				data = botData;
			}

			// BossLevel comes from the first boss unit, matching GetBossToSpawn, which also
			// returns only that unit.
			if(data != null && data.BossUnits != null && data.BossUnits.Count > 0)
			{
				BotAI.BossLevel = data.BossUnits[0].level;
			}
		}
		else if (MatchManager.m_CampaignBattleData != null)
		{
			BotData botData = config.GetBotData(MatchManager.m_CampaignBattleData.EnemyBot);
			if (!string.IsNullOrEmpty(botData.BotId))
			{
				data = botData;
			}

			if (data != null && data.BossUnits != null && data.BossUnits.Count > 0)
			{
				BotAI.BossLevel = data.BossUnits[0].level;
			}
		}

		// Runs after data is final so the command lists match the chosen set.
		ConfigureAvailableCommands();

		if (MatchManager.instance != null)
		{
			// The officer is written to the live match manager when one exists, and always to the
			// static init value.
			MatchManager.instance.NetworkTeam1Officer = (int)data.BotOfficer;
        }
        MatchManager.InitOfficer1 = (int)data.BotOfficer;

		// Registers the bot as team 1, index 1, with no medals; the id is Campaign_Bot whenever
		// campaign battle data exists, otherwise the ranked id string.
		NetworkPlayerHub.AddNetworkPlayer(new NetworkPlayerData()
		{
			Name = data.BotName,
			Id = MatchManager.m_CampaignBattleData == null ? rankedId : "Campaign_Bot",
			Team = (int)MatchManager.MatchTeam.TEAM1,
			Index = 1,
			MedalAmount = 0,
			NetIdentity = MatchManager.instance.GetComponent<NetworkIdentity>(),
		});
	}

	/// <summary>
	/// Sorts configured commands into damage and healing lists. Null entries and mine, dig-in,
	/// rally or other types go into neither list, so NextCommandToSpawn never returns them.
	/// </summary>
	private static void ConfigureAvailableCommands()
	{
		if (data == null)
		{
			return;
		}

		_damageCommands.Clear();
		_healingCommands.Clear();

		for (int i = 0; i < data.Commands.Count; i++)
		{
			BotData.Command command = data.Commands[i];
			if (command == null)
			{
				continue;
			}

			switch (command.type)
			{
				case CommandManager.CommandTypes.COMMAND_MISSILE_STRIKE:
				case CommandManager.CommandTypes.COMMAND_NAVAL_BOMBARDMENT:
				case CommandManager.CommandTypes.COMMAND_BOMB_DROP:
				case CommandManager.CommandTypes.COMMAND_NAPALM_STRIKE:
				case CommandManager.CommandTypes.COMMAND_GAS_STRIKE:
					_damageCommands.Add(command.type);
					break;
				case CommandManager.CommandTypes.COMMAND_FIRST_AID:
					_healingCommands.Add(command.type);
					break;
				case CommandManager.CommandTypes.COMMAND_MINE:
				case CommandManager.CommandTypes.COMMAND_DIG_IN:
				case CommandManager.CommandTypes.COMMAND_RALLY:
				default:
					break;
			}
		}
	}
	
	internal static Vector3 GetSpawnPosition()
	{
		// Spawns at x 50 on the ground plane with z spread uniformly over -30 to 30; for example,
		// Random.value 0.75 gives z 15.
		return new Vector3(50f, 0f, (Random.value - 0.5f) * 60f);
	}

	/// <summary>
	/// Outputs default to NONE, rank 1 and level 1, and stay so, with a warning, when data or its
	/// boss list is missing.
	/// </summary>
	internal static void GetBossToSpawn(ref CharacterManager.SquadTypes type, ref int rank, ref int level)
	{
		type = CharacterManager.SquadTypes.NONE;
		rank = 1;
		level = 1;

		if (data == null)
		{
			Debug.LogWarning("BOT data invalid");
			return;
		}

		if (data.BossUnits == null || data.BossUnits.Count == 0)
		{
			Debug.LogWarning("BOT boss data invalid");
			return;
		}

		BotData.Unit unitData = null;
		//Only one boss possible for now, so we always select the first on the list
		unitData = data.BossUnits[0];

		type = unitData.type;
		rank = unitData.rank;
		level = unitData.level;
	}

	internal static void NextUnitToSpawn(ref CharacterManager.SquadTypes type, ref int rank, ref int level)
	{
		type = CharacterManager.SquadTypes.NONE;
		rank = 1;
		level = 1;

		if (data == null)
		{
			Debug.LogWarning("BOT data invalid");
			return;
		}

		// Weighted single pass. A roll from 0 to totalWeight+weight-1 (the int overload excludes
		// its max) that lands at or above totalWeight makes this unit the pick, with probability
		// weight/(totalWeight+weight). With weights 3 then 1, the first is picked for sure and the
		// second overrides it with chance 1/4, giving 3/4 and 1/4.
		int totalWeight = 0;
		BotData.Unit successUnitData = null;

		for (int i = 0; i < data.Units.Count; i++)
		{
			BotData.Unit unitData = data.Units[i];

			int weight = unitData.weight1; // player already owns this unit, regular weighting
			if (PlayerUnitsManager.GetPlayerCard(unitData.type) == null)
				weight = unitData.weight2; // player does not own this unit, alternative weighting system

			int random = Random.Range(0, totalWeight + weight);
			
            // A unit is passed over if it repeats the previous spawn, or if four distinct types
            // are already in use and it is not one of them; its weight still adds to totalWeight.
            if (random >= totalWeight && LastTypeSpawned != unitData.type)
			{
                if(spawnedTypes.Count < 4 || spawnedTypes.Contains(unitData.type))
                {
                    successUnitData = unitData;
                }
            }
			
			totalWeight += weight;
		}

		if (successUnitData != null)
        {
			type = successUnitData.type;
			rank = successUnitData.rank;
			level = successUnitData.level;
            // Recorded so the next call will not pick the same type twice in a row.
            LastTypeSpawned = type;
            Debug.Log(" Bot Is gonna spawn:" + type);
			if (!spawnedTypes.Contains(type))
                spawnedTypes.Add(type);
        }
		
		//No valid type found...this can happen if the player owns most of the more expensive units
		if (type == CharacterManager.SquadTypes.NONE)
		{
			// Draws types 1 to 22, since the int range excludes 23. It skips names containing BOSS
			// or SPAWN and repeats until it finds one the player has in battle. This path leaves
			// rank and level at 1 and does not update the spawn history.
			do
			{
				type = (CharacterManager.SquadTypes)Random.Range(1, 23);
				if (type.ToString().Contains("BOSS") || type.ToString().Contains("SPAWN"))
				{
					continue;
				}

				if(PlayerUnitsManager.GetPlayerUnitInBattle(type) != null)
				{
					break;
				}

			} while (true);
		}
	}

    static CharacterManager.SquadTypes LastTypeSpawned;

	internal static void NextCommandToSpawn(ref CommandManager.CommandTypes type, ref int level, ref Vector3 position)
	{
		// Priority is a strike on an enemy attacking team 1's HQ, then a strike on a healthy enemy
		// that has any target, then first aid on a wounded ally. When none applies, type stays
		// NONE and position stays zero.
		type = CommandManager.CommandTypes.NONE;
		// Level starts as that of NONE and is updated once a command is chosen.
		level = data.GetCommandLevel(type);
		position = Vector3.zero;		

		if (_damageCommands.Count > 0)
		{
			NGNetworkBehaviour target = GetHighPriorityThreat();
			if (target != null)
			{
				int index = Random.Range(0, _damageCommands.Count);
				type = _damageCommands[index];
				position = target.cachedTransform.position;
				level = data.GetCommandLevel(type);
				return;
			}

			Vector3 offensivePosition = Vector3.zero;
			CommandManager.CommandTypes offensiveCommand = CommandManager.CommandTypes.NONE;
			GetOffensiveCommandPosition(_damageCommands.ToArray(), ref offensiveCommand, ref offensivePosition);
			// A position exactly at the world origin is read as no result.
			if(offensivePosition != Vector3.zero && offensiveCommand != CommandManager.CommandTypes.NONE)
			{
				type = offensiveCommand;
				position = offensivePosition;
				level = data.GetCommandLevel(type);
				return;
			}
		}

		if (_healingCommands.Count > 0)
		{
			NGNetworkBehaviour target = GetHealingTarget();
			if (target != null)
			{
				int index = Random.Range(0, _healingCommands.Count);
				type = _healingCommands[index];
				position = target.cachedTransform.position;
				level = data.GetCommandLevel(type);
				return;
			}
		}
	}

	#region Target selection
	/// <summary>
	/// Looks for a living, non-HQ unit of team 1 below half health. The loop does not stop early,
	/// so the last match in list order is returned.
	/// </summary>
	private static NGNetworkBehaviour GetHealingTarget()
	{
		int teamIndex = 1;
		NGNetworkBehaviour nearestTarget = null;

		for (int i = 0, n = InterfaceInstances.healthInstances.Count; i < n; i++)
		{
			IHealth healthInterface = InterfaceInstances.healthInstances[i];
			NGNetworkBehaviour behaviour = healthInterface as NGNetworkBehaviour;
			if (healthInterface == null || behaviour == null)
			{
				continue;
			}

			Building building = healthInterface as Building;
			Building_HQ hq = building as Building_HQ;
			if (hq)
			{
				continue;//Cannot heal HQ
			}

			if (!healthInterface.isAlive)
			{
				continue;
			}

			ITeam teamInterface = healthInterface as ITeam;
			if (teamInterface == null || teamInterface.team != teamIndex || teamInterface.team == -1)
			{
				continue;
			}

			if(healthInterface.healthPercentage >= 0.5f)
			{
				continue;//Does not need heal
			}

			nearestTarget = behaviour;
		}

		return nearestTarget;
	}

	/// <summary>
	/// Returns the first living enemy character, with a team neither 1 nor -1, whose shooting AI is
	/// currently targeting team 1's HQ.
	/// </summary>
	private static NGNetworkBehaviour GetHighPriorityThreat()
	{
		int teamIndex = 1;
		NGNetworkBehaviour nearestTarget = null;

		for (int i = 0, n = InterfaceInstances.healthInstances.Count; i < n; i++)
		{
			IHealth healthInterface = InterfaceInstances.healthInstances[i];
			NGNetworkBehaviour behaviour = healthInterface as NGNetworkBehaviour;
			if (healthInterface == null || behaviour == null)
			{
				continue;
			}

			Building building = healthInterface as Building;
			Building_HQ hq = building as Building_HQ;
			if (hq)
			{
				continue;
			}

			if (!healthInterface.isAlive)
			{
				continue;
			}

			if (!CanAttack(healthInterface))
			{
				continue;
			}

			ITeam teamInterface = healthInterface as ITeam;
            if (teamInterface == null || teamInterface.team == teamIndex || teamInterface.team == -1)
            {
                continue;
            }

            IWeapon weaponInterface = healthInterface as IWeapon;
			if(weaponInterface == null)
			{
				continue;
			}

			if(weaponInterface.shootAI == null)
			{
				continue;
			}

			if(weaponInterface.shootAI.currentTarget == Building_HQ.team1)
			{
				nearestTarget = behaviour;
				break;
			}
		}

		return nearestTarget;
	}

	/// <summary>
	/// Only Character instances count as attackable, so buildings are passed over too.
	/// </summary>
	private static bool CanAttack(IHealth enemy)
	{
        Character target = enemy as Character;
		if (target == null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Picks the first living enemy character that has a shooting AI, at least 35% health and any
	/// current target. It pairs that character's position with a random type from availableTypes;
	/// otherwise outputs stay NONE and zero.
	/// </summary>
	private static void GetOffensiveCommandPosition(CommandManager.CommandTypes[] availableTypes, ref CommandManager.CommandTypes commandType, ref Vector3 position)
	{
        commandType = CommandManager.CommandTypes.NONE;
		position = Vector3.zero;

		int teamIndex = 1;

		Dictionary<CommandManager.CommandTypes, float> types = new Dictionary<CommandManager.CommandTypes, float>();
		for (int i = 0; i < availableTypes.Length; i++)
		{
			CommandStat stat = CommandManager.GetCommandStats(availableTypes[i], data.GetCommandLevel(availableTypes[i]));
			if (stat != null)
			{
				types.Add(availableTypes[i], stat.CommandRadius);
			}
		}

		for (int i = 0, n = InterfaceInstances.healthInstances.Count; i < n; i++)
		{
			IHealth healthInterface = InterfaceInstances.healthInstances[i];
			NGNetworkBehaviour behaviour = healthInterface as NGNetworkBehaviour;
			if (healthInterface == null || behaviour == null)
			{
				continue;
			}

			Building building = healthInterface as Building;
			Building_HQ hq = building as Building_HQ;
			if (hq)
			{
				continue;
			}

			if (!healthInterface.isAlive)
			{
				continue;
			}

			if (!CanAttack(healthInterface))
			{
				continue;
			}

			ITeam teamInterface = healthInterface as ITeam;
            if (teamInterface == null || teamInterface.team == teamIndex || teamInterface.team == -1)
            {
                continue;
            }

            IWeapon weaponInterface = healthInterface as IWeapon;
			if (weaponInterface == null)
			{
				continue;
			}

			if (weaponInterface.shootAI == null)
			{
				continue;
			}

			if (healthInterface.healthPercentage < 0.35f)
			{
				continue;
			}

			if(weaponInterface.shootAI.currentTarget != null)
			{
				position = behaviour.cachedTransform.position;
				int commandIndex = Random.Range(0, availableTypes.Length);
				commandType = availableTypes[commandIndex];
				return;
			}
		}
	}
	#endregion

	internal static string BotName()
	{
		// During the tutorial, or before it is completed, the localized tutorial name wins over
		// any configured one.
		if (MatchManager.instance.TutorialFTUEIsActive || !ProfileManager.m_TutorialCompleted)
		{
			return I2.Loc.ScriptLocalization.Get("MoW/TUTORIAL_BOT_NAME");
		}

		// Without data, each call can return a different random name.
		return data == null ? m_BotNames[Random.Range(0, m_BotNames.Count)] : data.BotName;
	}

	internal static int BotXP()
	{
		// Scales the player's XP by a random float, then truncates; for example, XP 1000 gives 400
		// to 2000.
		return (int)(Random.Range(0.4f, 2f) * ProfileManager.m_PlayerXP);
	}

	/// <summary>
	/// Pool for the default bot name; indexes drawn with the int Random.Range always fall inside
	/// it.
	/// </summary>
	private static List<string> m_BotNames = new List<string>() 
	{
		"Johan_33", "Vieno", "Inge_17", "Mari4", "H3taH3ta", "crank777andrey", "HeDwiQ", "ManuzZz", "Hanne_Hanne", "Pär", 
		"long jio", "zrc", "Olof-Olof", "Hjördis", "VENUM", "Gunstaffson", "PATRYK", "mambo", "Graybrool", "GM", 
		"Gregg", "X_Teeem", "D34th", "CHAOyi", "Daduckk", "Sverkker", "Rennes13", "PaTTon", "Nov4","L3golass", 
		"лчовооыоуо", "jdjhjz", "Patttonz", "stete", "SwePat", "Jokerxxx", "SwedishDelight", "Didoklisura", "ZonBie", "Zon", 
		"SKTUJ", "Zlatt", "ZlataanIB", "EG_DAVE", "Rog", "GamePuntah", "Mike_～(*-*～)", "Bumbum", "YZL", "b00bi35", 
		"(*Y*)", "go go go。", "Ulle", "DeLaSoul", "Sweway_82", "Ronsseg", "Zims", "Gerardos-iPad", "Mikes-iPhone", "Acccii",
		"b4sshunt4r", "Lauraance", "faceROLL", "BigMaG", "goldenGoose", "tomCRUISE", "moneymoney", "hshdhdhhx", "hfvdua", "enter_pin",
		"BANK,bsxcd", "56tryrt", "fr33d0m", "klauser43", "jackpack", "tigers", "mak mak", "pig_1", "fonzifonzi", "alonz",
		"gwzhun", "1155511", "ErnoG", "CE3739", "Th000r", "YggDrasil", "T43-Gravf", "T9_Winston", "nimabia", "--ASRE",
		"IFGGS", "Måns", "sWEDENRULEz", "Doggo", "PIRR3", "Pirex", "Gusttaf", "EnterName", "нил_2", "aidos",

		"ICEMAN", "ICELANDMAN", "ngz_GAS", "kivo tarnel", "nsj", "zZLiViAZZz", "Dffy", "Sebastiann", "dghf9", "N0M4D",
		"WindWarrior", "zaFFron", "sudbdn", "MIGHTYWARRIOR", "DEHenriQUE", "hengrry", "JUSTME", "AvToR", "Daniel_7_1", "JONTZA",
		"TILDEee", "MAGNUSS", "Alisson", "baby^", "atorain", "ARRIVED", "Dylanm", "Pilot43", "KillerD21", "Bozzie",
		"iPear", "FearME", "DROOK", "Babooz11", "Ingrid3", "Rei_3", "NONE", "MilliFED", "DIDA", "kostay",
		"IdaIda", "4m4ndalee", "CZB", "Lils", "Maskinzz", "mapia", "p4t0fd00m", "l00tm4n", "manu_1", "King_Norway",

		"AAARRGH", "Ulonaas3", "veci", "Gaf0dfd", "yez", "Edward_00", "elizabeth79", "eddie11", "Edwin", "emma_2000",
		"elanor_x", "Evelyn61", "melvin123", "MichaelXX", "margaret02", "MarjorieGoT", "Mike_69", "marlenee_", "harryz", "HarveyXO",
		"howard_", "Hailey_zxy", "hardy", "Hanna69", "hans_hans", "Harriet_01"


	};

    #region UNET

    void UNetVersion()              // dummy function to get rid of "warning CS0108" when overriding
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // No fields of its own are written, so dirty stays false and the result equals the base
        // result.
        bool dirty = new bool();
        bool retval = base.OnSerialize(writer, forceAll);
        return dirty || retval;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
    #endregion
}
