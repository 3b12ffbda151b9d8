// Game server stand-in: friends (the stored players whose social ids a player added), the player's messages, and the
// sign-in service that SelleTroHelper posts to, answered as a service that has no such account.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        static void SocialRoutes()
        {
            foreach (var kind in new[] { "social", "facebook" })
                On("POST", "/friends/add/" + kind + "/{x}", r =>
                {
                    var p = Owner(r);
                    var known = p["_friends"].AsArray().Select(Str).ToHashSet();
                    foreach (var id in (r.Body?["data"]?["ids"] as JsonArray ?? new JsonArray()).Select(Str))
                        if (known.Add(id)) p["_friends"].AsArray().Add(id);
                    return new JsonObject();
                });

            On("GET", "/friends/{x}", r =>
            {
                var ids = Owner(r)["_friends"].AsArray().Select(Str).ToHashSet();
                return new JsonArray(Players.Values.Where(f => f["_social"].AsObject().Any(kv => ids.Contains(Str(kv.Value)))).Select(f => (JsonNode)new JsonObject
                {
                    ["_id"] = Str(f["playerId"]), ["facebookId"] = Str(f["_social"]["x-fb"]) ?? "", ["name"] = Str(f["name"]), ["xp"] = Int(f["xp"]),
                    ["score"] = Int(f["score"]), ["matches_won"] = Int(f["matches_won"]), ["matches_lost"] = Int(f["matches_lost"]),
                    ["highestEverMedalRank"] = Int(f["highestEverMedalRank"]), ["highestEverMedals"] = Int(f["highestEverMedals"]), ["favorite_card"] = Str(f["favorite_card"]),
                }).ToArray());
            });

            On("GET", "/message/loginEvents/{x}", r => new JsonObject());
            On("GET", "/message/{x}", r => Owner(r)["_messages"].DeepClone());

            // a form post, answered in plain JSON (the client reads IsSucceed, UserId, AccessToken)
            On("POST", "/Authentication/Authenticate", r =>
            {
                r.Plain = true;
                return new JsonObject { ["IsSucceed"] = false, ["UserId"] = "", ["AccessToken"] = "", ["Message"] = "No such account" };
            });
        }
    }
}
