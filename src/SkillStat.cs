/*
 * One skill's stats and its per-level entries, in CommandStat's shape: each level entry inherits
 * from the one before it.
 */
using CommandModule;

public class SkillStat
{
	internal SkillStat[] level_stats;

	internal SkillStat(JSONObject stat, SkillStat previous)
	{
		if (!stat) { return; }
		CommandType = stat.GetEnum("skill_type", !previous ? SkillManager.SkillTypes.NONE : previous.CommandType);
		// Level and Rank are never inherited, so each level entry carries its own.
		Level = stat.GetInt("level", -1);
		Rank = stat.GetInt("rank", -1);

		JSONObject lst = stat.GetField("level_stats");
		if (lst)
		{
			level_stats = new SkillStat[lst.Count];
			SkillStat p = this;
			for (int i = 0; i < lst.Count; ++i)
			{
				level_stats[i] = new SkillStat(lst[i], p);
				p = level_stats[i];
			}
		}
	}

	public static implicit operator bool(SkillStat o)
	{
		return o != null;
	}

	internal SkillManager.SkillTypes CommandType { get; private set; }
	internal int Level { get; private set; }
	internal int Rank { get; private set; }
}
