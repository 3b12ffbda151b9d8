/*
 * Holds static, process-wide lookup tables for character level stats, squad stats, upgrade
 * requirements and donation rewards, all filled from server replies, and answers queries against
 * them. Loading is a chain: LoadUnitStats requests character stats, OnUnitStatsLoaded builds the
 * per-character level lists and then requests squad stats, and OnSquadStatsLoaded builds the squad
 * table and attaches each squad's level list. Squads therefore depend on character stats already
 * being in place. characterStatsLoaded is cleared at the start of the chain and set when it ends,
 * even if a reply was empty. Upgrade and donation tables load separately. Query methods fall back
 * to fixed values such as 1, 0, an empty string or null while data is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CharacterModule
{
    public class CharacterManager
    {
        /// <summary>
        /// The array index is the rarity rank used by GetRarity and the key of _upgradeStats, so
        /// the order matters: 0 is NONE, 3 is RARE and 5 is LEGENDARY.
        /// </summary>
        public static string[] RARITY_NAMES = { "NONE", "COMMON", "UNCOMMON", "RARE", "EPIC", "LEGENDARY" };

        /// <summary>
        /// Maps each character type to its level entries in reply order. OnUnitStatsLoaded clears
        /// and refills it, and OnSquadStatsLoaded hands these lists to the squads that use each
        /// type.
        /// </summary>
        internal static Dictionary<CharacterTypes, List<CharacterStat>> _characterStats = new Dictionary<CharacterTypes, List<CharacterStat>>();
        /// <summary>
        /// Keyed by each squad's own SquadType, so a keyed lookup and a scan comparing SquadType
        /// find the same entry.
        /// </summary>
        internal static Dictionary<SquadTypes, SquadStat> _squadStats = new Dictionary<SquadTypes, SquadStat>();
        /// <summary>
        /// Keyed by rarity index from RARITY_NAMES. Each list holds that rarity's requirement
        /// entries, one per level, and GetUpgradeStat searches it linearly.
        /// </summary>
        internal static Dictionary<int, List<UpgradeData>> _upgradeStats = new Dictionary<int, List<UpgradeData>>();
        /// <summary>
        /// Keyed by rank. GetDonationReward reads it.
        /// </summary>
        internal static Dictionary<int, DonationData> _donationRewards = new Dictionary<int, DonationData>();
        /// <summary>
        /// Keyed by the "required" threshold. DonationRankAmount searches it from the highest key
        /// down.
        /// </summary>
        internal static Dictionary<int, DonationClanData> _donationRewardsClan = new Dictionary<int, DonationClanData>();
        /// <summary>
        /// False while a character and squad load is in flight, and true once the chain has
        /// finished.
        /// </summary>
        internal static bool characterStatsLoaded = false;

        /// <summary>
        /// Looks up the localized text under "MoW/" plus the rarity name and falls back to the raw
        /// name when that text is null or empty. For example, rank 3 tries "MoW/RARE" and returns
        /// "RARE" if the key has no text. A rank outside 0 to 5 throws IndexOutOfRangeException.
        /// </summary>
        internal static string GetRarity(int rank)
        {
            return string.IsNullOrEmpty(I2.Loc.ScriptLocalization.Get("MoW/" + RARITY_NAMES[rank])) ? 
                RARITY_NAMES[rank] : 
                I2.Loc.ScriptLocalization.Get("MoW/" + RARITY_NAMES[rank]);
        }

        internal static void LoadUnitStats()
        {
            // The flag is cleared before the request so callers can wait on it. If no
            // NetworkRequestManager instance exists, no request is sent and the flag stays false.
            characterStatsLoaded = false;
            if (NetworkRequestManager.Instance)
            {
                NetworkRequestManager manager = NetworkRequestManager.Instance;
                CharacterModuleRequests.GetCharacterStats(manager, OnUnitStatsLoaded);
            }
        }

        internal static void LoadUpgradeConfig()
        {
            NetworkRequestManager nrm = NetworkRequestManager.Instance;
            string url = "/player_cards/upgrade_requirements";
            // Expects an array of entries, each with a rarity name and a requirements array. It
            // appends one UpgradeData per requirement to the list under that rarity's index, so
            // "EPIC" entries go under key 4. Entries without a rarity are skipped, and an empty
            // reply leaves the table unchanged.
            nrm.Request(url, (string reply) =>
            {
                if (string.IsNullOrEmpty(reply)) return;
                JSONObject j = new JSONObject(reply);
                for (int i = 0; i < j.Count; i++)
                {
                    string name = j[i].GetString("rarity", string.Empty);
                    if (string.IsNullOrEmpty(name)) continue;
                    int index = Array.IndexOf(RARITY_NAMES, name);

                    if(j[i].HasField("requirements"))
                    {
                        JSONObject jsonArray = j[i]["requirements"];
                        for (int k = 0; k < jsonArray.Count; k++)
                        {
                            UpgradeData data = new UpgradeData(jsonArray[k]);
                            // The first requirement for a rarity creates its list. Later ones are
                            // appended in reply order.
                            if (_upgradeStats.ContainsKey(index)) _upgradeStats[index].Add(data);
                            else
                            {
                                List<UpgradeData> newList = new List<UpgradeData>();
                                newList.Add(data);
                                _upgradeStats.Add(index, newList);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reads an array of reward entries keyed by rank. A rank of 0 or below is skipped,
        /// including a missing rank, which reads as 0. When two entries share a rank, the first one
        /// read is kept.
        /// </summary>
        internal static void LoadDonationRewards(JSONObject j)
        {
            for (int i = 0; i < j.Count; i++)
            {
                int rank = j[i].GetInt("rank", 0);
                if (rank <= 0) continue;
                {
                    DonationData donationData = new DonationData(j[i]);
                    if (!_donationRewards.ContainsKey(rank))
                    {
                        _donationRewards[rank] = donationData;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern keyed by the clan threshold "required". A missing field reads
        /// as -1 and is skipped, 0 is kept, and the first entry for a threshold wins.
        /// </summary>
        internal static void LoadDonationClanRewards(JSONObject j)
        {
            for (int i = 0; i < j.Count; i++)
            {
                int required = j[i].GetInt("required", -1);
                if (required < 0) continue;
                {
                    DonationClanData donationData = new DonationClanData(j[i]);
                    if (!_donationRewardsClan.ContainsKey(required))
                    {
                        _donationRewardsClan[required] = donationData;
                    }
                }
            }
        }

        /// <summary>
        /// Value 19 is not assigned. LAST_ITEM sits one past the highest real value, 32.
        /// </summary>
        public enum CharacterTypes
        {
            NONE = 0,
            LIGHT_INFANTRY = 1,
            PARATROOPER = 2,
            K9 = 3,
            SHOTGUNNER = 4,
            MEDIC = 5,
            LIGHT_TANK = 6,
            GRENADIER = 7,
            BAZOOKA = 8,
            SNIPER = 9,
            GOLIATH = 10,
            JEEP = 11,
            TINCAN_TANK = 12,
            COLLEEN = 13,
            LIGHT_INFANTRY_SQUAD = 14,
            LIGHT_INFANTRY_PLATOON = 15,
            BOSS_TANK = 16,
            BOSS_SNIPER = 17,
            BOSS_GRENADIER = 18,
            RADAR = 20,
            HOWITZER = 21,
            MOTORCYCLE = 22,
            ENGINEER = 23,
            MEDIUM_TANK = 24,
            MISSILE_TRUCK = 25,
            HEAVY_TANK = 26,
            FLAMETHROWER = 27,
            BIOGRENADIER = 28,
            SABOTEUR = 29,
            HEAVY_GUNNER = 30,
            ATTURRET = 31,
            BIOFLAMETHROWER = 32,
            LAST_ITEM = 33
        }

        /// <summary>
        /// Unit cards run from 1 to 23, with LAST_ITEM_UNIT right after them. The other cards use
        /// values from 200 up, except CARD_MACHINE_GUN at 102, so the enum is not contiguous.
        /// </summary>
        public enum SquadTypes
        {
            NONE = 0,
            CARD_FIRETEAM = 1,
            CARD_SQUAD = 2,
            CARD_PLATOON = 3,
            CARD_SHOTGUNNER = 4,
            CARD_RPG = 5,
            CARD_MEDIC = 6,
            CARD_GRENADIER = 7,
            CARD_SNIPER = 8,
            CARD_FLAMETHROWER = 9,
            CARD_GUNNER_JEEP = 10,
            CARD_LIGHT_TANK = 11,
            CARD_GOLIATH = 12,
            CARD_HOWITZER = 13,
            CARD_MEDIUM_TANK = 14,
            CARD_MISSILE_TRUCK = 15,
            CARD_HEAVY_TANK = 16,
            CARD_SABOTEUR = 17,
            CARD_ATTURRET = 18,
            CARD_HEAVY_GUNNER = 19,
            CARD_MOTORCYCLE = 20,
            CARD_K9 = 21,
            CARD_BIOGRENADIER = 22,
            CARD_BIOFLAMETHROWER = 23,
            LAST_ITEM_UNIT = 24,


            CARD_MINE = 200,
            CARD_MACHINE_GUN = 102,
            CARD_KENNEL = 202,
            CARD_COLLEEN = 203,
            CARD_BOSS_TANK = 204,
            CARD_BOSS_SNIPER = 205,
            CARD_BOSS_GRENADIER = 206,
            CARD_ENGINEER = 207,
            CARD_RADAR = 208,
            CARD_PARATROOPERS = 209,
            CARD_MORTAR = 210,
            LAST_ITEM = 211

        }

        /// <summary>
        /// Values run from 0 to 3 in declaration order. GetUpgradeMaterialSprite returns null for
        /// NONE.
        /// </summary>
        public enum UpgradeMaterial
        {
            INFRANTRY = 0,
            VEHICLE,
            COMMAND,
            NONE
        }

        /// <summary>
        /// This is the last step of the load chain, so the flag is set first. It stays set even if
        /// the reply is empty or does not parse, and in that case the previous squad table is kept.
        /// </summary>
        private static void OnSquadStatsLoaded(string data)
        {
            characterStatsLoaded = true;
            if (string.IsNullOrEmpty(data)) return;
            JSONObject json = new JSONObject(data);
            if (json)
            {
                // The table is cleared only after the reply parses, so a failed reply leaves the
                // old squads in place.
                _squadStats.Clear();
                for (int i=0; i<json.Count; i++)
                {
                    SquadStat squad = new SquadStat(json[i]);
                    // Needs _characterStats filled by OnUnitStatsLoaded. A squad whose character
                    // type is missing is logged but still added, without level stats.
                    if (_characterStats.ContainsKey(squad.CharacterType)) squad.SetCharacterStats(_characterStats[squad.CharacterType]);
                    else Debug.LogError("Can't find charactertype " + squad.CharacterType);

                    // A repeated squad type is logged and the first entry is kept.
                    if (_squadStats.ContainsKey(squad.SquadType)) Debug.LogError("Duplicate squad type " + squad.SquadType);
                    else _squadStats.Add(squad.SquadType, squad);
                }
            }
        }

        /// <summary>
        /// Builds the per-character level lists and then requests squad stats. An empty reply ends
        /// the chain here: the flag is set and no squad request is sent.
        /// </summary>
        internal static void OnUnitStatsLoaded(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                characterStatsLoaded = true;
                return;
            }
            
            JSONObject json = new JSONObject(data);
            if (json)
            {
                _characterStats.Clear();
                // Carries the previous level forward so CharacterStat can inherit any field a
                // level omits. For example, if level 1 gives max_health 200 and level 2 omits it,
                // level 2 also gets 200.
                CharacterStat prevStat = null;
                for (int i = 0; i < json.Count; i++)
                {
                    JSONObject characterEntry = json[i];
                    JSONObject statNames = characterEntry.GetField("stats_names");
                    JSONObject levels = characterEntry.GetField("levels");
                    JSONObject ability = characterEntry.GetField("ability");
                    CharacterTypes type = characterEntry.GetEnum("_id", CharacterTypes.NONE);
                    // A character without a levels array adds no entries.
                    int count = levels ? levels.Count : 0;
                    for (int k = 0; k < count; k++)
                    {
                        CharacterStat stat = new CharacterStat(type, levels[k], prevStat, statNames);

                        if (_characterStats.ContainsKey(stat.CharacterType)) _characterStats[stat.CharacterType].Add(stat);
                        else
                        {
                            List<CharacterStat> newList = new List<CharacterStat>();
                            newList.Add(stat);
                            _characterStats.Add(stat.CharacterType, newList);
                        }
                        
                        prevStat = stat;
                        // The same ability JSON object is attached to every level of this
                        // character.
                        if (ability != null)
                        {
                            stat.AddAbilityPackage(ability);
                        }
                        
                    }
                    // Reset so that the next character's first level starts from CharacterStat's
                    // fixed defaults instead of inheriting from this character.
                    prevStat = null;
                }
            }

            // Reached for any non-empty reply, even one that did not parse, so squad loading still
            // runs.
            NetworkRequestManager manager = NetworkRequestManager.Instance;
            CharacterModuleRequests.GetSquadStats(manager, OnSquadStatsLoaded);
        }

        /// <summary>
        /// Returns 1 when the squad is unknown or not yet loaded.
        /// </summary>
        internal static int GetUnitCount(SquadTypes type)
        {
            if (_squadStats == null) return 1;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return 1;
            return squadStat.UnitCount;
        }
        
        /// <summary>
        /// A missing squad costs 1 and logs a warning instead of throwing.
        /// </summary>
        internal static int GetDeployCost(SquadTypes type)
        {
            if (_squadStats == null)
            {
                UnityEngine.Debug.LogWarning("GetDeployCost: Stats not loaded");
                return 1;
            }
            
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat))
            {
                UnityEngine.Debug.LogWarning("Couldn't find deploy cost for " + type);
                return 1;
            }
            
            return squadStat.DeployCost;
        }

        /// <summary>
        /// Maps rank to a card background: 2 gives Uncommon, 3 Legendary, 4 Heroic, 5 Artifact, and
        /// any other rank Common. Returns null for an unknown squad.
        /// </summary>
        public static Sprite GetUnitRankSprite(SquadTypes type)
        {
            SquadStat squadStat = null;
            if (!_squadStats.TryGetValue(type, out squadStat)) return null;
            
            Sprite rankSprite;
            switch (squadStat.Rank)
            {
                case 2:
                    rankSprite = SpriteManager.Instance.GetSprite("UI_CardBackground_Uncommon");
                    break;
                case 3:
                    rankSprite = SpriteManager.Instance.GetSprite("UI_CardBackground_Legendary");
                    break;
                case 4:
                    rankSprite = SpriteManager.Instance.GetSprite("UI_CardBackground_Heroic");
                    break; 
                case 5:
                    rankSprite = SpriteManager.Instance.GetSprite("UI_CardBackground_Artifact");
                    break;
                default:
                    rankSprite = SpriteManager.Instance.GetSprite("UI_CardBackground_Common");
                    break;
            }
            return rankSprite;
        }
        
        /// <summary>
        /// Maps INFRANTRY, VEHICLE and COMMAND to sprites Type1 to Type3 and returns null for
        /// anything else.
        /// </summary>
        public static Sprite GetUpgradeMaterialSprite(UpgradeMaterial material)
        {
            Sprite materialSprite;
            switch (material)
            {
                case UpgradeMaterial.INFRANTRY:
                    materialSprite = SpriteManager.Instance.GetSprite("UI_UpgradeMaterial_Type1");
                    break;
                case UpgradeMaterial.VEHICLE:
                    materialSprite = SpriteManager.Instance.GetSprite("UI_UpgradeMaterial_Type2");
                    break;
                case UpgradeMaterial.COMMAND:
                    materialSprite = SpriteManager.Instance.GetSprite("UI_UpgradeMaterial_Type3");
                    break;
                default:
                    return null;
            }
            return materialSprite;
        }

        internal static string GetName(SquadTypes type)
        {
            if (_squadStats == null) return string.Empty;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return string.Empty;
            return squadStat.Name;
        }
        
        internal static Officer.OfficerType GetPreconditionOfficer(SquadTypes type)
        {
            if (_squadStats == null) return Officer.OfficerType.NONE;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return Officer.OfficerType.NONE;
            return squadStat.PreconditionOfficer;
        }

        /// <summary>
        /// Returns 0 when the squad is unknown or not yet loaded.
        /// </summary>
        internal static int GetMaxLevel(SquadTypes type)
        {
            if (_squadStats == null) return 0;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return 0;
            return squadStat.MaximumLevel;
        }
        
        internal static string GetDescription(SquadTypes type)
        {
            if (_squadStats == null) return string.Empty;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return string.Empty;
            return squadStat.Description;
        }

        public static CharacterTypes GetCharacterTypeFor(SquadTypes type)
        {
            if (_squadStats == null) return CharacterTypes.NONE;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return CharacterTypes.NONE;
            return squadStat.CharacterType;
        }

        /// <summary>
        /// Delegates the level lookup to SquadStat, which holds the list attached in
        /// OnSquadStatsLoaded. Returns null when the squad is unknown.
        /// </summary>
        public static CharacterStat GetCharacterStats(SquadTypes type, int level)
        {
            if (_squadStats == null) return null;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return null;
            return squadStat.GetCharacterStats(level);
        }
        
        /// <summary>
        /// Scans linearly and returns the first squad built on this character type. If several
        /// squads share one, the result depends on dictionary enumeration order. Returns null when
        /// none matches.
        /// </summary>
        public static SquadStat GetSquadStatFromUnitType(CharacterTypes type)
        {
            if (_squadStats == null) return null;
            foreach (KeyValuePair<SquadTypes, SquadStat> keyValuePair in _squadStats)
            {
                if (keyValuePair.Value.CharacterType == type)
                {
                    return keyValuePair.Value;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Entries are keyed by their own SquadType, so this scan gives the same result as a keyed
        /// lookup.
        /// </summary>
        public static SquadStat GetSquadStatBySquadType(SquadTypes type)
        {
            if (_squadStats == null) return null;
            foreach (KeyValuePair<SquadTypes, SquadStat> keyValuePair in _squadStats)
            {
                if (keyValuePair.Value.SquadType == type)
                {
                    return keyValuePair.Value;
                }
            }
            return null;
        }

        public static AudioClip GetSquadDeployAudioClip(SquadTypes type)
        {
            if (_squadStats == null) return null;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return null;
            return squadStat.GetDeploySoundClip();
        }
        
        /// <summary>
        /// Defaults to 1, so GetUpgradeStat treats an unknown squad as COMMON.
        /// </summary>
        public static int GetRank(SquadTypes type)
        {
            if (_squadStats == null) return 1;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return 1;
            return squadStat.Rank;
        }
        
        public static int GetUnlockLevel(SquadTypes type)
        {
            if (_squadStats == null) return 1;
            SquadStat squadStat;
            if (!_squadStats.TryGetValue(type, out squadStat)) return 1;
            return squadStat.UnlockLevel;
        }

        /// <summary>
        /// Links squads to upgrade requirements through rarity. The squad's rank selects the list
        /// loaded under that rarity index, and the first entry with a matching Level is returned.
        /// For example, a rank 4 squad at level 3 reads the EPIC list and returns the entry whose
        /// Level is 3, or null if there is none.
        /// </summary>
        public static UpgradeData GetUpgradeStat(SquadTypes type, int level)
        {
            int rank = GetRank(type);
            List<UpgradeData> upgradeList;
            if (!_upgradeStats.TryGetValue(rank, out upgradeList)) return null;

            for (int i = 0; i < upgradeList.Count; i++)
            {
                if(upgradeList[i].Level == level)
                {
                    return upgradeList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no reward was loaded for that rank.
        /// </summary>
        public static DonationData GetDonationReward(int rank)
        {
            if (_donationRewards.ContainsKey(rank))
                return _donationRewards[rank];
            return null;
        }

        /// <summary>
        /// Uses the same search as the squad overload, with the rank taken from CommandManager, so
        /// commands and squads share one requirements table keyed by rarity index.
        /// </summary>
        public static UpgradeData GetUpgradeStat(CommandModule.CommandManager.CommandTypes type,int level)
        {
            int rank = CommandModule.CommandManager.GetRank(type);
            List<UpgradeData> upgradeList;
            if (!_upgradeStats.TryGetValue(rank, out upgradeList)) return null;

            for (int i = 0; i < upgradeList.Count; i++)
            {
                if (upgradeList[i].Level == level)
                {
                    return upgradeList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Cards not listed here, such as CARD_ATTURRET, CARD_MOTORCYCLE, CARD_ENGINEER,
        /// CARD_PARATROOPERS and the boss cards, fall through to NONE.
        /// </summary>
        public static PlayerUnitsModule.CardType GetCardType(SquadTypes squadType)
        {
            switch (squadType)
            {
                case SquadTypes.CARD_FIRETEAM:
                case SquadTypes.CARD_SQUAD:
                case SquadTypes.CARD_PLATOON:
                case SquadTypes.CARD_SHOTGUNNER:
                case SquadTypes.CARD_RPG:
                case SquadTypes.CARD_MEDIC:
                case SquadTypes.CARD_GRENADIER:
                case SquadTypes.CARD_SNIPER:
                case SquadTypes.CARD_FLAMETHROWER:
                case SquadTypes.CARD_GUNNER_JEEP:
                case SquadTypes.CARD_LIGHT_TANK:
                case SquadTypes.CARD_GOLIATH:
                case SquadTypes.CARD_HOWITZER:
                case SquadTypes.CARD_MEDIUM_TANK:
                case SquadTypes.CARD_MISSILE_TRUCK:
                case SquadTypes.CARD_HEAVY_TANK:
                case SquadTypes.CARD_SABOTEUR:
                case SquadTypes.CARD_K9:
                case SquadTypes.CARD_BIOGRENADIER:
                case SquadTypes.CARD_BIOFLAMETHROWER:
                case SquadTypes.CARD_COLLEEN:
                    return PlayerUnitsModule.CardType.UNIT;
                
                case SquadTypes.CARD_MINE:
                case SquadTypes.CARD_KENNEL:
                case SquadTypes.CARD_RADAR:
                case SquadTypes.CARD_MORTAR:
                case SquadTypes.CARD_MACHINE_GUN:
                    return PlayerUnitsModule.CardType.BUILDING;
            }

            return PlayerUnitsModule.CardType.NONE;
        }

        /// <summary>
        /// Sorts the clan thresholds from highest to lowest on each call and returns the reward of
        /// the highest threshold not above exp. For example, with thresholds 0, 100 and 500 and exp
        /// 250, the amount of the 100 entry is returned. With no thresholds loaded, or exp below
        /// all of them, it returns 10.
        /// </summary>
        public static int DonationRankAmount(int exp)
        {
            foreach (var item in _donationRewardsClan.OrderByDescending(item => item.Key))
            {
                if (item.Key <= exp)
                {
                    return item.Value.RewardAmount;
                }
            }
            return 10;
        }
    }
}
