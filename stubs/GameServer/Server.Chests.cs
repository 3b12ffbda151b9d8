// Game server stand-in: chests (free, daily, bought with keys, company and raid chests). A chest's contents come from
// its entry in the config (card count, gold, rarity weights) and the buckets of cards open at the player's level.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        static void ChestRoutes()
        {
            On("GET", "/chest/open_v2/{x}/{x}", r =>
            {
                var p = Owner(r);
                var chest = Config["chests"].AsArray().OfType<JsonObject>().FirstOrDefault(c => Str(c["id"]) == r.Args[1]);
                if (chest == null) return Msg("unknown chest");
                string currency = Str(chest["currency"]);
                if (currency == "COMPANY" || currency == "RAID_CHEST") return Msg("this chest opens from its own menu");
                List<(string card, int amount)> cards;
                if (currency == "FREE" || currency == "DAILY")
                {
                    var slot = (JsonObject)p[currency == "FREE" ? "free_chest" : "daily_chest"];
                    var cfg = Config["game"][currency == "FREE" ? "FREE_CHEST" : "DAILY_CHEST"];
                    double seconds = Int(cfg["duration"], 1) * (Str(cfg["ts"]) switch { "seconds" => 1, "minutes" => 60, "hours" => 3600, _ => 86400 });
                    int stack = Math.Min(Int(cfg["chest"], 1), Int(slot["stack"]) + (int)((Unix() - Long(slot["timestamp"])) / seconds));
                    if (stack < 1) return Msg("chest not ready");
                    slot["stack"] = stack - 1;
                    slot["timestamp"] = Unix().ToString();
                    if (currency == "DAILY")
                    {
                        int opened = Int(p["chests_opened"]["DAILY"]);
                        p["chests_opened"]["DAILY"] = (opened + 1) % 7;   // a week of daily chests, then again from day 1
                        var day = DailyChests().AsArray()[opened % 7];
                        cards = day["units"].AsArray().Concat(day["commands"].AsArray()).Select(c => (Str(c["id"]), 1)).ToList();
                        return OpenChest(p, chest, cards);
                    }
                }
                else if (!Pay(p, currency, Int(chest["cost"])))
                    return Msg("not enough " + currency);
                return OpenChest(p, chest, PickCards(p, chest));
            });

            // The company chest: wins of the company's members in ranked battles over a week; a member with enough wins
            // claims it once the week is over.
            On("POST", "/companychest/getCompanyChest/", r => CompanyChest(Clan(Str(r.Bundle["clanId"]))).DeepClone());
            On("POST", "/companychest/status/", r => CompanyChest(Clan(Str(r.Bundle["clanId"]))).DeepClone());
            On("POST", "/companychest/update/", r =>
            {
                var chest = CompanyChest(Clan(Str(r.Bundle["clanId"])));
                if (chest["status"]?.GetValue<bool>() == true)
                {
                    var who = Contributor(chest, Str(r.Bundle["contributorId"]));
                    who["wins"] = Int(who["wins"]) + 1;
                    chest["wins"] = Int(chest["wins"]) + 1;
                }
                return chest.DeepClone();
            });
            On("POST", "/companychest/claimCompanyChest", r =>
            {
                var p = Owner(r);
                var chest = CompanyChest(Clan(Str(r.Bundle["clanId"])));
                var who = Contributor(chest, Str(p["playerId"]));
                if (chest["status"]?.GetValue<bool>() != false || who["hasClaimed"]?.GetValue<bool>() == true
                    || Int(who["wins"]) < Int(chest["config"]["playerWinRequirement"]) || Int(chest["wins"]) < Int(chest["config"]["tier1WinRequirement"]))
                    return Msg("company chest not available");
                who["hasClaimed"] = true;
                var cfg = Config["chests"].AsArray().OfType<JsonObject>().First(c => Str(c["currency"]) == "COMPANY");
                return OpenChest(p, cfg, PickCards(p, cfg));
            });
        }

        static JsonObject Msg(string msg) => new JsonObject { ["msg"] = msg };

        public static long Unix() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static long Long(JsonNode n) => n is JsonValue v && (v.TryGetValue(out long l) || (v.TryGetValue(out string s) && long.TryParse(s, out l))) ? l : 0;

        static string CurrencyField(string currency) => currency.ToLowerInvariant() switch
        {
            "gold" => "gold", "silver_keys" => "silver_keys", "golden_keys" => "golden_keys", "energy" => "energy", _ => null,
        };

        /// <summary>Takes the cost in the named currency (GOLD, SILVER_KEYS, GOLDEN_KEYS, ENERGY); false when the player can't pay.</summary>
        static bool Pay(JsonObject p, string currency, int cost)
        {
            string field = CurrencyField(currency ?? "");
            if (field == null || Int(p[field]) < cost) return cost <= 0;
            p[field] = Int(p[field]) - cost;
            return true;
        }

        static void Earn(JsonObject p, string currency, int amount)
        {
            string field = CurrencyField(currency ?? "");
            if (field != null) p[field] = Int(p[field]) + amount;
        }

        /// <summary>The player's rank (1-based) for its xp, from the config's ranks.</summary>
        static int PlayerLevel(JsonObject p) => Math.Max(1, Config["ranks"].AsArray().Count(x => Int(x["xp"]) <= Int(p["xp"])));

        /// <summary>Cards drawn for a chest: its card count, each of a rarity drawn by its weights, from the bucket of the player's level.</summary>
        static List<(string card, int amount)> PickCards(JsonObject p, JsonObject chest)
        {
            var buckets = Buckets().AsArray();
            var bucket = buckets.Where(b => Int(b["player_level_requirement"]) <= PlayerLevel(p)).DefaultIfEmpty(buckets[0]).Last();
            var weights = (JsonObject)chest["rarity"] ?? new JsonObject { ["COMMON"] = 1 };
            var picked = new List<string>();
            for (int i = 0; i < Int(chest["cards"]); i++)
            {
                int roll = Rng.Next(Math.Max(1, weights.Sum(w => Int(w.Value))));
                string rarity = weights.First(w => (roll -= Int(w.Value)) < 0 || w.Key == weights.Last().Key).Key;
                var pool = Enumerable.Range(1, Array.IndexOf(Rarities, rarity)).Reverse()
                    .Select(k => bucket[Rarities[k]].AsArray()).FirstOrDefault(a => a.Count > 0) ?? bucket["COMMON"].AsArray();
                picked.Add(Str(pool[Rng.Next(pool.Count)]));
            }
            return picked.GroupBy(c => c).Select(g => (g.Key, g.Count())).ToList();
        }

        /// <summary>Gives the cards and the chest's gold, and answers as the client's chest sequence reads it.</summary>
        static JsonObject OpenChest(JsonObject p, JsonObject chest, List<(string card, int amount)> cards)
        {
            int gold = Int(chest["gold"]);
            p["gold"] = Int(p["gold"]) + gold;
            foreach (var (card, amount) in cards) AddCard(p, card, amount);
            var o = new JsonObject
            {
                ["cardsBundle"] = new JsonArray(cards.Select(c => (JsonNode)new JsonObject { [c.card.StartsWith("CARD_") ? "unit" : "command"] = c.card, ["amount"] = c.amount }).ToArray()),
                ["gold"] = gold, ["golden_keys"] = 0, ["silver_keys"] = 0,
            };
            return CardsState(p, Balances(p, o));
        }

        static JsonObject Balances(JsonObject p, JsonObject o)
        {
            o["gold_balance"] = Int(p["gold"]);
            o["silver_key_balance"] = Int(p["silver_keys"]);
            o["gold_key_balance"] = Int(p["golden_keys"]);
            return o;
        }

        static JsonObject CardsState(JsonObject p, JsonObject o)
        {
            o["all_units"] = Cards(p, true);
            o["all_commands"] = Cards(p, false);
            o["battleDeck"] = Deck(p);
            return o;
        }

        /// <summary>Adds copies of a card type to the player's collection (a new card when the player has none).</summary>
        static void AddCard(JsonObject p, string type, int amount)
        {
            var card = p["_cards"].AsArray().OfType<JsonObject>().FirstOrDefault(c => Str(c["card"]) == type);
            if (card != null)
            {
                card["amount"] = Int(card["amount"]) + amount;
                card["is_new"] = true;
            }
            else
                p["_cards"].AsArray().Add(new JsonObject { ["_id"] = NewId(), ["card"] = type, ["level"] = 1, ["amount"] = amount, ["battle_deck_position"] = -1, ["is_new"] = true });
        }

        static JsonObject CompanyChest(JsonObject clan)
        {
            if (clan == null) return new JsonObject { ["msg"] = new JsonObject { ["nextIn"] = DateTime.UtcNow.AddDays(1).ToString("o") } };
            var chest = clan["_chest"] as JsonObject;
            if (chest == null || DateTime.Parse(Str(chest["end_time"])).ToUniversalTime().AddDays(7) < DateTime.UtcNow)
                clan["_chest"] = chest = new JsonObject
                {
                    ["status"] = true, ["wins"] = 0, ["end_time"] = DateTime.UtcNow.AddDays(7).ToString("o"), ["contributors"] = new JsonArray(),
                    ["config"] = new JsonObject { ["tier1WinRequirement"] = 5, ["tier2WinRequirement"] = 15, ["tier3WinRequirement"] = 30, ["playerWinRequirement"] = 1 },
                };
            chest["status"] = DateTime.Parse(Str(chest["end_time"])).ToUniversalTime() > DateTime.UtcNow;
            return chest;
        }

        static JsonObject Contributor(JsonObject chest, string id)
        {
            var c = chest["contributors"].AsArray().OfType<JsonObject>().FirstOrDefault(x => Str(x["contributorId"]) == id);
            if (c == null) chest["contributors"].AsArray().Add(c = new JsonObject { ["contributorId"] = id, ["wins"] = 0, ["hasClaimed"] = false });
            return c;
        }
    }
}
