// Jobs of the shop (gaps/jobs.md §7): the offers refreshed into the shop, the day's special offer bought with keys
// (and refused when the player can't pay), a discounted card bought with gold, and a real-money offer, which the
// billing stand-in refuses.
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests : GameTest
    {
        /// <summary>Opens the shop and steps until its offer item shows the server's offer.</summary>
        static IapSpecialOfferPanel OpenOffer()
        {
            Until(() => IapOfferManager.Instance.special_items != null && IapOfferManager.Instance.discount_items != null, what: "the offers");
            GUIManager.instance.ChangeTo(GUIManager.Panel.ShopPanel);
            var item = GUIManager.instance.shopPanel.GetComponentInChildren<IapOffersCreator>(true).PromotionItem;   // the day's offer is not seasonal
            Until(() => Harness.Get<string>(item, "productId") != "", what: "the special offer in the shop");
            return item;
        }

        [Fact]
        public void SpecialOfferBoughtWithKeysCreditsItsContent()
        {
            Boot(change: p => { p["golden_keys"] = 12; p["gold"] = 100; p["silver_keys"] = 0; });
            OpenOffer().StartPayment();
            var answer = Served("POST /iap/purchase_offer/");
            Assert.Null(answer["msg"]);
            Assert.Equal((2, 1100, 2), ((int)ServerPlayer["golden_keys"], (int)ServerPlayer["gold"], (int)ServerPlayer["silver_keys"]));
            Until(() => ProfileManager.m_PlayerGold == 1100, what: "the gold on the client");
            Assert.Equal(2, ProfileManager.m_PlayerSilverKeys);   // (the client credits the content only; the price is the server's)
        }

        [Fact]
        public void SpecialOfferIsRefusedWhenThePlayerCannotPay()
        {
            Boot(change: p => { p["golden_keys"] = 9; p["gold"] = 100; });
            OpenOffer().StartPayment();
            Assert.NotNull(Served("POST /iap/purchase_offer/")["msg"]);
            Assert.Equal((9, 100), ((int)ServerPlayer["golden_keys"], (int)ServerPlayer["gold"]));
            Assert.Equal(100, ProfileManager.m_PlayerGold);
            Assert.False(GUIManager.instance.purchaseResultDialog.activeSelf);
        }

        [Fact]
        public void RealMoneyOfferIsRefusedByTheBillingStandIn()
        {
            Harness.Answer("GET", "/iap/specials/{x}", r =>
            {
                var offers = (JsonArray)Harness.Call(typeof(GameServer.Server), "SpecialOffers", r.Player);
                offers[0]["currency"] = "CASH";
                offers[0]["special_offer_id"] = "gold_pack_1";
                return offers;
            });
            PurchaseManager.store = null;   // a fresh start: an earlier test's store went with its objects (harness-requests.md)
            Boot(change: p => p["gold"] = 100);
            var offer = OpenOffer();
            // the store lists the product (the billing stand-in lists none), so the purchase reaches billing
            var store = (GoogleStore)PurchaseManager.store;
            Until(() => store.IsProduct("gold_pack_1") || Harness.Get<bool>(store, "storeProductsLoaded"), what: "the store's products");
            Harness.Get<System.Collections.Generic.Dictionary<string, Prime31.IAPProduct>>(store, "storeProducts")["gold_pack_1"] =
                new Prime31.IAPProduct { productId = "gold_pack_1", title = "Gold", price = "$1" };
            Until(() => store.IsProduct("gold_pack_1"), what: "the store to be ready");
            offer.StartPayment();
            Assert.True(PurchaseManager.purchaseInProgress);
            Until(() => !PurchaseManager.purchaseInProgress, what: "billing's answer");
            Assert.True(GUIManager.instance.purchaseResultDialog.activeSelf);
            Frames(30);
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /iap/purchase/"));
            Assert.Equal(100, (int)ServerPlayer["gold"]);
            Assert.Equal(100, ProfileManager.m_PlayerGold);
        }

        [Fact]
        public void DiscountedCardIsBoughtWithGold()
        {
            Boot(change: p => p["gold"] = 5000);
            OpenOffer();
            var popup = GUIManager.instance.CardBuyDialog.GetComponent<BuyCardPopup>();
            // the purchase button on the shop's plate of the day's first discounted unit
            var button = Object.FindObjectsOfType<IapPurchaseButton>().First(b => b.squad_type != CharacterModule.CharacterManager.SquadTypes.NONE);
            string card = button.squad_type.ToString();
            button.Purchase();
            Assert.True(GUIManager.instance.CardBuyDialog.activeSelf);
            int owned = ServerPlayer["_cards"].AsArray().Where(c => (string)c["card"] == card).Sum(c => (int)c["amount"]);
            popup.BuyOne();
            var answer = Served("POST /iap/purchase_discount/");
            Assert.Equal(card, (string)answer["card"]);
            Assert.Equal(owned + 1, ServerPlayer["_cards"].AsArray().Where(c => (string)c["card"] == card).Sum(c => (int)c["amount"]));
            Until(() => ProfileManager.m_PlayerGold == (int)answer["gold_balance"], what: "the gold on the client");
            Assert.True(ProfileManager.m_PlayerGold < 5000);
        }
    }
}
