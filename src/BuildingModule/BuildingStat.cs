/*
 * Builds per-level building statistics from a JSON object. Each property takes the level's own
 * JSON value when present and otherwise falls back to the previous level's value, or to a fixed
 * default for the first level. The constructor fills its own fields first and then recursively
 * builds the level_stats array, handing each new level the one before it. That way every level
 * sees fully resolved values from every earlier level. Sound clips are loaded through Unity's
 * Resources. A random clip is picked when one is requested.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BuildingModule
{
    /// <summary>
    /// Instances form a chain: the top-level stat is level zero of the chain, and each element of
    /// level_stats inherits from the element before it (the first from the top-level stat).
    /// </summary>
    public class BuildingStat
    {
        /// <summary>Returns true only if this stat is not null.</summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static implicit operator bool(BuildingStat o) => o != null;

        /// <summary>
        /// Stored upper-cased, because the constructor applies ToUpper to both the JSON value and
        /// the inherited value.
        /// </summary>
        internal string Type { get; private set; }

        /// <summary>
        /// The name of the unit
        /// </summary>
        internal string Name { get; private set; }

        /// <summary>
        /// The description of the unit.
        /// </summary>
        internal string Description { get; private set; }

		/// <summary>
		/// The type of weapon used by the unit
		/// </summary>
		internal string Weapon { get; private set; }

		/// <summary>
		/// The units current level. 0 is the first level.
		/// </summary>
		internal int Level { get; private set; }

		/// <summary>
		/// The maximum health of the unit.
		/// </summary>
		internal float MaxHealth { get; private set; }

        /// <summary>
        /// The minimum range the unit can attack.
        /// </summary>
        internal float MinimumRange { get; private set; }

        /// <summary>
        /// The maximum range the unit can attack.
        /// </summary>
        internal float Range { get; private set; }

		/// <summary>
		/// The damage value of the units attack.
		/// </summary>
		internal float Damage { get; private set; }

        /// <summary>
        /// The decay of the unit when hiding.
        /// </summary>
        internal float Decay { get; private set; }

        /// <summary>
        /// How quickly the unit can attack. 
        /// </summary>
        internal float RateOfFire { get; private set; }

        /// <summary>
        /// Defaults to 1 on a stat with no previous level, unlike most numeric stats, which default
        /// to 0.
        /// </summary>
        internal float AimingTime { get; private set; }

        /// <summary>
        /// How quickly the projectile reaches its target in seconds.
        /// </summary>
        internal float TimeToTarget { get; private set; }

        /// <summary>
        /// The Angle to use when <see cref="ShootAI.DamageSpread.CONE"/> is used.
        /// </summary>
        internal float SpreadAngle { get; private set; }

        /// <summary>
        /// The range to use when <see cref="ShootAI.DamageSpread.AREA"/> is used
        /// </summary>
        internal float SpreadRange { get; private set; }

        /// <summary>
        /// The spread type to use for damage.
        /// </summary>
        internal ShootAI.DamageSpread SpreadType { get; private set; }

        /// <summary>
        /// The radius of the units explosion.
        /// </summary>
        internal float Radius { get; private set; }

        /// <summary>The amount of time it takes to build the building.</summary>
        internal float TimeToBuild { get; private set; }

        /// <summary>The building update engineers in this range.</summary>
        internal float EngineerRange { get; private set; }

        /// <summary>The damage value of an artillery position
        /// that spawns units instead of shooting at a target.</summary>
        internal float ArtilleryDamage { get; private set; }

        /// <summary>The loading time between artillery attacks, in seconds.</summary>
        internal float ArtilleryLoadingTime { get; private set; }

        /// <summary>The time it will take for artillery projectiles to reach the target area.</summary>
        internal float ArtilleryProjectileFlyTime { get; private set; }

        /// <summary>The increase in damage the artillery gains with each attack.</summary>
        internal float DamageIncreasePerAttack { get; set; }

        /// <summary>The maximum increase in damage that this artillery can gain.</summary>
        internal float DamageIncreaseCap { get; set; }

        /// <summary>The percentage of extra units that this artillery position should spawn.</summary>
        internal float ExtraUnitPercentage { get; private set; }

        // SFX ARRAYS
        private AudioClip[] shootSoundClips;
        /// <summary>
        /// When a level's JSON has no sound list of its own, this field and the other sound arrays
        /// point to the previous level's same array object rather than a copy.
        /// </summary>
        private AudioClip[] destructionSoundClips;
        private AudioClip[] deploymentSoundClips;

        // if this stat has levels, the overwrites are added here
        internal BuildingStat[] level_stats;

        /// <summary>List of stats names per level</summary>
        private Dictionary<string, string> stats_names = new Dictionary<string, string>();

        /// <summary>
        /// Stays null when the constructor received a null stat, in which case the Get helpers
        /// below simply return their default values.
        /// </summary>
        private JSONObject json; // the data from the json file for this stat level

        // level_stats : [
        // 		{
        // 			name: "Light Tank: Upgrade 1",
        // 			level: 5,
        // 			stats_names: {},
        // 			description: "This level of description",
        // 			damage: 35,
        // 			range: 20,
        // 			rate_of_fire: 15
        // 		}
        // ]
        // every value is optional
        internal BuildingStat(JSONObject stat, BuildingStat previous, JSONObject statsNames = null)
        {
            // A null stat leaves every property at its C# default (null strings, zero numbers),
            // the sound arrays null and stats_names empty, so Type here is null rather than the
            // empty string used for inherited defaults.
            if (stat == null) return;

            // use base values where overrides are missing
            json = stat;
            // Each assignment follows the same fallback rule: JSON key, else previous level's
            // value, else base default. For example, base damage 20 and a level omitting damage
            // gives 20; if level 1 sets 35 and level 2 omits it, level 2 gets 35.
            Type = stat.GetString("type", !previous ? string.Empty : previous.Type).ToUpper();
            Name = stat.GetString("name", !previous ? string.Empty : previous.Name);
            Description = stat.GetString("description", !previous ? string.Empty : previous.Description);
            // Base defaults differ per stat: MaxHealth starts at 10000 and Level at -1 when there
            // is no previous stat and the JSON omits them.
            MaxHealth = stat.GetFloat("max_health", !previous ? 10000 : previous.MaxHealth);
            Level = stat.GetInt("level", !previous ? -1 : previous.Level);
            MinimumRange = stat.GetFloat("minimum_range", (previous ? previous.MinimumRange : 0));
            Range = stat.GetFloat("range", (previous ? previous.Range : 0));
            Damage = stat.GetFloat("damage", (previous ? previous.Damage : 0));
            RateOfFire = stat.GetFloat("rate_of_fire", (previous ? previous.RateOfFire : 0));
            AimingTime = stat.GetFloat("aiming_time", !previous ? 1f : previous.AimingTime);
            TimeToTarget = stat.GetFloat("time_to_target", (previous ? previous.TimeToTarget : 0));
            Radius = stat.GetFloat("radius", (previous ? previous.Radius : 0));
            // With no previous level and no spread_type key, damage spread falls back to FULL.
            SpreadType = stat.GetEnum("spread_type", !previous ? ShootAI.DamageSpread.FULL : previous.SpreadType);
            Decay = stat.GetFloat("decay", (previous ? previous.Decay : 0));
            ArtilleryDamage = stat.GetFloat("artilleryDamage", previous ? previous.ArtilleryDamage : 0);
            ArtilleryLoadingTime = stat.GetFloat("artillery_duration_between_hits", previous ? previous.ArtilleryLoadingTime : 0);
            ArtilleryProjectileFlyTime = stat.GetFloat("artillery_time_to_target", previous ? previous.ArtilleryProjectileFlyTime : 0);
            DamageIncreasePerAttack = stat.GetFloat("damage_increase_per_attack", previous ? previous.DamageIncreasePerAttack : 0);
            DamageIncreaseCap = stat.GetFloat("damage_increase_cap", previous ? previous.DamageIncreaseCap : 0);
            ExtraUnitPercentage = stat.GetFloat("extra_unit_percentage", previous ? previous.ExtraUnitPercentage : 0);
            // New Grid
            TimeToBuild = stat.GetFloat("time_to_build", previous ? previous.TimeToBuild : 0);
            // EngineerRange is the one range-like value whose base default is 1 instead of 0.
            EngineerRange = stat.GetFloat("engineer_range", previous ? previous.EngineerRange : 1);

            // Only the statsNames argument is read here, not this stat's own stats_names key. The
            // nested levels receive their parent's stats_names object, so a top-level stat gets
            // names only if its caller passes them.
            if (statsNames != null)
            {
                var keys = statsNames.keys;
                for (var i = 0; i < keys.Count; i++)
                {
                    // Dictionary.Add throws if the same key is added twice; a missing value is
                    // stored as an empty string.
                    stats_names.Add(keys[i], statsNames.GetString(keys[i], string.Empty));
                }
            }

            // load the shoot audio clips if there are any
            var sounds = stat.GetField("shoot_sounds");
            // When the JSON lists shoot sounds, the list fully replaces any inherited clips rather
            // than merging with them.
            if (sounds)
            {
                shootSoundClips = new AudioClip[sounds.Count];

                for (int i = 0; i < shootSoundClips.Length; ++i)
                {
                    // An empty path leaves a null slot in the array, and GetShootSoundClip may
                    // then return that null.
                    if (!string.IsNullOrEmpty(sounds[i].str))
                    {
                        // Resources.Load returns null when no asset exists at the path, which also
                        // leaves a null slot.
                        shootSoundClips[i] = Resources.Load<AudioClip>(sounds[i].str);
                    }
                }
            }
            // or use the base levels audio clips
            else if (previous)
            {
                // With neither a list nor a previous level, the array stays null and
                // GetShootSoundClip returns null.
                shootSoundClips = previous.shootSoundClips;
            }

            // do the same for destruction sounds
            sounds = stat.GetField("destruction_sounds");
            // Same rules as shoot sounds: a present list replaces the inherited one, and empty
            // paths become null entries.
            if (sounds)
            {
                destructionSoundClips = new AudioClip[sounds.Count];

                for (var i = 0; i < destructionSoundClips.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(sounds[i].str))
                    {
                        destructionSoundClips[i] = Resources.Load<AudioClip>(sounds[i].str);

                    }
                }
            }
            else if (previous)
            {
                destructionSoundClips = previous.destructionSoundClips;
            }

            // deployment sounds
            sounds = stat.GetField("deploy_sounds");
            // Deployment sounds follow the same replace-or-inherit rule as the other two lists.
            if (sounds)
            {
                deploymentSoundClips = new AudioClip[sounds.Count];

                for (var i = 0; i < deploymentSoundClips.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(sounds[i].str))
                    {
                        deploymentSoundClips[i] = Resources.Load<AudioClip>(sounds[i].str);
                    }
                }
            }
            else if (previous)
            {
                deploymentSoundClips = previous.deploymentSoundClips;
            }

            // Read from this stat's JSON and passed to every nested level, so all levels share one
            // set of stat names.
            var statsNameObject = stat.GetField("stats_names");
            var leveledStats = stat.GetField("level_stats");
            // This loop runs after all of this stat's own fields are assigned. If it ran earlier,
            // every level would inherit unset zero or null values instead of this stat's resolved
            // values.
            if (leveledStats)
            {
                level_stats = new BuildingStat[leveledStats.Count];
                // Starts the chain at this stat. For level_stats [A, B], A is built with this as
                // previous and B with A, so B inherits anything A and the base define but B omits.
                var tmp = this;
                for (int i = 0, max = leveledStats.Count; i < max; ++i)
                {
                    // tell the new stat about the stat it is overriding its values for
                    var tmp2 = new BuildingStat(leveledStats[i], tmp, statsNameObject);
                    level_stats[i] = tmp2;
                    tmp = tmp2;
                }
            }
        }


        /// <summary>
        /// Retrieve a property in the Building stat json object.
        /// </summary>
        /// <param name="key">property name</param>
        /// <param name="defaultValue">Value to use if no such property exists</param>
        /// <returns></returns>
        internal float GetFloat(string key, float defaultValue) { return json ? json.GetFloat(key, defaultValue) : defaultValue; }

        /// <summary>
        /// Retrieve a property in the building stat json object.
        /// </summary>
        /// <param name="key">property name</param>
        /// <param name="defaultValue">Value to use if no such property exists</param>
        /// <returns></returns>
        internal int GetInt(string key, int defaultValue) { return json ? json.GetInt(key, defaultValue) : defaultValue; }

        /// <summary>
        /// Retrieve a property in the building stat json object.
        /// </summary>
        /// <param name="key">property name</param>
        /// <param name="defaultValue">Value to use if no such property exists</param>
        /// <returns></returns>
        internal bool GetBool(string key, bool defaultValue) { return json ? json.GetBool(key, defaultValue) : defaultValue; }

        /// <summary>
        /// Retrieve a property in the building stat json object.
        /// </summary>
        /// <param name="key">property name</param>
        /// <param name="defaultValue">Value to use if no such property exists</param>
        /// <returns></returns>
        internal string GetString(string key, string defaultValue) { return json ? json.GetString(key, defaultValue) : defaultValue; }

        /// <summary>
        /// Retrieve a property in the building stat json object.
        /// </summary>
        /// <param name="key">property name</param>
        /// <param name="defaultValue">Value to use if no such property exists</param>
        /// <returns></returns>
        internal T GetEnum<T>(string key, T defaultValue) where T : struct, System.IConvertible { return json ? json.GetEnum(key, defaultValue) : defaultValue; }

        /// <summary>
        /// Gets the name for the requested stat if any.
        /// </summary>
        /// <param name="key">stat_name identifiers found in json</param>
        /// <returns></returns>
        internal string GetStatName(string key)
        {
            // Returns null for unknown keys instead of throwing.
            if (stats_names.ContainsKey(key)) return stats_names[key];
            return null;
        }

        /// <summary>Returns the list of stats names</summary>
        /// <returns>The dictionary of stats names.</returns>
        internal Dictionary<string, string> GetStatsNameList() { return stats_names; }

        /// <summary>
        /// Gets a random shooting audio clip for this building level.
        /// </summary>
        internal AudioClip GetShootSoundClip()
        {
            // Returns null when there is no array or it is empty, so callers must null-check the
            // result.
            if (shootSoundClips == null || shootSoundClips.Length == 0) return null;

            // Unity's integer Random.Range excludes the maximum, so a 3-element array yields an
            // index from 0 to 2.
            var i = UnityEngine.Random.Range(0, shootSoundClips.Length);
            return shootSoundClips[i];
        }

        /// <summary>
        /// Gets a random destruction audio clip for this building level.
        /// </summary>
        internal AudioClip GetDestructionSoundClip()
        {
            if (destructionSoundClips == null || destructionSoundClips.Length == 0) return null;

            // Same uniform choice as the shoot clip, and it can return a null slot left by a
            // missing or empty path.
            var i = UnityEngine.Random.Range(0, destructionSoundClips.Length);
            return destructionSoundClips[i];
        }

        /// <summary>
        /// Gets a random deployment audio clip for this building level.
        /// </summary>
        internal AudioClip GetDeploymentSoundClip()
        {
            // A null or empty array, whether loaded or inherited, makes this return null.
            if (deploymentSoundClips == null || deploymentSoundClips.Length == 0) return null;

            var i = UnityEngine.Random.Range(0, deploymentSoundClips.Length);
            return deploymentSoundClips[i];
        }
    }
}
