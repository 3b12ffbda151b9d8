/*
 * Static store of the building stats loaded from the server (GET /buildingstats): one entry per
 * building type, whose level_stats hold the stats of each level.
 */
using System.Collections.Generic;

namespace BuildingModule
{
    public static class BuildingManager
    {
        internal static Dictionary<string, BuildingStat> _buildingStats = new Dictionary<string, BuildingStat>();
        internal static bool buildingStatsLoaded = false;

        /// <summary>
        /// The loaded flag is set even when the reply is empty, so waiting code goes on.
        /// </summary>
        internal static void LoadBuildingStats()
        {
            buildingStatsLoaded = false;
            if (NetworkRequestManager.Instance)
                NetworkRequestManager.Instance.Request("/buildingstats", OnBuildingStatsLoaded);
        }

        internal static void OnBuildingStatsLoaded(string data)
        {
            buildingStatsLoaded = true;
            if (string.IsNullOrEmpty(data)) return;

            JSONObject json = new JSONObject(data);
            _buildingStats.Clear();
            for (int i = 0; i < json.Count; i++)
            {
                BuildingStat stat = new BuildingStat(json[i], null, json[i].GetField("stats_names"));
                if (!string.IsNullOrEmpty(stat.Type))
                    _buildingStats[stat.Type] = stat;
            }
        }

        /// <summary>
        /// The stats of a building type (any case, e.g. "Building_HQ") at a level; null when the type
        /// or level is unknown.
        /// </summary>
        public static BuildingStat GetBuildingStats(string type, int level)
        {
            BuildingStat stat;
            if (type == null || !_buildingStats.TryGetValue(type.ToUpper(), out stat)) return null;
            if (stat.Level == level) return stat;
            for (int i = 0; stat.level_stats != null && i < stat.level_stats.Length; i++)
            {
                if (stat.level_stats[i] && stat.level_stats[i].Level == level)
                    return stat.level_stats[i];
            }
            return null;
        }
    }
}
