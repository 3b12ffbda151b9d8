/*
 * Holds the stats of one command, or of one of its levels, read from a JSONObject. The constructor
 * reads typed fields with fallbacks taken from a previous entry and loads sound clips from
 * Resources by path. It then builds level_stats as a chain in which each level inherits from the
 * one before it, starting from this entry. The raw JSON is kept so the Get helpers can read keys
 * that have no property. An implicit bool conversion lets null tests be written as if (stat) or
 * stat == false.
 */
namespace CommandModule
{
using System;
using System.Collections.Generic;
using UnityEngine;
/*
===========================================================================
*/
public class CommandStat
{
    internal AudioClip[] explosionSoundClips;
    internal AudioClip[] deploySoundClips;
    internal CommandStat[] level_stats;
    /// <summary>
    /// Raw JSON for this entry; it stays null when the constructor gets a falsy stat, and every Get
    /// helper then returns its default.
    /// </summary>
    private JSONObject json;
    /// <summary>
    /// Display names for stat keys, filled only from the _statsNames argument. A top-level entry
    /// built by CommandManager therefore has none, while each level entry gets its parent's
    /// stats_names object.
    /// </summary>
    private Dictionary<string, string> stats_names = new Dictionary<string, string>();
    internal CommandStat(JSONObject stat, CommandStat previous, JSONObject _statsNames = null)
    {
        // A falsy stat leaves every property at its type default, so CommandType is NONE and Rank,
        // Level and UnlockLevel are 0 rather than -1.
        if (!stat) { return; }
        json = stat;       
        // Each field falls back to previous's value, so a level lists only the keys it changes.
        // Example: top-level deploy_cost 3; level 1 omits it and gets 3, level 2 sets 4, level 3
        // omits it and gets 4.
        CommandType = stat.GetEnum("command_type",  !previous ? CommandManager.CommandTypes.NONE : previous.CommandType);
        Name = stat.GetString("name", !previous ? string.Empty : previous.Name);                                
        // The description comes from localization keyed by the command type, not from JSON, so
        // levels share it through the inherited CommandType.
        Description = I2.Loc.ScriptLocalization.Get("Cards/" + CommandType + "_DESCRIPTION");        
        DeployCost = stat.GetInt("deploy_cost", !previous ?  -1 : previous.DeployCost);        
        DeployDelay = stat.GetFloat("deploy_delay", !previous ? 0 : previous.DeployDelay);
        // Level, Rank and UnlockLevel are not inherited from previous; an entry without the key
        // gets -1.
        Level = stat.GetInt("level", -1);
        MaximumLevel = stat.GetInt("maximum_level", !previous ? 0 : previous.MaximumLevel);
        Rank = stat.GetInt("rank", -1);
        UnlockLevel = stat.GetInt("unlock_level", -1);

        FuseXP = stat.GetInt("fuse_xp", !previous ? 0 : previous.FuseXP);
        FuseCost = stat.GetInt("fuse_cost", !previous ? 0 : previous.FuseCost);
        RequiredXP = stat.GetInt("xp_required", !previous ? 1000 : previous.RequiredXP);

        NumberOfAgents = stat.GetInt("number_of_agents", !previous ? 0 : previous.NumberOfAgents);
        DamageOfAgents = stat.GetInt("damage_of_agents", !previous ? 0 : previous.DamageOfAgents);
        RadiusOfAgents = stat.GetFloat("radius_of_agents", !previous ? 0.5f : previous.RadiusOfAgents);
        
        CommandRadius = stat.GetFloat("radius", !previous ? 0.5f : previous.CommandRadius);
        Duration = stat.GetFloat("duration", !previous ? 5 : previous.Duration);
        Damage = stat.GetFloat("damage", !previous ? 0 : previous.Damage);
        DamageOverTime = stat.GetFloat("damage_over_time", !previous ? 0 : previous.DamageOverTime);
        DamageOverTimeAttackSpeedMultiplier = stat.GetFloat("damage_over_time_attack_speed_multiplier", !previous ? 0 : previous.DamageOverTimeAttackSpeedMultiplier);
        Stun = stat.GetBool("stun", previous ? previous.Stun : false);
		SpreadType = stat.GetEnum("spread_type", !previous ? ShootAI.DamageSpread.FULL : previous.SpreadType);

        IsBuilding = stat.GetBool("is_building", previous ? previous.IsBuilding : false);
        BuildingType = stat.GetString("building_type", !previous ? string.Empty : previous.BuildingType);        
        PreconditionOfficer = stat.GetEnum("precondition_officer", !previous ? Officer.OfficerType.NONE : previous.PreconditionOfficer);

        JSONObject names = _statsNames;
        if (names != null)
        {
            var keys = names.keys;
            for (int i = 0; i < keys.Count; ++i)
            {                
                stats_names.Add(keys[i], names.GetString(keys[i], string.Empty));
            }
        }

        JSONObject explosionSounds = stat.GetField("explosion_sounds");
        if (explosionSounds)
        {
            explosionSoundClips = new AudioClip[explosionSounds.Count];
            for (int i = 0; i < explosionSoundClips.Length; i++)
            {
                // Each element's str is used as a Resources path; Resources.Load returns null when
                // no AudioClip is found there, leaving a null slot that the getters can return.
                explosionSoundClips[i] = Resources.Load<AudioClip>(explosionSounds[i].str);
            }
        }
        else if (previous)
        {
            // A level without its own sound list shares the previous entry's array instance.
            explosionSoundClips = previous.explosionSoundClips;
        }

        JSONObject deploySounds = stat.GetField("deploy_sounds");
        if (deploySounds)
        {
            deploySoundClips = new AudioClip[deploySounds.Count];
            for (int i = 0; i < deploySoundClips.Length; i++)
            {
                deploySoundClips[i] = Resources.Load<AudioClip>(deploySounds[i].str);
            }
        }
        else if (previous)
        {
            deploySoundClips = previous.deploySoundClips;
        }

        // Passed to every level built below, so those levels get these display names; levels
        // nested deeper get their own parent's names.
        JSONObject statsNames = stat.GetField("stats_names");

        JSONObject lst = stat.GetField("level_stats");
        if (lst)
        {
            level_stats = new CommandStat[lst.Count];
            // The first level inherits from this entry, and each later level from the level built
            // just before it.
            CommandStat p = this;
            
            for (int i = 0, l = lst.Count; i < l; ++i)
            {                
                CommandStat s = new CommandStat(lst[i], p, statsNames);
                level_stats[i] = s;
                p = s;
            }
        }
    }

    /// <summary>
    /// Lets callers write if (stat), !stat or stat == false as null checks.
    /// </summary>
    public static implicit operator bool(CommandStat o)
    {
        return o != null;
    }

    internal CommandManager.CommandTypes CommandType { get; private set; }
    internal int DeployCost { get; private set; }    
    internal float DeployDelay { get; private set; }    
    internal string Name { get; private set; }
    internal string Description { get; private set; }
    internal int Rank { get; private set; }
    internal int UnlockLevel { get; private set; }
    internal int Level { get; private set; }
    internal int MaximumLevel { get; private set; }
    internal int FuseXP { get; private set; }
    internal int FuseCost { get; private set; }
    internal int RequiredXP { get; private set; }
    internal int NumberOfAgents { get; private set; }
    internal int DamageOfAgents { get; private set; }
    internal float RadiusOfAgents { get; private set; }
    internal float CommandRadius { get; private set; }
    internal float Duration { get; private set; }
    internal float Damage { get; private set; }
    internal float DamageOverTime { get; private set; }
    internal float DamageOverTimeAttackSpeedMultiplier { get; private set; }    
    internal bool Stun { get; private set; }    
    internal float SpeedIncrease { get; private set; }
	internal ShootAI.DamageSpread SpreadType { get; private set; }
    internal bool IsBuilding { get; private set; }    
    internal string BuildingType { get; private set; }
    internal Officer.OfficerType PreconditionOfficer { get; private set; }

    internal float GetFloat(string key, float defaultValue)
    {
        // These read the raw JSON, so they can reach keys with no property; unlike the properties,
        // they do not inherit from previous.
        return !json ? defaultValue : json.GetFloat(key, defaultValue);
    }
    internal int GetInt(string key, int defaultValue)
    {
        return !json ? defaultValue : json.GetInt(key, defaultValue);
    }
    internal bool GetBool(string key, bool defaultValue)
    {
        return !json ? defaultValue : json.GetBool(key, defaultValue);
    }
    internal string GetString(string key, string defaultValue)
    {
        return !json ? defaultValue : json.GetString(key, defaultValue);
    }
    internal T GetEnum<T>(string key, T defaultValue) where T : struct, System.IConvertible
    {
        return !json ? defaultValue : json.GetEnum(key, defaultValue);
    }      
    internal string GetStatName(string key)
    {        
        // Returns null for a key that has no name.
        if (stats_names.ContainsKey(key))
        {
            return stats_names[key];
        }
        return null;
    }
    internal Dictionary<string, string> GetStatNameList()
    {
        // Returns the live dictionary, so changes made by a caller affect this entry.
        return stats_names;
    }

    internal AudioClip GetExplosionSoundClip()
    {
        if (explosionSoundClips == null || explosionSoundClips.Length == 0)
        {
            return null;
        }

        // With int bounds Random.Range excludes the maximum, so the index runs from 0 to Length -
        // 1.
        var rand = UnityEngine.Random.Range(0, explosionSoundClips.Length);
        return explosionSoundClips[rand];
    }

    internal AudioClip GetDeploySoundClip()
    {
        if (deploySoundClips == null || deploySoundClips.Length == 0)
        {
            return null;
        }

        var rand = UnityEngine.Random.Range(0, deploySoundClips.Length);
        return deploySoundClips[rand];
    }
}
/*
===========================================================================
*/
}
