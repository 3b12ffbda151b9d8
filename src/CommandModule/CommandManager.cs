/*
 * Keeps a static list of command stat entries fetched from the server and answers lookups by
 * command type against it. LoadCommandStats clears the loaded flag and asks NetworkRequestManager
 * for the /officercommands path. OnCommandStatsLoaded is passed in as the callback; it parses the
 * reply into one CommandStat per top-level JSON element and sets the flag. Most getters search
 * only the top-level entries with List.Find and return a fixed fallback when nothing matches,
 * while GetMaxLevel and GetCommandStats also walk each entry's level_stats. All state is static,
 * so every caller shares one list, and a lookup made before any reply arrives gets the fallback.
 */
namespace CommandModule
{
using CharacterModule;
using System;
using System.Collections.Generic;
using UnityEngine;
/*
===========================================================================
*/
public class CommandManager
{
/// <summary>
/// Command kinds matched against the command_type field of each stat entry. COMMAND_NONE is an
/// alias of NONE, both 0, so COMMAND_DIG_IN is 1 and the values run up to COMMAND_MORTAR_BUILDING
/// at 18; LAST_ITEM, at 19, comes after every real command.
/// </summary>
public enum CommandTypes
{
    NONE,
    COMMAND_NONE = NONE,
    COMMAND_DIG_IN,
    COMMAND_MISSILE_STRIKE,
    COMMAND_RALLY,
    COMMAND_FIRST_AID,
    COMMAND_NAVAL_BOMBARDMENT,
    COMMAND_BOMB_DROP,
    COMMAND_NAPALM_STRIKE,
    COMMAND_GAS_STRIKE,
    COMMAND_MINE,
    COMMAND_MACHINE_GUN_BUILDING,
    COMMAND_BARRACKS,
    COMMAND_RADAR,
    COMMAND_KENNEL,
    COMMAND_SUPERCANNON,
    COMMAND_PARATROOPERS,
    COMMAND_COLLEEN,
    COMMAND_SUPPLYDEPOT,
    COMMAND_MORTAR_BUILDING,

    LAST_ITEM,
}
/*
===========================================================================
*/
internal static List<CommandStat> _commandStats = new List<CommandStat>();
/// <summary>
/// Set false when a request starts and true when any reply arrives, even an empty one, so it marks
/// that a reply came back rather than that the list holds data.
/// </summary>
internal static bool commandStatsLoaded = false;


/// <summary>
/// Cached delegate, so every LoadCommandStats call hands the same callback instance to the request.
/// </summary>
static Action<string> sCallback = OnCommandStatsLoaded;
internal static void LoadCommandStats() 
{
    // If NetworkRequestManager.Instance is null, no request is made and the flag stays false, so
    // code waiting on it keeps waiting until a later call succeeds.
    commandStatsLoaded = false;
    if (NetworkRequestManager.Instance != null)
    {
        CommandModuleRequests.GetCommandStats(NetworkRequestManager.Instance, sCallback);
    }
}

/*
===========================================================================
*/
internal static void OnCommandStatsLoaded(string data) 
{
    commandStatsLoaded = true;
    // A null or empty reply keeps the entries from the previous load.
    if (string.IsNullOrEmpty(data)) { return; }

    JSONObject root = new JSONObject(data);
    if (root)
    {
        // The list is cleared only when root tests true, so an unusable reply also keeps the old
        // entries.
        _commandStats.Clear();
        for (int i = 0; i < root.Count; ++i)
        {
            // Each top-level element starts a new chain with no previous entry; its level_stats
            // are built inside the CommandStat constructor.
            CommandStat stat = new CommandStat(root[i], null);
            _commandStats.Add(stat);
        }
    }
}

/*
===========================================================================
*/
public static int GetRank(CommandTypes type)
{
    // Falls back to 1 when no entry of this type exists, while a loaded entry whose JSON lacks
    // rank reports -1.
    if (_commandStats == null) { return 1; }    
    CommandStat stat = null;
    // Find returns the first top-level entry of this type; level_stats entries are not searched by
    // these getters.
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return 1; }
    return stat.Rank;
}

/*
===========================================================================
*/
public static int GetUnlockLevel(CommandTypes type)
{
    if (_commandStats == null) { return 1; }
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return 1; }
    return stat.UnlockLevel;
}

/*
===========================================================================
*/
internal static bool IsArtillery(CommandTypes type)
{
    // Decided by a fixed set of five types rather than by the loaded stats, so it gives the same
    // answer before and after loading.
    return type == CommandTypes.COMMAND_MISSILE_STRIKE ||
            type == CommandTypes.COMMAND_BOMB_DROP ||
            type == CommandTypes.COMMAND_NAPALM_STRIKE ||
            type == CommandTypes.COMMAND_GAS_STRIKE ||
            type == CommandTypes.COMMAND_NAVAL_BOMBARDMENT;
}

/*
===========================================================================
*/
internal static CommandStat GetCommandStatByType(CommandTypes type)
{
    // Same search as Find, except that null slots are skipped; returns null when the type is
    // absent.
    if (_commandStats == null) { return null; }
    for (int i = 0; i < _commandStats.Count; ++i)
    {
        CommandStat c = _commandStats[i];
        if (c == null) { continue; }
        if (c.CommandType == type)
        {
            return c;
        }
    }
    return null;
}

/*
===========================================================================
*/
internal static Officer.OfficerType GetPreconditionOfficer(CommandTypes type)
{   
    if (_commandStats == null) { return Officer.OfficerType.NONE; }    
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return Officer.OfficerType.NONE; }
    return stat.PreconditionOfficer;
}

/*
===========================================================================
*/
internal static bool IsBuilding(CommandTypes type) 
{
    if (_commandStats == null) { return false; }
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return false; }
    // Reads is_building from the top-level entry's raw JSON; false when either the entry or the
    // key is missing.
    return stat.GetBool("is_building", false);
}

/*
===========================================================================
*/
internal static bool IsReinforcements(CommandTypes type)
{
    // Fixed type check, like IsArtillery; GetReinforcementUnitType gives the squad type from the
    // loaded stats.
    return type == CommandTypes.COMMAND_COLLEEN || type == CommandTypes.COMMAND_PARATROOPERS;
}

/*
===========================================================================
*/
internal static bool IsWholeMapAllowed(CommandTypes type) 
{
    if (_commandStats == null) { return false; }    
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return false; }
    return stat.GetBool("whole_map_allowed", false);
}

/*
===========================================================================
*/
internal static string GetName(CommandTypes type) 
{
    // An unknown type gives an empty string, not null, here and in GetDescription.
    if (_commandStats == null) { return string.Empty; }    
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return string.Empty; }
    return stat.Name;
}
/*
===========================================================================
*/
internal static string GetDescription(CommandTypes type)
{
    if (_commandStats == null) { return string.Empty; }    
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return string.Empty; }
    return stat.Description;
}
/*
===========================================================================
*/
internal static int  GetDeployCost(CommandTypes type)
{
    // A missing type gives 1, but a loaded entry without deploy_cost gives -1, the CommandStat
    // default.
    if (_commandStats == null) { return 1; }    
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return 1; }
    return stat.DeployCost;
}
internal static CharacterManager.SquadTypes GetReinforcementUnitType(CommandTypes type)
{
    if (_commandStats == null) { return CharacterManager.SquadTypes.NONE; }    
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return CharacterManager.SquadTypes.NONE; }
    // reinforcements_type has no CommandStat property, so it is read straight from the JSON; NONE
    // when it is absent.
    return stat.GetEnum("reinforcements_type", CharacterManager.SquadTypes.NONE);
}

/*
===========================================================================
*/
public static Sprite GetUnitRankSprite(CommandTypes type)
{    
    Sprite s = null;
    CommandStat stat = null;
    stat = _commandStats.Find(commandStat => commandStat.CommandType == type);
    if (stat == null) { return null; }
    // Ranks 2, 3 and 4 each pick their own background. Rank 1, the -1 from a missing rank key and
    // any other value all fall to the common card background.
    switch (stat.Rank)
    {
        case 1:
        default:
            {
                s = SpriteManager.Instance.GetSprite("UI_CardBackground_Common");
            }
            break;
        case 2:
            {
                s = SpriteManager.Instance.GetSprite("UI_CardBackground_Uncommon");
            }
            break;
        case 3:
            {
                s = SpriteManager.Instance.GetSprite("UI_CardBackground_Legendary");
            }
            break;
        case 4:
            {
                s = SpriteManager.Instance.GetSprite("UI_CardBackground_Heroic");
            }
            break;

    }
    return s;
}

/*
===========================================================================
*/
static List<CommandStat> tmpList = new List<CommandStat>();
/// <summary>
/// Highest Level among the level_stats of every entry of this type, starting from 1. A type with no
/// levels, or only levels below 1, reports 1; levels 1, 2 and 3 give 3. The top-level entry's own
/// Level is not taken into account.
/// </summary>
public static int GetMaxLevel(CommandTypes type) 
{
    int ret = 1;
    for (int i = 0, l = _commandStats.Count; i < l; ++i)
    {
        CommandStat commandStat = _commandStats[i];
        // == false goes through CommandStat's implicit bool conversion, so this skips null slots.
        if (commandStat == false) { continue; }
        if (commandStat.CommandType != type) { continue; }

        for (int j = 0, m = commandStat.level_stats == null ? 0 : commandStat.level_stats.Length; j < m; ++j)
        {
            CommandStat playerStat = commandStat.level_stats[j];
            if (playerStat == false) { continue; }            
            ret = Mathf.Max(playerStat.Level, ret);
        }
    }
    return ret;
}

/*
===========================================================================
*/
public static CommandStat GetCommandStats(CommandTypes type, int level) 
{
    // Searches each top-level entry of the type and then its level_stats, and returns at once on
    // an exact Level match. Otherwise it returns the last collected entry with 0 < Level <= level.
    // Example: levels 1, 2 and 3 with level 5 return the level-3 entry, level 2 returns the
    // level-2 entry at once, and level 0 returns null. An entry with Level -1, the default for a
    // missing key, never qualifies.
    if (_commandStats == null) { return null; }
    // Shared static buffer reused on every call; clearing it keeps leftovers from an earlier call
    // from being returned.
    tmpList.Clear();
    for (int i = 0, l = _commandStats.Count; i < l; ++i)
    {
        CommandStat commandStat = _commandStats[i];
        if (commandStat == false) { continue; }
        if (commandStat.CommandType != type) { continue; }
        if(commandStat.Level > 0)
        {
            if(commandStat.Level == level)
            {
                return commandStat;
            }
            else if(commandStat.Level <= level)
            {
                tmpList.Add(commandStat);
            }
        }
        for (int j = 0, m = commandStat.level_stats == null ? 0 : commandStat.level_stats.Length; j < m; ++j)
        {
            CommandStat playerStat = commandStat.level_stats[j];
            if (playerStat == false) { continue; }
            if (playerStat.Level > 0)
            {
                if (playerStat.Level == level)
                {
                    return playerStat;
                }
                else if (playerStat.Level <= level)
                {
                    tmpList.Add(playerStat);
                }
            }
        }
    }
    if(tmpList.Count == 0) { return null; }
    // This is the entry added last, which is the highest level only when entries appear in
    // ascending level order.
    return tmpList[tmpList.Count - 1];
}   
/*
===========================================================================
*/
}
/*
===========================================================================
*/
public static class CommandModuleRequests
{
public static void GetCommandStats(this NetworkRequestManager manager, Action<string> callback) {
    // Extension method, so callers can write manager.GetCommandStats(callback); it only forwards
    // the /officercommands path and the callback to Request.
    manager.Request("/officercommands", callback);
}
}
/*
===========================================================================
*/
}
