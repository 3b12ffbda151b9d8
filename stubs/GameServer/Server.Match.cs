// Game server stand-in: matches. /matchmanager/start/ records the players and the match type; /matchmanager/end/
// records the result and applies the winner's and the loser's rewards to the stored players (a bot has none); a tie is
// neither side's win or loss. The end of the tutorial match marks its players' first battle as done.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        public static readonly Dictionary<string, JsonObject> Matches = new();

        static void MatchRoutes()
        {
            On("POST", "/matchmanager/start/", r =>
            {
                string id = NewId();
                Matches[id] = new JsonObject
                {
                    ["_id"] = id, ["players"] = r.Bundle["players"]?.DeepClone() ?? new JsonArray(), ["matchType"] = Str(r.Bundle["matchType"]) ?? "RankedMatch", ["start"] = Now(),
                };
                return new JsonObject { ["_id"] = id };
            });

            On("POST", "/matchmanager/end/{x}", r =>
            {
                var match = Matches.TryGetValue(r.Args[0], out var m) ? m : new JsonObject { ["players"] = new JsonArray(), ["matchType"] = "RankedMatch" };
                if (match["result"] != null) return match["result"].DeepClone();
                string type = Str(match["matchType"]), winnerId = Str(r.Bundle["winner"]);
                var stats = r.Bundle["players_stats"] as JsonArray ?? new JsonArray();
                var ids = match["players"].AsArray().Select(Str).Concat(stats.Select(s => Str(s["player_id"]))).Where(i => i != null).Distinct().ToList();
                var winner = ids.Contains(winnerId) ? FindPlayer(winnerId) : null;
                var loser = ids.Where(i => i != winnerId).Select(FindPlayer).FirstOrDefault(x => x != null);
                bool tie = winnerId == "TIE" || string.IsNullOrEmpty(winnerId);
                JsonObject tied = null;   // a tie: each player gets the tie's share (its client reads it as "loser")
                if (tie) foreach (var p in ids.Select(FindPlayer).Where(x => x != null).DefaultIfEmpty()) tied = Reward(p, type, false, -1, true);
                if (type == "Tutorial") foreach (var p in ids.Select(FindPlayer).Where(x => x != null)) p["tutorial_first_battle_completed"] = true;

                var result = new JsonObject
                {
                    ["winner"] = tie ? tied.DeepClone() : Reward(winner, type, true, Int(r.Bundle["battle_index"], -1)),
                    ["loser"] = tie ? tied : Reward(loser, type, false, Int(r.Bundle["battle_index"], -1)),
                    ["winnerStats"] = stats.FirstOrDefault(s => Str(s["player_id"]) == winnerId)?.DeepClone(),
                    ["loserStats"] = stats.FirstOrDefault(s => Str(s["player_id"]) != winnerId)?.DeepClone(),
                    ["players_stats"] = stats.DeepClone(),
                };
                if (type == "RaidEvent" && (winner ?? loser) is JsonObject raider)
                    result["eventData"] = winner != null ? RaidWon(winner) : ActiveRaid(raider).DeepClone();
                match["winner"] = winnerId;
                match["result"] = result;
                return result.DeepClone();
            });
        }

        /// <summary>The rewards of one side of a match, applied to its stored player (when there is one) and returned as MatchManager reads them.</summary>
        static JsonObject Reward(JsonObject p, string type, bool won, int battleIndex, bool tie = false)
        {
            bool ranked = type == "RankedMatch" || type == "RankedBotMatch";
            int gold = 0, xp = 0, medals = 0, silver = 0, golden = 0;
            var campaign = Config["campaign"].AsArray().FirstOrDefault(c => Int(c["battle_index"]) == battleIndex);
            if (type == "FRIENDLY_PVP") { }
            else if (ranked) { gold = won ? 30 : 5; xp = won ? 20 : 5; medals = won ? 30 : tie ? 0 : -Math.Min(20, Int(p?["score"])); }
            else if (type == "CampaignMatch" && won && campaign != null)
            { gold = Int(campaign["win_gold"]); silver = Int(campaign["win_silver_keys"]); golden = Int(campaign["win_golden_keys"]); xp = 10; }
            else { xp = won ? 10 : 2; }

            var o = new JsonObject { ["gold"] = gold, ["silver_keys"] = silver, ["golden_keys"] = golden, ["xp"] = xp, ["Medals"] = medals };
            if (p == null) return o;
            p["gold"] = Int(p["gold"]) + gold;
            p["silver_keys"] = Int(p["silver_keys"]) + silver;
            p["golden_keys"] = Int(p["golden_keys"]) + golden;
            p["xp"] = Int(p["xp"]) + xp;
            p["score"] = Int(p["score"]) + medals;
            p["highestEverMedals"] = Math.Max(Int(p["highestEverMedals"]), Int(p["score"]));
            if (type != "FRIENDLY_PVP" && type != "Tutorial" && !tie) p[won ? "matches_won" : "matches_lost"] = Int(p[won ? "matches_won" : "matches_lost"]) + 1;
            int bots = Math.Max(1, Config["bots"].AsArray().Count(b => Str(b["bot_id"]).StartsWith("RANKED_BOT_")));
            if (type == "RankedBotMatch" && !tie) p["bot_rank"] = Math.Clamp(Int(p["bot_rank"], 1) + (won ? 1 : -1), 1, bots);
            o["bot_rank"] = Int(p["bot_rank"], 1);
            if (ranked && !won && !tie)
            {
                // a loss below the current medal rank's requirement counts toward demotion
                int req = MedalRanks().Where(m => Int(m["rankLevel"]) == Int(p["currentMedalRank"])).Select(m => Int(m["requirement"])).FirstOrDefault();
                if (Int(p["score"]) < req) p["demotionFailSafeCounter"] = Int(p["demotionFailSafeCounter"]) + 1;
                o["DemotionCounter"] = Int(p["demotionFailSafeCounter"]);
            }
            if (type == "CampaignMatch" && won && battleIndex > Int(p["campaign_progress"]))
                p["campaign_progress"] = battleIndex;
            if (type == "CampaignMatch") o["campaign_progress"] = Int(p["campaign_progress"]);
            return o;
        }
    }
}
