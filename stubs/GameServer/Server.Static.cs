// Game server stand-in: the static data the client loads at boot (config, unit, squad, command, skill, officer and
// building stats, upgrade requirements, chest buckets, daily chests, news). Data/cards.json names each card type once
// with its level-1 values; the per-level rows are generated from them here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        public const int MaxLevel = 5;
        public static readonly string[] Rarities = { "NONE", "COMMON", "UNCOMMON", "RARE", "EPIC", "LEGENDARY" };

        static readonly HashSet<string> vehicles = new HashSet<string> { "JEEP", "MOTORCYCLE", "LIGHT_TANK", "MEDIUM_TANK",
            "HEAVY_TANK", "TINCAN_TANK", "GOLIATH", "HOWITZER", "MISSILE_TRUCK", "ATTURRET", "BOSS_TANK", "RADAR" };

        static JsonObject cardTables;
        /// <summary>A table of Data/cards.json (characters, squads, commands, buildings): one space-separated row per type.</summary>
        static IEnumerable<string[]> Rows(string table) =>
            (cardTables ??= (JsonObject)Data("cards"))[table].AsArray().Select(r => Str(r).Split(' '));

        static double Num(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Player cards: the squads and commands of the card tables, with their rank.</summary>
        public static IEnumerable<(string card, int rank, bool unit)> CardTypes() =>
            Rows("squads").Select(r => (r[0], int.Parse(r[2]), true)).Concat(Rows("commands").Select(r => (r[0], int.Parse(r[1]), false)));

        public static int RankOf(string card) => CardTypes().Where(c => c.card == card).Select(c => c.rank).FirstOrDefault(1);

        public static string MaterialOf(string card)
        {
            if (card.StartsWith("COMMAND")) return "COMMAND";
            var row = Rows("squads").Concat(Rows("squads_other")).FirstOrDefault(r => r[0] == card);
            return row != null && vehicles.Contains(row[1]) ? "VEHICLE" : "INFRANTRY";
        }

        static JsonObject Names(params string[] keys)
        {
            var o = new JsonObject();
            foreach (var k in keys) o[k] = k.ToUpperInvariant();
            return o;
        }

        static JsonArray Levels(int from, Func<int, JsonObject> row) =>
            new JsonArray(Enumerable.Range(from, MaxLevel - from + 1).Select(l => (JsonNode)row(l)).ToArray());

        static JsonNode CharacterStats() => new JsonArray(Rows("characters").Select(r => (JsonNode)new JsonObject
        {
            ["_id"] = r[0],
            ["stats_names"] = Names("max_health", "damage", "range", "rate_of_fire", "movement_speed"),
            ["levels"] = Levels(1, l => new JsonObject
            {
                ["level"] = l,
                ["max_health"] = Math.Round(Num(r[1]) * (1 + 0.1 * (l - 1))),
                ["movement_speed"] = Num(r[2]),
                ["range"] = Num(r[3]),
                ["minimum_range"] = r[0] == "HOWITZER" ? 4 : 0,
                ["damage"] = Math.Round(Num(r[4]) * (1 + 0.1 * (l - 1)), 1),
                ["rate_of_fire"] = Num(r[5]),
                ["aiming_time"] = 0.5,
                ["heal_amount"] = r[0] == "MEDIC" ? 5 + l : 0,
                ["heal_interval"] = 1,
            }),
        }).ToArray());

        static JsonNode SquadStats() => new JsonArray(Rows("squads").Concat(Rows("squads_other")).Select(r => (JsonNode)new JsonObject
        {
            ["_id"] = r[0], ["character_type"] = r[1], ["rank"] = int.Parse(r[2]), ["deploy_cost"] = int.Parse(r[3]),
            ["unit_count"] = int.Parse(r[4]), ["unlock_level"] = int.Parse(r[2]) * 2 - 1, ["maximum_level"] = MaxLevel,
            ["precondition_officer"] = r[5] == "-" ? "NONE" : r[5],
            ["deploy_sounds"] = new JsonArray(), ["shoot_sounds"] = new JsonArray(), ["special_sounds"] = new JsonObject(),
        }).ToArray());

        static JsonNode CommandStats() => new JsonArray(Rows("commands").Select(r =>
        {
            bool building = r[6].EndsWith("_Building"), reinforcement = r[6].StartsWith("CARD_");
            int rank = int.Parse(r[1]);
            var o = new JsonObject
            {
                ["command_type"] = r[0], ["name"] = building ? r[6] : r[0], ["rank"] = rank, ["deploy_cost"] = int.Parse(r[2]),
                ["unlock_level"] = rank * 2 - 1, ["maximum_level"] = MaxLevel, ["is_building"] = building,
                ["building_type"] = building ? r[6].ToUpperInvariant() : "", ["precondition_officer"] = r[7] == "-" ? "NONE" : r[7],
                ["whole_map_allowed"] = false, ["stats_names"] = Names("damage", "radius", "duration"),
                ["level_stats"] = Levels(1, l =>
                {
                    double damage = Math.Round(Num(r[3]) * (1 + 0.1 * (l - 1)));
                    var s = new JsonObject
                    {
                        ["level"] = l, ["rank"] = rank, ["unlock_level"] = rank * 2 - 1,
                        ["damage"] = damage, ["radius"] = Num(r[4]), ["duration"] = Num(r[5]),
                        ["number_of_agents"] = 1,   // one strike, mine, building... (0 would deploy nothing)
                        ["damage_of_agents"] = damage, ["radius_of_agents"] = Num(r[4]),
                    };
                    foreach (var stat in r.Skip(8).Select(x => x.Split('='))) s[stat[0]] = Num(stat[1]);
                    if (reinforcement) { s["reinforcements_squad_type"] = r[6]; s["reinforcements_level"] = l; }
                    return s;
                }),
            };
            return (JsonNode)o;
        }).ToArray());

        static JsonNode BuildingStats() => new JsonArray(Rows("buildings").Select(r => (JsonNode)new JsonObject
        {
            ["type"] = r[0].ToUpperInvariant(), ["name"] = r[0], ["description"] = "", ["level"] = 0,
            ["max_health"] = Num(r[1]), ["range"] = Num(r[2]), ["damage"] = Num(r[3]), ["rate_of_fire"] = Num(r[4]),
            ["time_to_build"] = r[0] == "Building_HQ" ? 0 : 3, ["engineer_range"] = 3,   // how near its engineer builds it
            // the HQ's artillery, which shells the enemy HQ while its team holds No-Man's-Land
            ["artilleryDamage"] = r[0] == "Building_HQ" ? 200 : 0, ["artillery_duration_between_hits"] = 5, ["artillery_time_to_target"] = 2,
            ["stats_names"] = Names("max_health", "damage", "range"),
            // levels follow the card level, and for the HQ the player's rank (one row per rank of the config)
            ["level_stats"] = new JsonArray(Enumerable.Range(1, Math.Max(MaxLevel, Config["ranks"].AsArray().Count)).Select(l => (JsonNode)new JsonObject
            {
                ["level"] = l, ["max_health"] = Math.Round(Num(r[1]) * (1 + 0.1 * (l - 1))), ["damage"] = Math.Round(Num(r[3]) * (1 + 0.1 * (l - 1))),
            }).ToArray()),
        }).ToArray());

        // NONE (a team without officer) has its entry too: the battle reads the perks of both teams' officers
        static JsonNode OfficerStats() => new JsonArray(new[] { "NONE", "JACK_MAVERICK", "TINCAN", "KRUGER" }.Select((o, i) =>
        {
            var cards = new JsonObject();
            int n = 0;
            foreach (var c in Rows("squads").Where(r => r[5] == o).Select(r => r[0]).Concat(Rows("commands").Where(r => r[7] == o).Select(r => r[0])))
                cards["card_" + n++] = c;
            var perk = new JsonObject { ["condition_damage_interval"] = 1 };
            if (i > 0) perk[new[] { "infantry_damage_increase", "vehicle_health_increase", "building_damage_increase" }[i - 1]] = 0.1;
            return (JsonNode)new JsonObject { ["officer_type"] = o, ["specific_cards"] = cards, ["passive_abilities"] = new JsonObject(), ["battle_perks"] = new JsonArray(perk) };
        }).ToArray());

        /// <summary>Cards and gold to reach a level, per rarity (rank).</summary>
        public static (int amount, int gold) UpgradeCost(int rank, int level) => ((level - 1) * 2 * rank, (level - 1) * (level - 1) * 10 * rank * rank);

        static JsonNode UpgradeRequirements() => new JsonArray(Enumerable.Range(1, 5).Select(rank => (JsonNode)new JsonObject
        {
            ["rarity"] = Rarities[rank],
            ["requirements"] = Levels(2, l => new JsonObject { ["level"] = l, ["amount"] = UpgradeCost(rank, l).amount, ["gold"] = UpgradeCost(rank, l).gold }),
        }).ToArray());

        /// <summary>Cards a chest may give: at player level L, the cards unlocked at or below L, by rarity name.</summary>
        static JsonNode Buckets() => new JsonArray(new[] { 1, 3, 5, 7 }.Select(level =>
        {
            var b = new JsonObject { ["player_level_requirement"] = level };
            for (int rank = 1; rank <= 5; rank++)
                b[Rarities[rank]] = new JsonArray(CardTypes().Where(c => c.rank == rank && c.rank * 2 - 1 <= level).Select(c => (JsonNode)c.card).ToArray());
            return (JsonNode)b;
        }).ToArray());

        /// <summary>The daily chest's contents for days 1..7.</summary>
        static JsonNode DailyChests() => new JsonArray(Enumerable.Range(1, 7).Select(day =>
        {
            var cards = CardTypes().Where(c => c.rank <= 1 + day / 3).ToList();
            var picked = Enumerable.Range(0, 1 + day / 2).Select(i => cards[(day * 7 + i * 5) % cards.Count]).ToList();
            return (JsonNode)new JsonObject
            {
                ["day"] = day,
                ["units"] = new JsonArray(picked.Where(c => c.unit).Select(c => (JsonNode)new JsonObject { ["id"] = c.card }).ToArray()),
                ["commands"] = new JsonArray(picked.Where(c => !c.unit).Select(c => (JsonNode)new JsonObject { ["id"] = c.card }).ToArray()),
            };
        }).ToArray());

        /// <summary>The news, their pictures served by this server (the host the client asked).</summary>
        static JsonNode News(Req r, string lang) => new JsonArray(new JsonObject
        {
            ["_id"] = "news1", ["timestamp"] = "2026-12-01T00:00:00Z", ["featured_article"] = true,
            ["image_" + lang] = "http://" + r.Headers["Host"] + "/news/image/news1.png", ["title_" + lang] = "Welcome, commander", ["body_" + lang] = "The front is waiting for you.",
            ["category_" + lang] = "NEWS", ["featured_url_" + lang] = "",
        });

        /// <summary>A 1x1 PNG: the picture of every article.</summary>
        static readonly byte[] Picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        static JsonObject config;
        /// <summary>Data/config.json: every config table, read once.</summary>
        public static JsonObject Config => config ??= (JsonObject)Data("config");

        static void StaticRoutes()
        {
            On("GET", "/config", r => Config.DeepClone());
            On("GET", "/characterstats", r => CharacterStats());
            On("GET", "/squadstats", r => SquadStats());
            On("GET", "/officercommands", r => CommandStats());
            On("GET", "/skill_stat", r => new JsonArray(new JsonObject
            {
                ["skill_type"] = "MISSILE_STRIKE", ["rank"] = 1, ["level"] = 1,
                ["level_stats"] = Levels(2, l => new JsonObject { ["rank"] = 1, ["level"] = l }),
            }));
            On("GET", "/officerstats", r => OfficerStats());
            On("GET", "/buildingstats", r => BuildingStats());
            On("GET", "/player_cards/upgrade_requirements", r => UpgradeRequirements());
            On("GET", "/player_cards/buckets", r => Buckets());
            On("GET", "/chest/daily_chests", r => DailyChests());
            On("GET", "/news/{x}", r => News(r, r.Args[0]));
            On("GET", "/news/image/{x}", r => { r.Image = Picture; return null; });
            // no downloadable asset bundles are hosted here
            On("POST", "/asset/getbundlesall", r => new JsonArray());
            On("POST", "/asset/getbundles", r => new JsonArray());
            On("POST", "/asset/setbundle", r => new JsonObject());
            On("POST", "/asset/getbundle/{x}", r => Msg("no such bundle"));
        }
    }
}
