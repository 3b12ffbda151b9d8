/*
 * Loads skill stats the same way commands are loaded. LoadSkillStats clears the flag and requests
 * /skill_stat, and OnSkillStatsLoaded fills a static list with one SkillStat per top-level JSON
 * element and then sets the flag. GetCommandStats picks an entry from that shared list by skill
 * type, rank and level.
 */
namespace CommandModule
{
using System;
using System.Collections.Generic;
using UnityEngine;
/*
===========================================================================
*/
public class SkillManager
{
    public enum SkillTypes
    {
        NONE,
        MISSILE_STRIKE,
    }
    /*
    ===========================================================================
    */
    internal static List<SkillStat> _skillStats = new List<SkillStat>();
    internal static bool skillStatsLoaded = false;

    static Action<string> sCallback = OnSkillStatsLoaded;
    internal static void LoadSkillStats()
    {
        skillStatsLoaded = false;
        // When NetworkRequestManager.Instance is null, no request is made and skillStatsLoaded
        // stays false.
        if (NetworkRequestManager.Instance != null)
        {
            SkillModuleRequests.GetSkillStats(NetworkRequestManager.Instance, sCallback);
        }
    }

    /*
    ===========================================================================
    */
    internal static void OnSkillStatsLoaded(string data)
    {
        skillStatsLoaded = true;
        // An empty reply still sets the flag but keeps the old list; the list is cleared only when
        // the parsed root tests true.
        if (string.IsNullOrEmpty(data)) { return; }

        JSONObject root = new JSONObject(data);
        if (root)
        {
            _skillStats.Clear();
            for (int i = 0; i < root.Count; ++i)
            {
                SkillStat stat = new SkillStat(root[i], null);
                _skillStats.Add(stat);
            }
        }
    }

    /*
    ===========================================================================
    */
    static List<SkillStat> tmpList = new List<SkillStat>();
    internal static SkillStat GetCommandStats(SkillTypes type, int rank = 1, int level = 1)
    {
        // An exact match on both rank and level is returned at once. Otherwise the result is the
        // last collected entry whose rank and level are both positive and no greater than
        // requested. Example: entries (1,1), (1,2) and (2,1) asked for rank 2, level 2 collect all
        // three and return (2,1).
        if (_skillStats == null) { return null; }
        // Shared static buffer; clearing it keeps results from an earlier call from being
        // returned.
        tmpList.Clear();
        for (int i = 0, l = _skillStats.Count; i < l; ++i)
        {
            SkillStat commandStat = _skillStats[i];
            if (commandStat == false) { continue; }
            if (commandStat.CommandType != type) { continue; }
            if(commandStat.Rank > 0 && commandStat.Level > 0)
            {
                if (commandStat.Rank == rank && commandStat.Level == level)
                {
                    return commandStat;
                }
                else if (commandStat.Rank <= rank && commandStat.Level <= level)
                {
                    tmpList.Add(commandStat);
                }                
            }
            for (int j = 0, m = commandStat.level_stats == null ? 0 : commandStat.level_stats.Length; j < m; ++j)
            {
                SkillStat playerStat = commandStat.level_stats[j];
                if (playerStat == false) { continue; }
                if (playerStat.Rank > 0 && playerStat.Level > 0)
                {
                    if (playerStat.Rank == rank && playerStat.Level == level)
                    {
                        return playerStat;
                    }
                    else if (playerStat.Rank <= rank && playerStat.Level <= level)
                    {
                        tmpList.Add(playerStat);
                    }
                }
            }
        }
        // Null when nothing qualifies, for example a request for rank or level 0.
        if(tmpList.Count == 0) return null;
        return tmpList[tmpList.Count - 1];
    }
    /*
    ===========================================================================
    */
}
/*
===========================================================================
*/
public static class SkillModuleRequests
{
    /*
    ===========================================================================
    */
    public static void GetSkillStats(this NetworkRequestManager manager, Action<string> callback)
    {
        // Forwards the /skill_stat path and the callback to NetworkRequestManager.Request.
        manager.Request("/skill_stat", callback);
    }
    /*
    ===========================================================================
    */
}
}
