// Game server stand-in: the player's profile, its creation for an unknown device, and the profile updates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        static readonly string[] tutorialFlags = { "tutorial_completed", "tutorial_first_battle_completed", "tutorial_main_menu_completed",
            "tutorial_unit_sold_completed", "tutorial_unit_upgraded_completed", "tutorial_campaign_menu_completed", "tutorial_campaign_battle_completed" };

        static readonly string[] socialHeaders = { "x-sociala", "x-fb", "x-goo", "x-wb" };

        static void PlayerRoutes()
        {
            On("POST", "/version", r =>   // valid from the config's lowest client version on
            {
                bool valid = Version.TryParse(Str(r.Bundle["version"]), out var v) && v >= Version.Parse(Str(Config["server"]["MIN_CLIENT_VERSION"]));
                return new JsonObject { ["valid"] = valid, ["required"] = !valid, ["storeUrl"] = Str(Config["server"]["STORE_URL"]) };
            });

            On("GET", "/player", r =>
            {
                JsonObject p = Players.Values.FirstOrDefault(x => socialHeaders.Any(h => r.Headers.TryGetValue(h, out var v) && !string.IsNullOrEmpty(v) && Str(x["_social"]?[h]) == v))
                    ?? Players.Values.FirstOrDefault(x => r.Device != null && Str(x["_device"]) == r.Device)
                    ?? NewPlayer(r.Device);
                foreach (var h in socialHeaders)
                    if (r.Headers.TryGetValue(h, out var v) && !string.IsNullOrEmpty(v))
                        p["_social"][h] = v;
                p["sessions"] = Int(p["sessions"]) + 1;
                return Public(p);
            });

            On("GET", "/ban/{x}", r =>   // a ban kept on the stored player (_ban: endOfBan, reason, detail) until it ends
            {
                var ban = FindPlayer(r.Args[0])?["_ban"] as JsonObject;
                if (ban == null || DateTime.Parse(Str(ban["endOfBan"]), null, System.Globalization.DateTimeStyles.RoundtripKind) <= DateTime.UtcNow)
                    return new JsonObject();
                var answer = (JsonObject)ban.DeepClone();
                answer["player"] = new JsonObject { ["id"] = r.Args[0] };
                return answer;
            });

            On("GET", "/player/renew_token/{x}", r =>
            {
                var p = Owner(r);
                p["token"] = NewId();
                return new JsonObject { ["token"] = p["token"].GetValue<string>() };
            });

            On("POST", "/player/update/{x}", r =>
            {
                var p = Owner(r);
                foreach (var kv in r.Bundle.ToList())
                    if (kv.Key != "push_token" && !kv.Key.StartsWith("_"))
                        p[kv.Key] = kv.Value?.DeepClone();
                return new JsonObject { ["msg"] = "updated" };
            });

            On("POST", "/player/update/name/{x}", r =>
            {
                var p = Owner(r);
                p["name"] = Str(r.Bundle["name"]);
                return NameReply(p);
            });

            On("POST", "/player/buy/name_change/{x}", r =>
            {
                var p = Owner(r);
                string currency = Str(r.Bundle["currency"]) ?? "gold";
                if (!Pay(p, currency, Int(r.Bundle["cost"])))
                    return new JsonObject { ["msg"] = "not enough " + currency };
                p["name"] = Str(r.Bundle["name"]);
                return NameReply(p);
            });

            On("GET", "/player/favoriteCard/{x}", r => new JsonObject { ["favorite_card"] = Str(Owner(r)["favorite_card"]) });

            On("POST", "/player/updateOfficer/{x}", r =>
            {
                var p = Owner(r);
                string officer = Str(r.Bundle["officer"]);
                p["officer"] = officer;
                // the deck's cards that only another officer may lead leave it
                var tied = Rows("squads").Select(c => (c[0], c[5])).Concat(Rows("commands").Select(c => (c[0], c[7]))).ToDictionary(c => c.Item1, c => c.Item2);
                foreach (JsonObject c in p["_cards"].AsArray())
                    if (tied.TryGetValue(Str(c["card"]), out var only) && only != "-" && only != officer)
                        c["battle_deck_position"] = -1;
                return Deck(p);
            });

            On("POST", "/player/triggerOfficer/{x}", r => new JsonObject());

            foreach (var (path, header) in new[] { ("fb", "x-fb"), ("goo", "x-goo"), ("wb", "x-wb") })
                On("*", "/player/" + path + "_login/{x}", r =>
                {
                    if (r.Headers.TryGetValue(header, out var v) && !string.IsNullOrEmpty(v)) Owner(r)["_social"][header] = v;
                    return new JsonObject { ["msg"] = "ok" };
                });

            On("POST", "/feedback/{x}", r =>
            {
                var p = Owner(r);
                (p["_feedback"] ??= new JsonArray()).AsArray().Add(r.Bundle.DeepClone());
                return new JsonObject { ["msg"] = "thanks" };
            });

            On("GET", "/player/energy/{x}", r => Energy(Owner(r)));

            On("POST", "/player/useEnergy/{x}", r =>
            {
                var p = Owner(r);
                var e = Energy(p);
                string type = Str(r.Bundle["type"]);
                int cost = type == "LIVE_EVENT" ? Int(ActiveRaid(p)?["content"]?["battle_cost"]?["amount"], 1) : Int(e[type == "PvP" ? "pvp_cost" : "pve_cost"]);
                if (Int(p["energy"]) < cost) { e["msg"] = "not enough energy"; return e; }
                if (Int(p["energy"]) >= Int(e["max_energy"])) p["_energy_ts"] = Unix();
                p["energy"] = Int(p["energy"]) - cost;
                return Energy(p);
            });

            On("POST", "/player/updateAchievement/{x}", r =>
            {
                var p = Owner(r);
                string id = Str(r.Bundle["achievement"]);
                var a = p["achievements"].AsArray().OfType<JsonObject>().FirstOrDefault(x => Str(x["achievementId"]) == id);
                if (a == null)
                    p["achievements"].AsArray().Add(a = new JsonObject { ["achievementId"] = id, ["currentStep"] = 0,
                        ["steps"] = new JsonArray(achievementSteps.Select(_ => (JsonNode)new JsonObject { ["currentProgress"] = 0, ["hasPlayerAckwnolegde"] = false }).ToArray()) });
                int step = Int(a["currentStep"]);
                if (step < achievementSteps.Length)
                {
                    var s = a["steps"][step];
                    s["currentProgress"] = Math.Min(achievementSteps[step], Int(s["currentProgress"]) + Int(r.Bundle["achievementAdd"]));
                    if (Int(s["currentProgress"]) >= achievementSteps[step])
                    {
                        a["currentStep"] = step + 1;
                        p["achievementsWaiting"].AsArray().Add(new JsonObject { ["achievementId"] = id, ["step"] = step });
                    }
                }
                return new JsonObject { ["achievement"] = a.DeepClone(), ["achievementsWaiting"] = p["achievementsWaiting"].DeepClone() };
            });

            On("POST", "/player/achievementSeen/{x}", r =>
            {
                var p = Owner(r);
                string id = Str(r.Bundle["achievementId"]);
                var w = p["achievementsWaiting"].AsArray().FirstOrDefault(x => Str(x["achievementId"]) == id);
                if (w != null)
                {
                    var a = p["achievements"].AsArray().FirstOrDefault(x => Str(x["achievementId"]) == id);
                    if (a?["steps"]?[Int(w["step"])] is JsonObject s) s["hasPlayerAckwnolegde"] = true;
                    p["achievementsWaiting"].AsArray().Remove(w);
                }
                return new JsonObject { ["achievementsWaiting"] = p["achievementsWaiting"].DeepClone() };
            });

            On("POST", "/player/setShowOffAchievement/{x}", r =>
            {
                var p = Owner(r);
                p["showOffAchievement"] = new JsonObject { ["achievementId"] = Str(r.Bundle["achievementId"]) ?? "", ["achievementStep"] = Int(r.Bundle["achievementStep"]) };
                return new JsonObject { ["showOffAchievement"] = p["showOffAchievement"].DeepClone() };
            });

            On("GET", "/player/checkDailyOperations/{x}", r =>
            {
                var p = Owner(r);
                bool reset = DailyOperations(p);
                var d = p["_daily"];
                return new JsonObject
                {
                    ["dailyReset"] = reset,
                    ["operationData"] = new JsonObject
                    {
                        ["operations"] = new JsonArray(d["operations"].AsArray().Select(o => Int(o["claimed"]) == 1 ? null
                            : (JsonNode)new JsonObject { ["operationId"] = Int(o["operationId"]), ["progress"] = Int(o["progress"]) }).ToArray()),
                        ["operations_refreshed"] = Int(d["operations_refreshed"]),
                        ["nextTime_refresh_avail"] = Str(d["next"]),
                    },
                };
            });

            On("POST", "/player/updateDailyOperation/{x}", r =>
            {
                var p = Owner(r);
                DailyOperations(p);
                var o = DailyOperation(p, Int(r.Bundle["operationId"]));
                if (o != null) o["progress"] = Math.Max(Int(o["progress"]), Int(r.Bundle["progress"]));
                return new JsonObject();
            });

            On("POST", "/player/swapDailyOperation/{x}", r =>
            {
                var p = Owner(r);
                DailyOperations(p);
                var d = p["_daily"];
                var ops = d["operations"].AsArray();
                int slot = ops.Select(o => Int(o["operationId"])).ToList().IndexOf(Int(r.Bundle["missionId"]));
                var free = Config["game"]["DAILY_OPERATIONS"].AsArray().Select(o => Int(o["operationId"])).Except(ops.Select(o => Int(o["operationId"]))).ToList();
                if (slot < 0 || free.Count == 0 || Int(d["operations_refreshed"]) >= 2) return new JsonObject { ["msg"] = "no swap available" };
                int id = free[Rng.Next(free.Count)];
                ops[slot] = new JsonObject { ["operationId"] = id, ["progress"] = 0, ["claimed"] = 0 };
                d["operations_refreshed"] = Int(d["operations_refreshed"]) + 1;
                return new JsonObject { ["operationData"] = new JsonObject
                {
                    ["slotIndex"] = slot, ["operations_refreshed"] = Int(d["operations_refreshed"]), ["operationData"] = new JsonObject { ["operationId"] = id },
                } };
            });

            On("POST", "/player/completeDailyOperation/{x}", r =>
            {
                var p = Owner(r);
                DailyOperations(p);
                int id = Int(r.Bundle["operationId"]);
                var o = DailyOperation(p, id);
                var def = Config["game"]["DAILY_OPERATIONS"].AsArray().FirstOrDefault(x => Int(x["operationId"]) == id);
                if (o == null || def == null || Int(o["claimed"]) == 1 || Int(o["progress"]) < Int(def["requirement_how_many_times"]))
                    return new JsonObject { ["didComplete"] = false };
                o["claimed"] = 1;
                Earn(p, Str(def["reward_type"]), Int(def["reward_amount"]));
                return new JsonObject { ["didComplete"] = true, ["reward"] = Int(def["reward_amount"]), ["reward_type"] = Str(def["reward_type"]) };
            });

            On("GET", "/player/checkPromotion/{x}", r =>
            {
                var p = Owner(r);
                int rank = MedalRankFor(Int(p["score"])), current = Int(p["currentMedalRank"]), last = Int(p["lastEarnedMedalRank"]);
                if (rank <= current) return new JsonObject { ["isRankUpdated"] = false, ["reward"] = 0 };
                int reward = MedalRanks().Where(m => Int(m["rankLevel"]) > last && Int(m["rankLevel"]) <= rank).Sum(m => Int(m["rewardAmount"]));
                p["currentMedalRank"] = rank;
                p["lastEarnedMedalRank"] = Math.Max(last, rank);
                p["highestEverMedalRank"] = Math.Max(Int(p["highestEverMedalRank"]), rank);
                p["golden_keys"] = Int(p["golden_keys"]) + reward;
                p["demotionFailSafeCounter"] = 0;
                p["isRewardScreenWaiting"] = true;
                return new JsonObject { ["isRankUpdated"] = true, ["reward"] = reward, ["player"] = new JsonObject
                {
                    ["currentMedalRank"] = rank, ["lastEarnedMedalRank"] = Int(p["lastEarnedMedalRank"]), ["golden_keys"] = Int(p["golden_keys"]),
                } };
            });

            On("GET", "/player/checkDemotion/{x}", r =>
            {
                var p = Owner(r);
                int current = Int(p["currentMedalRank"]);
                bool demoted = current > 0 && MedalRankFor(Int(p["score"])) < current && Int(p["demotionFailSafeCounter"]) >= 2;
                if (demoted)
                {
                    p["currentMedalRank"] = current - 1;
                    p["demotionFailSafeCounter"] = 0;
                    p["isRewardScreenWaiting"] = true;
                }
                return new JsonObject { ["isDemoted"] = demoted, ["values"] = new JsonObject
                {
                    ["currentMedalRank"] = Int(p["currentMedalRank"]), ["demotionFailSafeCounter"] = Int(p["demotionFailSafeCounter"]),
                } };
            });

            On("GET", "/player/rewardScreen/{x}", r =>
            {
                Owner(r)["isRewardScreenWaiting"] = false;
                return new JsonObject();
            });
        }

        /// <summary>Progress needed for each step of every achievement (the game reads the same table).</summary>
        static int[] achievementSteps => Config["game"]["ACHIEVEMENT_STEPS"].AsArray().Select(n => Int(n)).ToArray();

        static IEnumerable<JsonNode> MedalRanks() => Config["game"]["MEDAL_RANKS"].AsArray();

        static int MedalRankFor(int medals) => MedalRanks().Where(m => Int(m["requirement"]) <= medals).Select(m => Int(m["rankLevel"])).DefaultIfEmpty(0).Max();

        /// <summary>Today's three daily operations; true when they were drawn anew (a new day).</summary>
        static bool DailyOperations(JsonObject p)
        {
            string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (Str(p["_daily"]?["day"]) == today) return false;
            var all = Config["game"]["DAILY_OPERATIONS"].AsArray().Select(o => Int(o["operationId"])).OrderBy(_ => Rng.Next()).Take(3);
            p["_daily"] = new JsonObject
            {
                ["day"] = today, ["operations_refreshed"] = 0, ["next"] = DateTime.UtcNow.Date.AddDays(1).ToString("o"),
                ["operations"] = new JsonArray(all.Select(id => (JsonNode)new JsonObject { ["operationId"] = id, ["progress"] = 0, ["claimed"] = 0 }).ToArray()),
            };
            return true;
        }

        static JsonNode DailyOperation(JsonObject p, int id) => p["_daily"]["operations"].AsArray().FirstOrDefault(o => Int(o["operationId"]) == id);

        /// <summary>The player's energy after regeneration, as StaminaManager reads it.</summary>
        static JsonObject Energy(JsonObject p)
        {
            var cfg = Config["game"]["ENERGY"];
            int max = Int(cfg["max"], 10), regen = Int(cfg["regen_seconds"], 600), energy = Int(p["energy"]);
            long ts = Long(p["_energy_ts"]), now = Unix();
            if (energy >= max) p["_energy_ts"] = ts = now;
            else
            {
                int gained = (int)((now - ts) / regen);
                energy = Math.Min(max, energy + gained);
                p["_energy_ts"] = ts = energy >= max ? now : ts + gained * regen;
                p["energy"] = energy;
            }
            return new JsonObject
            {
                ["energy"] = energy, ["max_energy"] = max, ["next_energy_in"] = energy >= max ? 0 : regen - (now - ts),
                ["regen_seconds"] = regen, ["pvp_cost"] = Int(cfg["pvp_cost"], 1), ["pve_cost"] = Int(cfg["pve_cost"], 1),
            };
        }

        /// <summary>The player named by a part of the path, or by the x-user header; an unknown player answers 404.</summary>
        static JsonObject Owner(Req r) =>
            (r.Args ?? new string[0]).Select(FindPlayer).FirstOrDefault(p => p != null) ?? r.Player
            ?? throw new KeyNotFoundException("unknown player " + (r.Args?.LastOrDefault() ?? r.User));

        /// <summary>A name change's answer: the player's company (read by CompanyManager.OnCompanyLoaded), none when not in one.</summary>
        static JsonObject NameReply(JsonObject p) => Clan(Str(p["clan"])) is JsonObject c ? new JsonObject { ["clan"] = ClanView(c) } : new JsonObject();

        /// <summary>The profile as the client reads it: the stored document less the server's own (_-prefixed) fields.</summary>
        static JsonObject Public(JsonObject p)
        {
            var o = new JsonObject();
            foreach (var kv in p)
                if (!kv.Key.StartsWith("_"))
                    o[kv.Key] = kv.Value?.DeepClone();
            return o;
        }

        static JsonObject NewPlayer(string device)
        {
            string id = NewId();
            var start = (JsonObject)Data("player");
            var p = new JsonObject
            {
                ["playerId"] = id,
                ["token"] = NewId(),
                ["name"] = "",
                ["clan"] = "",
                ["_device"] = device,
                ["_social"] = new JsonObject(),
                ["free_chest"] = new JsonObject { ["timestamp"] = Unix().ToString(), ["stack"] = 1 },
                ["daily_chest"] = new JsonObject { ["timestamp"] = Unix().ToString(), ["stack"] = 1 },
                ["_energy_ts"] = Unix(),
                ["_friends"] = new JsonArray(),
                ["_messages"] = new JsonArray(new JsonObject
                {
                    ["_id"] = NewId(), ["message"] = new JsonObject { ["title"] = "Welcome", ["text"] = "A gift to start with." },
                    ["resource"] = new JsonObject { ["gold"] = 100, ["golden_keys"] = 0, ["silver_keys"] = 1 },
                    ["status"] = new JsonObject { ["collected"] = false }, ["read"] = new JsonObject { ["isRead"] = false },
                    ["type"] = "GIFT", ["from"] = "HQ", ["created"] = Now(),
                }),
                ["chests_opened"] = new JsonObject { ["DAILY"] = 0 },
                ["latest_news_recieved"] = Now(),
                ["retention_id"] = id,
            };
            foreach (var f in tutorialFlags) p[f] = false;
            foreach (var kv in start)
                if (kv.Key != "cards")
                    p[kv.Key] = kv.Value?.DeepClone();
            var cards = new JsonArray();
            foreach (JsonObject c in start["cards"].AsArray())
            {
                var card = (JsonObject)c.DeepClone();
                card["_id"] = NewId();
                card["is_new"] = false;
                cards.Add(card);
            }
            p["_cards"] = cards;
            Players[id] = p;
            return p;
        }
    }
}
