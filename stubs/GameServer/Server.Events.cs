// Game server stand-in: live events (Data/events.json). The raid: each player gets its own copy of the event, pays
// the entry fee, wins its missions one by one (in /matchmanager/end), claims each mission's rewards and then the
// chest. The weekend operations: counters per player (or per company for company efforts) whose rewards are claimed.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        static JsonObject events;
        static JsonObject Events => events ??= (JsonObject)Data("events");

        static void EventRoutes()
        {
            On("GET", "/live_event/active/{x}", r => ActiveRaid(Owner(r))?.DeepClone() ?? new JsonObject());

            On("POST", "/live_event/activate/{x}", r =>
            {
                var p = Owner(r);
                var e = ActiveRaid(p);
                if (e == null) return new JsonObject();
                if (e["isStarted"].GetValue<bool>()) return e.DeepClone();
                if (!Pay(p, Str(e["entry_fee_currency"]), Int(e["entry_fee_amount"])))
                {
                    var refused = (JsonObject)e.DeepClone();
                    refused["msg"] = "not enough " + Str(e["entry_fee_currency"]);
                    return refused;
                }
                e["isStarted"] = true;
                return e.DeepClone();
            });

            On("POST", "/live_event/claim_mission_reward/{x}", r =>
            {
                var p = Owner(r);
                var e = ActiveRaid(p);
                var m = e == null ? null : RaidMission(e, Int(e["progress"]));
                if (m == null || m["isCompleted"]?.GetValue<bool>() != true || m["hasClaimedRewards"]?.GetValue<bool>() == true) return Msg("no reward to claim");
                foreach (var reward in m["rewards"].AsArray()) Earn(p, Str(reward["currency"]), Int(reward["amount"]));
                m["hasClaimedRewards"] = true;
                e["progress"] = Int(e["progress"]) + 1;
                return Balances(p, new JsonObject { ["eventData"] = e.DeepClone() });
            });

            On("POST", "/live_event/claim_chest/{x}", r =>
            {
                var p = Owner(r);
                var e = ActiveRaid(p);
                if (e == null || e["rewardChestClaimed"].GetValue<bool>() || Int(e["progress"]) < RaidMissions(e).Count()) return Msg("raid chest not available");
                var bundle = e["chests"][0]["cardBundle"].AsArray().Where(b => Int(b["xp_requirement"]) <= Int(p["xp"])).Last();
                var cards = bundle["cards"].AsArray().Select(c => (Str(c["unit"]) ?? Str(c["command"]), Int(c["amount"], 1))).ToList();
                e["rewardChestClaimed"] = true;
                var chest = Config["chests"].AsArray().OfType<JsonObject>().First(c => Str(c["currency"]) == "RAID_CHEST");
                var o = OpenChest(p, chest, cards);
                o["eventData"] = e.DeepClone();
                return o;
            });

            On("POST", "/live_event_operation/getActiveEvent", r => WeekendEvent(Owner(r)));
            On("POST", "/live_event_operation/getProgression", r => WeekendEvent(Owner(r)));
            On("POST", "/live_event_operation/createEvent", r => WeekendEvent(Owner(r)));
            On("POST", "/live_event_operation/updateProgression", r =>
            {
                var p = Owner(r);
                var counters = OperationCounters(p, r.Bundle["companyEffort"]?.GetValue<bool>() == true);
                string id = Int(r.Bundle["operationId"]).ToString();
                counters[id] = Math.Max(Int(counters[id]), Int(r.Bundle["operationProgress"]));
                return new JsonObject();
            });
            On("GET", "/player/checkLiveOps/{x}", r =>
            {
                var p = Owner(r);
                return new JsonObject { ["live_events_waiting"] = new JsonArray(Operations(p).Where(o => Done(p, o))
                    .Select(o => (JsonNode)new JsonObject { ["eventId"] = Str(Events["weekend"]["eventId"]), ["operationId"] = Int(o["operationId"]) }).ToArray()) };
            });
            On("POST", "/live_event_operation/claimReward/{x}", r =>
            {
                var p = Owner(r);
                var o = Operations(p).FirstOrDefault(x => Int(x["operationId"]) == Int(r.Bundle["operationId"]));
                if (o == null || !Done(p, o)) return Msg("no reward to claim");
                ((JsonObject)p["_ops_claimed"] ?? (JsonObject)(p["_ops_claimed"] = new JsonObject()))[Int(o["operationId"]).ToString()] = true;
                Earn(p, Str(o["reward_type"]), Int(o["reward_amount"]));
                return new JsonObject { ["rewardInfo"] = new JsonObject { ["reward_amount"] = Int(o["reward_amount"]), ["reward_type"] = Str(o["reward_type"]) } };
            });
        }

        /// <summary>The player's copy of the raid (made on first sight, running from yesterday for a week).</summary>
        static JsonObject ActiveRaid(JsonObject p)
        {
            if (p["_raid"] is JsonObject e) return e;
            e = (JsonObject)Events["raid"].DeepClone();
            var start = DateTime.UtcNow.Date.AddDays(-1);
            e["start_date"] = start.ToString("o");
            e["end_date"] = start.AddDays(7).ToString("o");
            e["isStarted"] = false;
            e["progress"] = 0;
            e["rewardChestClaimed"] = false;
            int act = 0;
            foreach (var a in e["content"]["acts"].AsArray())
            {
                a["start_date"] = start.AddDays(act++).ToString("o");
                foreach (var m in a["missions"].AsArray()) { m["isCompleted"] = false; m["hasClaimedRewards"] = false; }
            }
            p["_raid"] = e;
            return e;
        }

        static System.Collections.Generic.IEnumerable<JsonNode> RaidMissions(JsonObject e) =>
            e["content"]["acts"].AsArray().SelectMany(a => a["missions"].AsArray());

        static JsonNode RaidMission(JsonObject e, int index) => RaidMissions(e).ElementAtOrDefault(index);

        /// <summary>A raid battle won: the mission being played is completed.</summary>
        static JsonObject RaidWon(JsonObject p)
        {
            var e = ActiveRaid(p);
            if (RaidMission(e, Int(e["progress"])) is JsonObject m) m["isCompleted"] = true;
            return (JsonObject)e.DeepClone();
        }

        static JsonObject OperationCounters(JsonObject p, bool company)
        {
            var owner = company && Clan(Str(p["clan"])) is JsonObject c ? c : p;
            return owner["_ops"] as JsonObject ?? (JsonObject)(owner["_ops"] = new JsonObject());
        }

        static System.Collections.Generic.IEnumerable<JsonObject> Operations(JsonObject p) =>
            Events["weekend"]["operations"].AsArray().OfType<JsonObject>().Select(o =>
            {
                var x = (JsonObject)o.DeepClone();
                x["progress"] = Int(OperationCounters(p, o["company_effort"].GetValue<bool>())[Int(o["operationId"]).ToString()]);
                return x;
            });

        static bool Done(JsonObject p, JsonObject o) =>
            Int(o["progress"]) >= Int(o["requirement_how_many_times"]) && p["_ops_claimed"]?[Int(o["operationId"]).ToString()] == null;

        static JsonObject WeekendEvent(JsonObject p) => new JsonObject
        {
            ["eventData"] = new JsonObject
            {
                ["eventId"] = Str(Events["weekend"]["eventId"]), ["title"] = Str(Events["weekend"]["title"]), ["description"] = Str(Events["weekend"]["description"]),
                ["startDate"] = DateTime.UtcNow.Date.AddDays(-1).ToString("o"), ["endDate"] = DateTime.UtcNow.Date.AddDays(2).ToString("o"),
            },
            ["operations"] = new JsonArray(Operations(p).Select(o => (JsonNode)o).ToArray()),
        };
    }
}
