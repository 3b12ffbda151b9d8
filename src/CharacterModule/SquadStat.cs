/*
 * Builds one squad card from its JSON entry, loading the sound clips listed there, and then takes
 * the character's per-level stats through SetCharacterStats. GetCharacterStats picks the exact
 * level or the nearest lower level present. The sound getters return a random clip from the loaded
 * set, or null when none is set. Special sounds are kept only for keys that parse to a Specials
 * value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterModule
{
    /// <summary>
    /// One squad card: which character it fields and how many, its cost, rank and level range, the
    /// officer it needs, its sounds, and the character's stats per level.
    /// </summary>
    public class SquadStat
    {
        public enum Specials
        {
            Healing
        }

        /// <summary>
        /// Starts empty so GetCharacterStats returns null, rather than failing, before any stats
        /// are set.
        /// </summary>
        private List<CharacterStat> _characterStats = new List<CharacterStat>();
        private AudioClip[] _deploySoundClips;
        private AudioClip[] _shootSoundClips;
        private Dictionary<Specials, AudioClip[]> _specialSoundClips = new Dictionary<Specials, AudioClip[]>();

        internal SquadStat(JSONObject stat)
        {
            SquadType = stat.GetEnum("_id", CharacterManager.SquadTypes.NONE);
            CharacterType = stat.GetEnum("character_type", CharacterManager.CharacterTypes.NONE);
            // The texts come from localization keyed by the squad type, like the character texts.
            Name = I2.Loc.ScriptLocalization.Get("Cards/" + SquadType);
            Description = I2.Loc.ScriptLocalization.Get("Cards/" + SquadType + "_DESCRIPTION");
            DeployCost = stat.GetInt("deploy_cost", 1);
            Rank = stat.GetInt("rank", 1);
            UnitCount = stat.GetInt("unit_count", 1);
            UnlockLevel = stat.GetInt("unlock_level", 1);
            MaximumLevel = stat.GetInt("maximum_level", 1);
            PreconditionOfficer = stat.GetEnum("precondition_officer", Officer.OfficerType.NONE);

            _deploySoundClips = LoadClips(stat.GetField("deploy_sounds"));
            _shootSoundClips = LoadClips(stat.GetField("shoot_sounds"));
            JSONObject specials = stat.GetField("special_sounds");
            if (specials)
            {
                foreach (string key in specials.keys)
                {
                    // TryParseEnum takes a ref, so the variable needs a starting value. Only keys
                    // that parse are stored; others are skipped.
                    Specials special = Specials.Healing;
                    if (ToolKit.TryParseEnum(ref special, key))
                        _specialSoundClips[special] = LoadClips(specials.GetField(key));
                }
            }
        }

        // Each entry is a Resources path; one that fails to load leaves a null clip.
        private static AudioClip[] LoadClips(JSONObject paths)
        {
            if (!paths) return null;
            AudioClip[] clips = new AudioClip[paths.Count];
            for (int i = 0; i < clips.Length; i++)
                clips[i] = Resources.Load<AudioClip>(paths[i].str);
            return clips;
        }

        /// <summary>
        /// Shared by all three sound getters, so each treats missing and empty arrays the same way.
        /// </summary>
        private static AudioClip PickClip(AudioClip[] clips)
        {
            // Returns null when the sounds field was absent (LoadClips gave null) or listed no
            // paths.
            if (clips == null || clips.Length == 0) return null;
            // The integer Range excludes its upper bound, so three clips give index 0, 1 or 2.
            return clips[UnityEngine.Random.Range(0, clips.Length)];
        }

        public CharacterManager.SquadTypes SquadType { get; private set; }
        public CharacterManager.CharacterTypes CharacterType { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public int DeployCost { get; private set; }
        public int Rank { get; private set; }
        public int UnitCount { get; private set; }
        public int UnlockLevel { get; private set; }
        public int MaximumLevel { get; private set; }
        public Officer.OfficerType PreconditionOfficer { get; private set; }

        internal void SetCharacterStats(List<CharacterStat> stats)
        {
            // A null list becomes an empty one, keeping the loop in GetCharacterStats safe.
            _characterStats = stats ?? new List<CharacterStat>();
        }

        /// <summary>
        /// The stats of that level, or of the highest level below it; null when there are none.
        /// </summary>
        public CharacterStat GetCharacterStats(int level)
        {
            // With levels 1, 3 and 5, level 4 gives the level 3 stats, level 7 gives 5, and level
            // 0 gives null.
            CharacterStat result = null;
            for (int i = 0; i < _characterStats.Count; i++)
            {
                CharacterStat stat = _characterStats[i];
                // Null entries are skipped so the level comparisons never dereference them.
                if (stat == null) continue;
                if (stat.Level == level) return stat;
                // The strict comparison keeps the first of several entries with the same lower
                // level. An exact match returns at once, so the first exact entry wins.
                if (stat.Level < level && (result == null || stat.Level > result.Level)) result = stat;
            }
            return result;
        }

        public AudioClip GetDeploySoundClip()
        {
            return PickClip(_deploySoundClips);
        }

        public AudioClip GetShootSoundClip()
        {
            return PickClip(_shootSoundClips);
        }

        public AudioClip GetSpecialSoundClip(Specials special)
        {
            AudioClip[] clips;
            // A special with no clips loaded gives null, the same as an empty clip array.
            return _specialSoundClips.TryGetValue(special, out clips) ? PickClip(clips) : null;
        }
    }
}
