// Game server stand-in: the shop's offers (special offers, one of them paid with real money, and the day's discounted
// cards). Real-money purchases have no store to verify a receipt against, so they are refused.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Server
    {
        static JsonArray SpecialOffers(JsonObject p) => new JsonArray(new JsonObject
        {
            ["special_offer_id"] = "offer_gold_crate", ["start_date"] = DateTime.UtcNow.Date.ToString("o"), ["end_date"] = DateTime.UtcNow.Date.AddDays(1).ToString("o"),
            ["acknowledged"] = p["_offers_seen"]?.GetValue<string>() == DateTime.UtcNow.ToString("yyyy-MM-dd"), ["seasonalOffer"] = false,
            ["content"] = new JsonArray(new JsonObject { ["id"] = "GOLD", ["amount"] = 1000, ["type"] = "CURRENCY" }, new JsonObject { ["id"] = "SILVER_KEYS", ["amount"] = 2, ["type"] = "CURRENCY" }),
            ["content_description"] = "1000 gold and 2 silver keys", ["currency"] = "GOLDEN_KEYS", ["price"] = 10, ["img_url"] = "",
        }, new JsonObject
        {   // the season's offer, paid with real money: a store product of the config's "iap" list, priced by the store
            ["special_offer_id"] = "offer_gold_chest", ["start_date"] = DateTime.UtcNow.Date.ToString("o"), ["end_date"] = DateTime.UtcNow.Date.AddDays(7).ToString("o"),
            ["acknowledged"] = p["_offers_seen"]?.GetValue<string>() == DateTime.UtcNow.ToString("yyyy-MM-dd"), ["seasonalOffer"] = true,
            ["content"] = new JsonArray(new JsonObject { ["id"] = "GOLD", ["amount"] = 5000, ["type"] = "CURRENCY" }),
            ["content_description"] = "5000 gold", ["currency"] = "CASH", ["price"] = 0, ["img_url"] = "",
        });

        /// <summary>Today's discounted cards: three cards drawn from the day's date; stack_size = copies this player bought today.</summary>
        static JsonObject Discounts(JsonObject p)
        {
            string day = DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (Str(p["_discounts"]?["day"]) != day) p["_discounts"] = new JsonObject { ["day"] = day, ["bought"] = new JsonObject() };
            var rng = new Random(DateTime.UtcNow.DayOfYear);
            var cards = CardTypes().Where(c => c.rank <= 3).OrderBy(_ => rng.Next()).Take(3);
            return new JsonObject
            {
                ["offer_id"] = "discount_" + day, ["content_description"] = "Cards of the day",
                ["content"] = new JsonArray(cards.Select(c => (JsonNode)new JsonObject
                {
                    ["card"] = c.card, ["stack_size"] = Int(p["_discounts"]["bought"][c.card]), ["price"] = Int(Config["game"]["CARD_SELL_PRICES"][c.rank.ToString()]),
                }).ToArray()),
            };
        }

        static void ShopRoutes()
        {
            On("GET", "/iap/specials/{x}", r => SpecialOffers(Owner(r)));
            On("GET", "/iap/discounts/{x}", r => Discounts(Owner(r)));
            On("POST", "/iap/delta_special_offer/{x}", r => new JsonObject());
            On("POST", "/iap/promotions", r => new JsonObject { ["error"] = "no promotions" });
            On("*", "/iap/offers_seen/{x}", r =>
            {
                Owner(r)["_offers_seen"] = DateTime.UtcNow.ToString("yyyy-MM-dd");
                return new JsonObject();
            });

            On("POST", "/iap/purchase_offer/{x}", r =>
            {
                var p = Owner(r);
                var offer = SpecialOffers(p).FirstOrDefault(o => Str(o["special_offer_id"]) == Str(r.Bundle["offer_id"]));
                if (offer == null) return Msg("unknown offer");
                if (!Pay(p, Str(offer["currency"]), Int(offer["price"]))) return Msg("not enough " + Str(offer["currency"]));
                foreach (var item in offer["content"].AsArray()) Earn(p, Str(item["id"]), Int(item["amount"]));
                return new JsonObject { ["product_id"] = Str(offer["special_offer_id"]) };
            });

            On("POST", "/iap/purchase_discount/{x}", r =>
            {
                var p = Owner(r);
                var d = Discounts(p);
                var item = d["content"].AsArray().ElementAtOrDefault(Int(r.Bundle["item"], -1));
                int amount = Int(r.Bundle["amount"]);
                if (item == null || amount < 1) return Msg("unknown item");
                string card = Str(item["card"]), rank = RankOf(card).ToString();
                if (Int(item["stack_size"]) + amount > Int(Config["game"]["CARD_MAX_SELL_AMOUNTS"][rank])) return Msg("sold out");
                if (!Pay(p, "GOLD", amount * Int(Config["game"]["CARD_SELL_PRICES"][rank]))) return Msg("not enough gold");
                AddCard(p, card, amount);
                p["_discounts"]["bought"][card] = Int(item["stack_size"]) + amount;
                return new JsonObject { ["card"] = card, ["gold_balance"] = Int(p["gold"]) };
            });

            // no store here to verify a receipt: refused (GoogleStore reads "msg" as the failure)
            On("POST", "/iap/purchase/{x}", r => new JsonObject { ["msg"] = "purchase refused: no store to verify the receipt", ["reward"] = 0 });
        }
    }
}
