// Game server stand-in: companies (clans) and their members, the company chat with its events, donations and friendly
// challenges, and the player and company leaderboards. Member ranks: 0 leader, 1 officer, 2 member (config COMPANY_RANKS).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        public static readonly Dictionary<string, JsonObject> Clans = new();
        static long chatSeq;

        static void CompanyRoutes()
        {
            On("GET", "/clan/{x}", r => Clan(r.Args[0]) is JsonObject c ? new JsonObject { ["clan"] = ClanView(c) } : Msg("unknown company"));

            On("POST", "/clan/create/{x}", r =>
            {
                var p = Owner(r);
                string name = Str(r.Bundle["name"])?.Trim();
                if (string.IsNullOrEmpty(name)) return Msg("A company needs a name");
                if (Clan(Str(p["clan"])) != null) return Msg("Already in a company");
                if (!Pay(p, "GOLD", Int(Config["game"]["COMPANY_CREATE_PRICE"]))) return Msg("not enough gold");
                var c = new JsonObject { ["_id"] = NewId(), ["xp"] = 0, ["members"] = new JsonArray(), ["_chat"] = new JsonArray(), ["_applications"] = new JsonArray() };
                Settings(c, r.Bundle);
                Clans[Str(c["_id"])] = c;
                AddMember(c, p, 0);
                return new JsonObject { ["clan"] = ClanView(c) };
            });

            On("POST", "/clan/update/{x}", r =>
            {
                var p = Owner(r);
                var c = Clan(Str(r.Bundle["id"]));
                if (c == null || MemberRank(c, p) != 0) return Msg("not allowed");
                Settings(c, r.Bundle);
                return new JsonObject { ["clan"] = ClanView(c) };
            });

            On("POST", "/clan/search/{x}", r =>
            {
                string term = Str(r.Bundle["item"]) ?? "";
                return new JsonArray(Clans.Values.Where(c => term == "" || Str(c["_id"]) == term || Str(c["name"]).Contains(term, StringComparison.OrdinalIgnoreCase))
                    .Take(20).Select(c => (JsonNode)ClanView(c)).ToArray());
            });

            On("POST", "/clan/join/{x}", r =>
            {
                var p = Owner(r);
                var c = Clan(Str(r.Bundle["id"]));
                if (c == null) return Msg("unknown company");
                if (c["members"].AsArray().Count >= Int(Config["game"]["COMPANY_MAX_MEMBERS"], 30)) return Msg("Clan is full");
                if (Str(c["type"]) == "CLOSED") return Msg("Clan is closed");
                if (Int(p["score"]) < Int(c["score_requirement"])) return Msg("not enough medals");
                Leave(p);
                AddMember(c, p, 2);
                return new JsonObject { ["clan"] = ClanView(c) };
            });

            On("POST", "/clan/member/apply/request/{x}", r =>
            {
                var p = Owner(r);
                var c = Clan(Str(r.Bundle["clanId"]));
                if (c == null) return Msg("unknown company");
                c["_applications"].AsArray().Add(Str(p["playerId"]));
                Post(c, p, "EVENT", "APPLY", Str(p["name"]) + " wants to join");
                return new JsonObject { ["msg"] = "applied" };
            });

            On("POST", "/clan/member/leave/{x}", r =>
            {
                Leave(Owner(r));
                return new JsonObject();
            });

            On("POST", "/clan/member/update/role/{x}", r =>
            {
                var p = Owner(r);
                var c = Clan(Str(r.Bundle["clanId"]));
                var m = c == null ? null : Member(c, Str(r.Bundle["memberId"]));
                int rank = Int(r.Bundle["rank"], -1);
                if (m == null || MemberRank(c, p) != 0 || rank < 0 || rank > 2 || Str(m["player_id"]) == Str(p["playerId"])) return Msg("not allowed");
                if (rank == 0) Member(c, Str(p["playerId"]))["rank"] = 1;
                bool up = rank < Int(m["rank"]);
                m["rank"] = rank;
                Post(c, FindPlayer(Str(m["player_id"])), "EVENT", up ? "PROMOTE" : "DEMOTE", Str(m["name"]) + (up ? " was promoted" : " was demoted"));
                return new JsonObject { ["clan"] = ClanView(c) };
            });

            On("POST", "/clan/member/kick/{x}", r =>
            {
                var p = Owner(r);
                var c = Clan(Str(r.Bundle["clanId"]));
                var m = c == null ? null : Member(c, Str(r.Bundle["memberId"]));
                if (m == null || MemberRank(c, p) < 0 || MemberRank(c, p) > 1 || MemberRank(c, p) >= Int(m["rank"])) return Msg("not allowed");
                c["members"].AsArray().Remove(m);
                var kicked = FindPlayer(Str(m["player_id"]));
                if (kicked != null) kicked["clan"] = "";
                Post(c, kicked, "EVENT", "KICK_OUT", Str(m["name"]) + " was kicked out");
                return new JsonObject { ["clan"] = ClanView(c) };
            });

            // chat: newest first; newThan = the last message the client has
            On("POST", "/clanchat/message/get/{x}", r =>
            {
                var c = Clan(Str(r.Bundle["clanId"]));
                if (c == null) return new JsonArray();
                var chat = c["_chat"].AsArray();
                string newThan = Str(r.Bundle["newThan"]);
                int from = chat.Select(m => Str(m["_id"])).ToList().IndexOf(newThan) + 1;
                return new JsonArray(chat.Skip(from).Reverse().Take(50).Select(m => m.DeepClone()).ToArray());
            });
            On("POST", "/clanchat/message/getSingleMessage/{x}", r => ChatMessage(Clan(Str(r.Bundle["clanId"])), r.Args[0])?.DeepClone() ?? Msg("unknown message"));
            On("POST", "/clanchat/message/send/{x}", r => ClanPost(r, "CHAT", "", Str(r.Bundle["message"])));

            On("POST", "/clan/member/challenge/send/{x}", r =>
            {
                var m = ClanPost(r, "CHAT", "CHALLENGE", Str(r.Bundle["message"]));
                if (m is JsonObject o && o["message"] is JsonObject msg)
                {
                    msg["masterServer"] = Str(r.Bundle["masterServer"]);
                    msg["roomId"] = Str(r.Bundle["roomId"]);
                    ChatMessage(Clan(Str(r.Bundle["clanId"])), Str(o["_id"]))["message"] = msg.DeepClone();
                }
                return m;
            });
            On("POST", "/clan/member/challenge/cancel/{x}", r => ClanPost(r, "CHAT", "CHALLENGE_CANCEL", "Challenge cancelled"));
            On("POST", "/clan/member/challenge/accept/{x}", r =>
            {
                // the accept names the challenger as sender: the clients drop that challenger's open challenge
                var c = Clan(Str(r.Bundle["clanId"]));
                var challenger = FindPlayer(Str(r.Bundle["challengerId"]));
                return c == null || challenger == null ? Msg("unknown challenge") : Post(c, challenger, "CHAT", "CHALLENGE_ACCEPT", "Challenge accepted").DeepClone();
            });
            On("POST", "/clan/member/challenge/result/{x}", r =>
            {
                var c = Clan(Str(r.Bundle["clanId"]));
                if (c != null) Post(c, Owner(r), "EVENT", "CHALLENGE_RESULT", Str(r.Bundle["winner"]) + " won against " + Str(r.Bundle["loser"]));
                return new JsonObject();
            });

            // donations: a member asks for a card; others give one copy each (and earn gold); the asker claims the copies
            // as upgrade materials (the card's material, as much as selling the copies earns); message.data names the
            // material and the donors
            On("POST", "/clan/donation/request/{x}", r =>
            {
                var p = Owner(r);
                p["donation_requested"] = Now();
                var m = ClanPost(r, "CHAT", "REQUEST_DONATION", Str(r.Bundle["card"]));
                if (m is JsonObject o && o["_id"] != null)
                {
                    var stored = ChatMessage(Clan(Str(r.Bundle["clanId"])), Str(o["_id"]));
                    stored["card"] = Str(r.Bundle["card"]);
                    stored["donated"] = 0;
                    stored["claimed"] = 0;
                    stored["message"]["data"] = new JsonObject { ["material"] = MaterialOf(Str(r.Bundle["card"]) ?? ""), ["contributors"] = new JsonArray() };
                    return stored.DeepClone();
                }
                return m;
            });
            On("POST", "/clan/donation/donate/{x}", r =>
            {
                var p = Owner(r);
                var c = Clan(Str(r.Bundle["clanId"]));
                var m = ChatMessage(c, Str(r.Bundle["messageId"]));
                var card = m == null ? null : p["_cards"].AsArray().OfType<JsonObject>().FirstOrDefault(x => Str(x["card"]) == Str(m["card"]));
                if (card == null || Int(card["amount"]) < 1 || Str(m["sender"]["id"]) == Str(p["playerId"])) return Msg("cannot donate");
                card["amount"] = Int(card["amount"]) - 1;
                m["donated"] = Int(m["donated"]) + 1;
                int reward = Config["game"]["DONATION_REWARDS"].AsArray().Where(x => Int(x["rank"]) == RankOf(Str(m["card"]))).Select(x => Int(x["amount"])).FirstOrDefault();
                p["gold"] = Int(p["gold"]) + reward;
                var me = Member(c, Str(p["playerId"]));
                if (me != null) me["donatedAmount"] = Int(me["donatedAmount"]) + 1;
                m["message"]["data"]?["contributors"]?.AsArray().Add(new JsonObject { ["contributorId"] = Str(p["playerId"]), ["contributorName"] = Str(p["name"]) });
                return new JsonObject { ["gold"] = reward, ["gold_balance"] = Int(p["gold"]), ["message"] = m.DeepClone() };
            });
            On("POST", "/clan/donation/claim/{x}", r =>
            {
                var p = Owner(r);
                var m = ChatMessage(Clan(Str(r.Bundle["clanId"])), Str(r.Bundle["messageId"]));
                int n = m == null ? 0 : Int(m["donated"]) - Int(m["claimed"]);
                if (n <= 0 || Str(m["sender"]["id"]) != Str(p["playerId"])) return new JsonObject { ["message"] = "CLAIMF" };
                string material = MaterialOf(Str(m["card"])), rank = RankOf(Str(m["card"])).ToString();
                int received = n * Int(Config["game"]["CARD_MATERIALS"][rank], 1);
                var mine = p["materials"] as JsonObject ?? (JsonObject)(p["materials"] = new JsonObject());
                mine[material] = Int(mine[material]) + received;
                m["claimed"] = Int(m["donated"]);
                return new JsonObject { ["message"] = "CLAIMS", ["received"] = received };
            });
            On("POST", "/clan/donation/update/{x}", r => ChatMessage(Clan(Str(r.Bundle["clanId"])), r.Args[0])?.DeepClone() ?? Msg("unknown message"));

            On("GET", "/toplist/{x}/{x}", r =>
            {
                var ranked = Players.Values.OrderByDescending(p => Int(p["score"])).ThenByDescending(p => Int(p["xp"])).ToList();
                JsonObject Row(JsonObject p) => new JsonObject
                {
                    ["id"] = Str(p["playerId"]), ["name"] = Str(p["name"]), ["position"] = ranked.IndexOf(p) + 1, ["score"] = Int(p["score"]), ["xp"] = Int(p["xp"]),
                };
                var me = FindPlayer(r.Args[1]) ?? r.Player;
                return new JsonObject
                {
                    ["toplist"] = new JsonArray(ranked.Take(Int(JsonValue.Create(r.Args[0]), 25)).Select(p => (JsonNode)Row(p)).ToArray()),
                    ["position"] = new JsonArray(me == null ? Array.Empty<JsonNode>() : new JsonNode[] { Row(me) }),
                };
            });
            foreach (var pattern in new[] { "/clantoplist/{x}/{x}/{x}", "/clantoplist/{x}/{x}" })
                On("GET", pattern, r =>
                {
                    var ranked = Clans.Values.Select(ClanView).OrderByDescending(c => Int(c["score"])).ToList();
                    JsonObject Row(JsonObject c)
                    {
                        var o = (JsonObject)c.DeepClone();
                        o["id"] = Str(c["_id"]);
                        o["position"] = ranked.IndexOf(c) + 1;
                        return o;
                    }
                    var me = r.Args.Length == 3 ? ranked.FirstOrDefault(c => Str(c["_id"]) == r.Args[1]) : null;
                    return new JsonObject
                    {
                        ["toplist"] = new JsonArray(ranked.Take(Int(JsonValue.Create(r.Args[0]), 25)).Select(c => (JsonNode)Row(c)).ToArray()),
                        ["position"] = new JsonArray(me == null ? Array.Empty<JsonNode>() : new JsonNode[] { Row(me) }),
                    };
                });
        }

        public static JsonObject Clan(string id) => id != null && Clans.TryGetValue(id, out var c) ? c : null;

        static void Settings(JsonObject c, JsonObject b)
        {
            foreach (var k in new[] { "name", "description", "badge", "type" })
                if (b[k] != null) c[k] = Str(b[k]);
            c["score_requirement"] = Int(b["score_requirement"], Int(c["score_requirement"]));
        }

        static JsonObject Member(JsonObject c, string playerId) =>
            c["members"].AsArray().OfType<JsonObject>().FirstOrDefault(m => Str(m["player_id"]) == playerId);

        static int MemberRank(JsonObject c, JsonObject p) => Member(c, Str(p["playerId"])) is JsonObject m ? Int(m["rank"]) : -1;

        static void AddMember(JsonObject c, JsonObject p, int rank)
        {
            c["members"].AsArray().Add(new JsonObject { ["player_id"] = Str(p["playerId"]), ["name"] = Str(p["name"]), ["rank"] = rank, ["donatedAmount"] = 0 });
            p["clan"] = Str(c["_id"]);
            Post(c, p, "EVENT", "JOIN", Str(p["name"]) + " joined");
        }

        /// <summary>Takes the player out of its company; a leaving leader hands over to the next member, an empty company closes.</summary>
        static void Leave(JsonObject p)
        {
            var c = Clan(Str(p["clan"]));
            p["clan"] = "";
            var m = c == null ? null : Member(c, Str(p["playerId"]));
            if (m == null) return;
            var members = c["members"].AsArray();
            members.Remove(m);
            if (members.Count == 0) { Clans.Remove(Str(c["_id"])); return; }
            if (Int(m["rank"]) == 0) members.OrderBy(x => Int(x["rank"])).First()["rank"] = 0;
            Post(c, p, "EVENT", "LEAVE", Str(p["name"]) + " left");
        }

        /// <summary>The company as the client reads it: members with their current name, xp and medals; score = the members' medals.</summary>
        static JsonObject ClanView(JsonObject c)
        {
            var o = Public(c);
            o["_id"] = Str(c["_id"]);
            foreach (JsonObject m in o["members"].AsArray())
                if (FindPlayer(Str(m["player_id"])) is JsonObject p)
                {
                    m["name"] = Str(p["name"]);
                    m["xp"] = Int(p["xp"]);
                    m["score"] = Int(p["score"]);
                }
            o["score"] = o["members"].AsArray().Sum(m => Int(m["score"]));
            return o;
        }

        static JsonObject Post(JsonObject c, JsonObject sender, string type, string subType, string text)
        {
            var m = new JsonObject
            {
                ["_id"] = (++chatSeq).ToString("D8") + NewId().Substring(0, 8),
                ["message"] = new JsonObject { ["type"] = type, ["sub_type"] = subType, ["msg"] = text },
                ["sender"] = new JsonObject { ["id"] = Str(sender?["playerId"]) ?? "", ["name"] = Str(sender?["name"]) ?? "" },
                ["created"] = Now(),
            };
            c["_chat"].AsArray().Add(m);
            return m;
        }

        static JsonNode ClanPost(Req r, string type, string subType, string text)
        {
            var p = Owner(r);
            var c = Clan(Str(r.Bundle["clanId"]));
            if (c == null || Member(c, Str(p["playerId"])) == null) return Msg("not in this company");
            return Post(c, p, type, subType, text).DeepClone();
        }

        static JsonObject ChatMessage(JsonObject c, string id) =>
            c?["_chat"].AsArray().OfType<JsonObject>().FirstOrDefault(m => Str(m["_id"]) == id);
    }
}
