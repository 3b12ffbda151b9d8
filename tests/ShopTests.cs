// Jobs of the shop: the offers refreshed into the shop, the day's special offer bought with keys
// (and refused when the player can't pay), a discounted card bought with gold, the season's real-money offer, which
// the billing stand-in refuses, and the out-of-fuel panel leading to the shop's fuel.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests : GameTest
    {
        /// <summary>Opens the shop and steps until its offer item shows the server's offer (the day's offer is not
        /// seasonal, the real-money one is).</summary>
        static IapSpecialOfferPanel OpenOffer(bool seasonal = false)
        {
            Until(() => IapOfferManager.Instance.special_items != null && IapOfferManager.Instance.discount_items != null, what: "the offers");
            GUIManager.instance.ChangeTo(GUIManager.Panel.ShopPanel);
            var offers = GUIManager.instance.shopPanel.GetComponentInChildren<IapOffersCreator>(true);
            var item = seasonal ? offers.SpecialOfferItem : offers.PromotionItem;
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
            Boot(change: p => p["gold"] = 100);
            var offer = OpenOffer(seasonal: true);
            Until(() => PurchaseManager.store is GoogleStore store && store.IsProduct(Harness.Get<string>(offer, "productId")), what: "billing's list of the store's products");   // the store comes a second after the start
            offer.StartPayment();
            Assert.True(PurchaseManager.purchaseInProgress);
            Until(() => !PurchaseManager.purchaseInProgress, what: "billing's answer");
            Assert.True(GUIManager.instance.purchaseResultDialog.activeSelf);
            Assert.Equal("MoW/PURCHASE_FAILED", GUIManager.instance.purchaseResultDialog.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Frames(30);
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /iap/purchase/"));
            Assert.Equal(100, (int)ServerPlayer["gold"]);
            Assert.Equal(100, ProfileManager.m_PlayerGold);
            AssertNoException();
        }

        [Fact]
        public void OutOfFuelPanelLeadsToTheShopsFuel()
        {
            Boot(change: p => { p["energy"] = 0; p["_energy_ts"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(); });
            Until(() => StaminaManager.instance.currentStaminaAmount == 0, what: "the energy");
            GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>().OnBattleClicked();
            Assert.Equal(GUIManager.Panel.OutOfFuelPanel, GUIManager.CurrentPanel);
            GUIManager.instance.OutOfFuelPanel.GetComponent<OutOfFuelPanel>().OnClickOK();
            Assert.Equal(GUIManager.Panel.ShopPanel, GUIManager.CurrentPanel);
            var shop = GUIManager.instance.shopPanel.GetComponent<IAPPanel>();
            Assert.True(shop.energyPanel.activeInHierarchy);
            Frames(5);
            AssertNoException();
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
