/*
 * Represents one level of one character type, built from that level's JSON entry. Each field
 * missing from the entry takes the previous level's value, or a fixed default on a character's
 * first level, so the data only needs to list what changes per level. The raw level JSON and an
 * optional ability JSON are kept, and the Get accessors read keys that have no typed property from
 * them. Each instance also copies its own stat-name map from "stats_names". The implicit bool
 * conversion lets callers test an instance, including a null one, with if (stat) or !previous.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterModule
{
    public class CharacterStat
    {

        internal CharacterStat(CharacterManager.CharacterTypes type, JSONObject stat, CharacterStat previous, JSONObject statsNames = null)
        {
            // A falsy entry returns before anything is set. Every property keeps its type default
            // (0, null or NONE), and the accessors return their default values.
            if (!stat)
            {
                return;
            }

            json = stat;

            // System
            CharacterType = type; 
            // Localized under "Cards/" plus the enum name. The description key has "_DESCRIPTION"
            // appended.
            Name = I2.Loc.ScriptLocalization.Get("Cards/" + type.ToString());
            Description = I2.Loc.ScriptLocalization.Get("Cards/" + type.ToString() + "_DESCRIPTION");
            // A level of -1 marks an entry with no level field.
            Level = stat.GetInt("level", -1);

            // Generic
            MaxHealth = stat.GetFloat("max_health", !previous ? 100 : previous.MaxHealth);
            // Each line reads its key and otherwise falls back through !previous, which uses the
            // implicit bool operator. A null previous gives the fixed first-level default, here 5;
            // otherwise the previous level's value is used.
            MovementSpeed = stat.GetFloat("movement_speed", !previous ? 5 : previous.MovementSpeed);
            AccelerationSpeed = stat.GetFloat("acceleration_speed", !previous ? 15 : previous.AccelerationSpeed);
            RotationSpeed = stat.GetFloat("rotation_speed", !previous ? 180 : previous.RotationSpeed);
            RotationAccelerationSpeed = stat.GetFloat("rotation_acceleration_speed", !previous ? 100 : previous.RotationAccelerationSpeed);
            Range = stat.GetFloat("range", !previous ? 0 : previous.Range);
            MinimumRange = stat.GetFloat("minimum_range", !previous ? 0 : previous.MinimumRange);
            Damage = stat.GetFloat("damage", !previous ? 0 : previous.Damage);
            RateOfFire = stat.GetFloat("rate_of_fire", !previous ? 0 : previous.RateOfFire);
            TimeToTarget = stat.GetFloat("time_to_target", !previous ? 0 : previous.TimeToTarget);
            Radius = stat.GetFloat("radius", !previous ? 0 : previous.Radius);
            AimingTime = stat.GetFloat("aiming_time", !previous ? 0 : previous.AimingTime);
            SpreadAngle = stat.GetFloat("spread", !previous ? 0 : previous.SpreadAngle);
            SpreadRange = stat.GetFloat("spread_range", !previous ? 5 : previous.SpreadRange);
            // On a first level, SpreadType falls back to DamageSpread.FULL.
            SpreadType = stat.GetEnum("spread_type", !previous ? ShootAI.DamageSpread.FULL : previous.SpreadType);

            // Unique
            DamageOverTime = stat.GetFloat("damage_over_time", !previous ? 25 : previous.DamageOverTime);
            // On a first level, the damage-over-time fields default to 25 damage, 5 duration,
            // interval 1 and multiplier 1.
            DamageOverTimeDuration = stat.GetFloat("damage_over_time_duration", !previous ? 5 : previous.DamageOverTimeDuration);
            DamageOverTimeInterval = stat.GetFloat("damage_over_time_interval", !previous ? 1 : previous.DamageOverTimeInterval);
            DamagerOverTimeAttackSpeedMultiplier = stat.GetFloat("damage_over_time_attack_speed_multiplier", !previous ? 1 : previous.DamagerOverTimeAttackSpeedMultiplier);

            DurationOfFire = stat.GetFloat("duration_of_fire", !previous ? 0 : previous.DurationOfFire);
            IntervalOfFire = stat.GetFloat("interval_of_fire", !previous ? 0 : previous.IntervalOfFire);
            ProjectileCount = stat.GetInt("projectile_count", !previous ? 0 : previous.ProjectileCount);

            DamageIncreasePerAttack = stat.GetFloat("damage_increase_per_attack", !previous ? 0 : previous.DamageIncreasePerAttack);
            DamageIncreaseCap = stat.GetFloat("damage_increase_cap", !previous ? 0 : previous.DamageIncreaseCap);
            DamageIncreaseRelativeToHealth = stat.GetFloat("damage_increase_health_amount", !previous ? 0 : previous.DamageIncreaseRelativeToHealth);
            
            // The link flags always start false here. Their setters are internal, so other code
            // sets them after construction.
            CanBeLinked = false;
            LinkParent = false;

            // Copies every key of the stats_names object with its string value, falling back to an
            // empty string.
            if(statsNames != null)
            {
                List<string> keys = statsNames.keys;
                for (int i = 0; i < keys.Count; i++)
                {
                    stats_names.Add(keys[i], statsNames.GetString(keys[i], string.Empty));
                }
            }
        }
        
        /// <summary>
        /// Lets a reference be tested as a condition; null converts to false.
        /// </summary>
        public static implicit operator bool(CharacterStat o) => o != null;

        internal CharacterManager.CharacterTypes CharacterType { get; private set; }
        internal string Name { get; private set; }
        internal string Description { get; private set; }
        internal int Level { get; private set; }
        internal float MaxHealth { get; private set; }
        internal float MovementSpeed { get; private set; }
        internal float AccelerationSpeed { get; private set; }
        internal float RotationSpeed { get; private set; }
        internal float RotationAccelerationSpeed { get; private set; }
        internal float Range { get; private set; }
        internal float MinimumRange { get; private set; }
        internal float Damage { get; private set; }
        internal float RateOfFire { get; private set; }
        internal float TimeToTarget { get; private set; }
        internal float Radius { get; private set; }
        internal float AimingTime { get; private set; }
        internal float SpreadAngle { get; private set; }
        internal float SpreadRange { get; private set; }
        internal ShootAI.DamageSpread SpreadType { get; private set; }
        /// <summary>
        /// Fixed at 0 for every instance.
        /// </summary>
        internal float DeployDelay => 0;
        internal int StartDelay => 0;
        internal float DamageOverTime { get; private set; }
        internal float DamageOverTimeDuration { get; private set; }
        internal float DamageOverTimeInterval { get; private set; }
        /// <summary>
        /// Unlike most properties, this and the damage-increase values have internal setters and
        /// can change after construction.
        /// </summary>
        internal float DamagerOverTimeAttackSpeedMultiplier { get; set; }
        internal float DurationOfFire { get; private set; }
        internal float IntervalOfFire { get; private set; }
        internal int ProjectileCount { get; private set; }
        internal float DamageIncreasePerAttack { get; set; }
        internal float DamageIncreaseCap { get; set; }
        internal float DamageIncreaseRelativeToHealth { get; set; }
        internal bool CanBeLinked { get; set; }
        internal bool LinkParent { get; set; }

        /// <summary>
        /// With fromAbility set, the key is read from the attached ability JSON; otherwise it is
        /// read from the level JSON. If the chosen JSON is missing, defaultValue is returned. The
        /// other accessors follow the same rule.
        /// </summary>
        internal float GetFloat(string key, float defaultValue, bool fromAbility=false)
        {
            if (fromAbility)
            {
                return !jsonAbility ? defaultValue : jsonAbility.GetFloat(key, defaultValue);
            }
            return !json ? defaultValue : json.GetFloat(key, defaultValue);
        }
        
        internal int GetInt(string key, int defaultValue, bool fromAbility=false)
        {
            if (fromAbility)
            {
                return !jsonAbility ? defaultValue : jsonAbility.GetInt(key, defaultValue);
            }
            return !json ? defaultValue : json.GetInt(key, defaultValue);
        }
        
        internal bool GetBool(string key, bool defaultValue, bool fromAbility=false)
        {
            if (fromAbility)
            {
                return !jsonAbility ? defaultValue : jsonAbility.GetBool(key, defaultValue);
            }
            return !json ? defaultValue : json.GetBool(key, defaultValue);
        }
        
        internal string GetString(string key, string defaultValue, bool fromAbility=false)
        {
            if (fromAbility)
            {
                return !jsonAbility ? defaultValue : jsonAbility.GetString(key, defaultValue);
            }
            return !json ? defaultValue : json.GetString(key, defaultValue);
        }
        
        internal T GetEnum<T>(string key, T defaultValue, bool fromAbility=false) where T : struct, IConvertible
        {
            if (fromAbility)
            {
                return !jsonAbility ? defaultValue : jsonAbility.GetEnum(key, defaultValue);
            }
            return !json ? defaultValue : json.GetEnum(key, defaultValue);
        }

        /// <summary>
        /// Returns null when the key was not in stats_names.
        /// </summary>
        internal string GetStatName(string key)
        {
            if (stats_names.ContainsKey(key))
                return stats_names[key];
            return null;
        }

        /// <summary>
        /// Returns this instance's own dictionary, so changes made through it are seen by later
        /// GetStatName calls.
        /// </summary>
        internal Dictionary<string, string> GetStatNameList()
        {
            return stats_names;
        }

        /// <summary>
        /// A null package is ignored and leaves any earlier package in place. A later call replaces
        /// the package.
        /// </summary>
        internal void AddAbilityPackage(JSONObject abilityPackage)
        {
            if (abilityPackage == null) return;
            jsonAbility = abilityPackage;
        }

        /// <summary>
        /// Null if the constructor returned early on a falsy entry.
        /// </summary>
        private JSONObject json;
        private JSONObject jsonAbility;
        private Dictionary<string, string> stats_names = new Dictionary<string, string>();
    }
}
