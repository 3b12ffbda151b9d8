// Game server stand-in: the player's cards (units and commands) and the battle deck. One card per type; its
// "amount" counts the copies, which upgrades consume and sales turn into upgrade materials.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        static void CardRoutes()
        {
            On("GET", "/player_cards/{x}", r => Owner(r)["_cards"].DeepClone());

            On("GET", "/player_cards/battle_deck/{x}", r => Deck(Owner(r)));

            On("POST", "/player_cards/mark_viewed/{x}", r =>
            {
                var ids = (r.Body?["bundle"] as JsonArray ?? new JsonArray()).Select(Str).ToHashSet();
                foreach (JsonObject c in Owner(r)["_cards"].AsArray())
                    if (ids.Contains(Str(c["_id"])))
                        c["is_new"] = false;
                return new JsonObject();
            });

            On("POST", "/player_cards/remove_from_deck/{x}", r =>
            {
                var ids = (r.Bundle["cards_to_remove_ids"] as JsonArray ?? new JsonArray()).Select(Str).ToHashSet();
                foreach (JsonObject c in Owner(r)["_cards"].AsArray())
                    if (ids.Contains(Str(c["_id"])))
                        c["battle_deck_position"] = -1;
                return Deck(Owner(r));
            });

            On("POST", "/update_deck/{x}", r =>
            {
                var p = Owner(r);
                int position = Int(r.Bundle["position"], -1);
                var add = Card(p, Str(r.Bundle["card_to_add_id"]));
                var remove = Card(p, Str(r.Bundle["card_to_remove_id"]));
                if (remove != null) remove["battle_deck_position"] = -1;
                if (add != null)
                {
                    // the card that held this place among the same kind (units or commands) leaves it
                    foreach (JsonObject c in p["_cards"].AsArray())
                        if (IsUnit(c) == IsUnit(add) && Int(c["battle_deck_position"], -1) == position)
                            c["battle_deck_position"] = -1;
                    add["battle_deck_position"] = position;
                }
                return Deck(p);
            });

            On("POST", "/player_cards/upgrade/{x}", r =>
            {
                var p = Owner(r);
                var card = Card(p, Str(r.Bundle["card_id"]));
                if (card == null) return Msg("unknown card");
                int level = Int(card["level"], 1) + 1;
                if (level > MaxLevel) return Msg("max level");
                var (amount, gold) = UpgradeCost(RankOf(Str(card["card"])), level);
                if (Int(card["amount"]) < amount) return Msg("not enough cards");
                if (Int(p["gold"]) < gold) return Msg("not enough gold");
                card["amount"] = Int(card["amount"]) - amount;
                card["level"] = level;
                p["gold"] = Int(p["gold"]) - gold;
                return new JsonObject { ["cards"] = p["_cards"].DeepClone(), ["units"] = p["_cards"].DeepClone(), ["gold"] = Int(p["gold"]) };
            });

            On("POST", "/player_cards/destroy_units/{x}", r => Destroy(r, true));
            On("POST", "/player_cards/destroy_commands/{x}", r => Destroy(r, false));
        }

        /// <summary>Sells the named cards (not those in the deck): each copy earns its rank's materials.</summary>
        static JsonObject Destroy(Req r, bool units)
        {
            var p = Owner(r);
            var ids = (r.Bundle["ids"] as JsonArray ?? new JsonArray()).Select(Str).ToHashSet();
            var materials = new JsonObject { [units ? "INFRANTRY" : "COMMAND"] = 0 };
            var mine = p["materials"] as JsonObject ?? (JsonObject)(p["materials"] = new JsonObject());
            foreach (var c in p["_cards"].AsArray().OfType<JsonObject>().Where(c => ids.Contains(Str(c["_id"])) && IsUnit(c) == units && Int(c["battle_deck_position"], -1) < 0).ToList())
            {
                string type = Str(c["card"]), material = MaterialOf(type);
                int earned = Int(Config["game"]["CARD_MATERIALS"][RankOf(type).ToString()], 1) * Int(c["amount"], 1);
                materials[material] = Int(materials[material]) + earned;
                mine[material] = Int(mine[material]) + earned;
                p["_cards"].AsArray().Remove(c);
            }
            return new JsonObject { [units ? "squad" : "commands"] = Cards(p, units), ["materials"] = materials };
        }

        static bool IsUnit(JsonObject card) => Str(card["card"])?.StartsWith("CARD_") == true;

        static JsonArray Cards(JsonObject p, bool units) =>
            new JsonArray(p["_cards"].AsArray().OfType<JsonObject>().Where(c => IsUnit(c) == units).Select(c => c.DeepClone()).ToArray());

        static JsonObject Card(JsonObject p, string id) =>
            string.IsNullOrEmpty(id) ? null : p["_cards"].AsArray().OfType<JsonObject>().FirstOrDefault(c => Str(c["_id"]) == id);

        /// <summary>The cards in the battle deck.</summary>
        static JsonArray Deck(JsonObject p) =>
            new JsonArray(p["_cards"].AsArray().OfType<JsonObject>().Where(c => Int(c["battle_deck_position"], -1) >= 0).Select(c => c.DeepClone()).ToArray());
    }
}
