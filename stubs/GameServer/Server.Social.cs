// Game server stand-in: friends (the stored players whose social ids a player added), the player's messages, and the
// sign-in service that SelleTroHelper posts to: it keeps the accounts registered through it and checks their password.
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

            // a form post (ApplicationId, UserName, Password, Email), answered in plain JSON (the client reads IsSucceed,
            // UserId, AccessToken): an unknown name with an email and a password registers an account; a known account
            // (by name, or by email without a name) signs in with its password
            On("POST", "/Authentication/Authenticate", r =>
            {
                r.Plain = true;
                string name = Str(r.Bundle["UserName"]) ?? "", email = Str(r.Bundle["Email"]) ?? "", password = Str(r.Bundle["Password"]) ?? "";
                var account = Accounts.Values.FirstOrDefault(a => name != "" ? Str(a["UserName"]) == name : email != "" && Str(a["Email"]) == email);
                if (account == null && name != "" && email != "" && password != "")
                {
                    string id = NewId();
                    Accounts[id] = account = new JsonObject { ["UserId"] = id, ["UserName"] = name, ["Email"] = email, ["Password"] = PasswordHash(id, password) };
                }
                else if (account == null || Str(account["Password"]) != PasswordHash(Str(account["UserId"]), password))
                    return new JsonObject { ["IsSucceed"] = false, ["UserId"] = "", ["AccessToken"] = "", ["Message"] = account == null ? "No such account" : "Wrong password" };
                return new JsonObject { ["IsSucceed"] = true, ["UserId"] = Str(account["UserId"]), ["AccessToken"] = NewId(), ["Message"] = "" };
            });
        }

        /// <summary>The sign-in service's accounts by user id; passwords are kept as salted hashes.</summary>
        static readonly System.Collections.Generic.Dictionary<string, JsonObject> Accounts = new();

        static string PasswordHash(string userId, string password) =>
            System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(userId + ":" + password)));
    }
}
