// Jobs of the card collection and army: cards and deck loaded with the profile, a new card marked
// seen, a deck change from the army panel, an upgrade and its result panel (and its refusal without gold), selling
// chosen cards and all duplicates for materials, the officer menu.
using System.Linq;
using System.Text.Json.Nodes;
using CharacterModule;
using PlayerCommandsModule;
using PlayerUnitsModule;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test boots a player whose card list Boot's change delegate edits, and most then open
    /// the army panel the way its bottom-menu button does. The tests act through the same component
    /// methods the UI's taps and buttons call. Served names a request that the action must have
    /// sent and returns the server's reply, so server-side asserts after it see that request's
    /// result. Client state that updates later is awaited with Until. ServerCard and Item both take
    /// the first card of a type, one on the server side and one in the scene.
    /// </summary>
    public class CardTests : GameTest
    {
        /// <summary>
        /// Throws when the server holds no card of that type, because First finds no match.
        /// </summary>
        JsonObject ServerCard(string type) => ServerPlayer["_cards"].AsArray().OfType<JsonObject>().First(c => (string)c["card"] == type);

        /// <summary>
        /// Appends one copy at level 1 with a fresh id; battle_deck_position -1 keeps it out of the
        /// deck, making it a spare card.
        /// </summary>
        static void Add(JsonObject player, string type, bool isNew = false) =>
            player["_cards"].AsArray().Add(new JsonObject { ["_id"] = GameServer.Server.NewId(), ["card"] = type, ["level"] = 1,
                ["amount"] = 1, ["battle_deck_position"] = -1, ["is_new"] = isNew });

        /// <summary>Boots and opens the army panel as its bottom-menu button does.</summary>
        void OpenArmy(System.Action<JsonObject> change = null)
        {
            // The change delegate reaches Boot, so the seeded cards are on the server before the
            // profile loads.
            Boot(change: change);
            Object.FindObjectsOfType<BottomMenuItem>().First(b => b.m_MenuPanel == GUIManager.Panel.ArmyPanel).OnClick();
            // Two frames let the army panel build its collection items and deck slots before a
            // test looks them up.
            Frames(2);
        }

        /// <summary>Presses a button of the scene (its onClick listeners, as a tap does).</summary>
        static void Press(string path) => GameObject.Find("UI").transform.Find(path).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        /// <summary>
        /// Items showing a command have no CurrentPlayerCard and are skipped; the method throws if
        /// no unit card of the type is in the scene.
        /// </summary>
        static CardCollectionItem Item(CharacterManager.SquadTypes type) =>
            Object.FindObjectsOfType<CardCollectionItem>().First(i => i.CurrentPlayerCard != null && i.CurrentPlayerCard.Type == type);

        [Fact]
        public void CardsAndDeckLoadWithTheProfile()
        {
            Boot();
            var cards = ServerPlayer["_cards"].AsArray().OfType<JsonObject>().ToList();
            // Unit cards are the CARD_ ones and command cards the COMMAND_ ones. Ids are compared
            // sorted, so the load order does not matter. The deck is every card with a position of
            // 0 or more.
            Assert.Equal(cards.Where(c => ((string)c["card"]).StartsWith("CARD_")).Select(c => (string)c["_id"]).OrderBy(x => x),
                PlayerUnitsManager._playerunits.Select(c => c.Id).OrderBy(x => x));
            Assert.Equal(cards.Count(c => ((string)c["card"]).StartsWith("COMMAND_")), PlayerCommandsManager._playercommands.Count);
            var deck = cards.Where(c => (int)c["battle_deck_position"] >= 0).ToList();
            Assert.Equal(deck.Count(c => ((string)c["card"]).StartsWith("CARD_")), PlayerUnitsManager.GetBattleDeckAmount());
            Assert.Equal(deck.Count(c => ((string)c["card"]).StartsWith("COMMAND_")), PlayerCommandsManager.GetBattleDeckAmount());
        }

        [Fact]
        public void SelectingANewCardMarksItSeen()
        {
            OpenArmy(p => Add(p, "CARD_SHOTGUNNER", isNew: true));
            // Selecting a card flagged is_new must send mark_viewed and clear the flag on both the
            // server and the client.
            Item(CharacterManager.SquadTypes.CARD_SHOTGUNNER).OnSelected();
            Served("POST /player_cards/mark_viewed/");
            Assert.False((bool)ServerCard("CARD_SHOTGUNNER")["is_new"]);
            Assert.False(PlayerUnitsManager.GetPlayerCard(CharacterManager.SquadTypes.CARD_SHOTGUNNER)._new);
        }

        [Fact]
        public void CardPutInTheDeckReplacesTheSlotsCard()
        {
            OpenArmy(p => Add(p, "CARD_SHOTGUNNER"));
            // OnUseClicked arms the card for placement; the next slot pressed receives it.
            Item(CharacterManager.SquadTypes.CARD_SHOTGUNNER).OnUseClicked();
            // The slot found is the one holding the fireteam card, which is at position 0, so the
            // shotgunner takes position 0 and the fireteam drops to -1.
            var slot = Object.FindObjectsOfType<CardSelectionSlot>().First(s => s.CurrentCardId == PlayerUnitsManager.GetPlayerCard(CharacterManager.SquadTypes.CARD_FIRETEAM).Id);
            slot.SetSlotCard();
            Served("POST /update_deck/");
            Assert.Equal(0, (int)ServerCard("CARD_SHOTGUNNER")["battle_deck_position"]);
            Assert.Equal(-1, (int)ServerCard("CARD_FIRETEAM")["battle_deck_position"]);
            // The client rebuilds the deck after the server's reply, so the new card is checked
            // only once the deck has loaded again.
            Until(() => PlayerUnitsManager.playerBattleDeckLoaded, what: "the new deck");
            Assert.Contains(PlayerUnitsManager.PlayerBattleDeckUnits, c => c.Type == CharacterManager.SquadTypes.CARD_SHOTGUNNER);
        }

        [Fact]
        public void DeckCardPutOnAnotherSlotSwapsPlacesWithItsCard()
        {
            OpenArmy();
            CardSelectionSlot Slot(CharacterManager.SquadTypes type) =>
                Object.FindObjectsOfType<CardSelectionSlot>().First(s => s.CurrentCardId == PlayerUnitsManager.GetPlayerCard(type).Id);
            Slot(CharacterManager.SquadTypes.CARD_FIRETEAM).SetSlotCard();   // the deck card: selected,
            CardCollectionSelectedItem.CurrentActiveSelectItem.OnUse();      // to be used...
            Slot(CharacterManager.SquadTypes.CARD_SQUAD).SetSlotCard();      // ...on the slot of another deck card
            // Placing a deck card onto another deck card's slot stays on the army panel. The two
            // cards swap places: the fireteam goes from 0 to 1 and the squad from 1 to 0.
            Assert.Equal(GUIManager.Panel.ArmyPanel, GUIManager.CurrentPanel);
            Until(() => (int)ServerCard("CARD_FIRETEAM")["battle_deck_position"] == 1 && (int)ServerCard("CARD_SQUAD")["battle_deck_position"] == 0,
                what: "the two cards' swapped places");
        }

        [Fact]
        public void UpgradeSpendsCopiesAndGold()
        {
            OpenArmy(p => ((JsonObject)p["_cards"][0])["amount"] = 3);   // CARD_FIRETEAM, rank 1: level 2 costs 2 copies and 10 gold
            Item(CharacterManager.SquadTypes.CARD_FIRETEAM).OnInfoClicked();
            var stats = GUIManager.instance.cardStatsPanel.GetComponent<CardStatsPanel>();
            // The button is enabled because 3 copies and the starting gold cover the 2 copies and
            // 10 gold needed.
            Assert.True(stats.enabledUpgrade.gameObject.activeSelf);
            stats.UpgradeClick();
            Served("POST /player_cards/upgrade/");
            Assert.Equal(2, (int)ServerCard("CARD_FIRETEAM")["level"]);
            // The starting gold of 500 minus the 10 the upgrade costs leaves 490, on the server
            // and in the client.
            Assert.Equal(490, (int)ServerPlayer["gold"]);
            Assert.Equal(490, ProfileManager.m_PlayerGold);
            Assert.Equal(2, PlayerUnitsManager.GetPlayerCard(CharacterManager.SquadTypes.CARD_FIRETEAM).Level);
            Assert.Equal(GUIManager.Panel.CardInfoUpgrade, GUIManager.CurrentPanel);
            // the result panel rolls each raised stat up to its new value, then lets the player tap on
            var result = GUIManager.instance.cardInfoUpgradePanel.GetComponent<CardInfoUpgrade>();
            // The tap-to-continue button appears only once every stat roll has finished.
            Until(() => result.tapToContinueButton.gameObject.activeSelf, what: "the end of the stat rolls");
            var row = result.upgradedStatLabels[0];
            Assert.True(row.statNameLabel.gameObject.activeSelf);
            Assert.StartsWith("+", row.newStatLabel.text);
            // Closing the result panel must lead back to the army panel.
            result.Close();
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.ArmyPanel, what: "the army panel");
            AssertNoException();
        }

        [Fact]
        public void ReinforcementCardShowsItsSquadsStatsAndItsOwnCommandCost()
        {
            OpenArmy(p => Add(p, "COMMAND_PARATROOPERS"));
            // The reinforcement's collection item is found by its command, because it holds no
            // unit card.
            Object.FindObjectsOfType<CardCollectionItem>().First(i => i.CurrentPlayerCommand != null && i.CurrentPlayerCommand.Type == CommandModule.CommandManager.CommandTypes.COMMAND_PARATROOPERS).OnInfoClicked();
            var stats = GUIManager.instance.cardStatsPanel.GetComponent<CardStatsPanel>();
            Assert.NotEmpty(stats.statsGrid.GetComponentsInChildren<StatsLabel>());   // the paratroopers' stats
            Assert.Equal("4", stats.deployCost.text);   // the command points it costs (data: 4)
            AssertNoException();
        }

        [Fact]
        public void UpgradeIsRefusedWhenThePlayerCannotPay()
        {
            // With 3 copies but only 5 gold against the 10 the upgrade needs, the panel must show
            // the disabled button.
            OpenArmy(p => { ((JsonObject)p["_cards"][0])["amount"] = 3; p["gold"] = 5; });
            Item(CharacterManager.SquadTypes.CARD_FIRETEAM).OnInfoClicked();
            var stats = GUIManager.instance.cardStatsPanel.GetComponent<CardStatsPanel>();
            Assert.False(stats.enabledUpgrade.gameObject.activeSelf);
            Assert.True(stats.disabledUpgrade.gameObject.activeSelf);
            stats.UpgradeClick();   // pressed anyway: the server refuses
            Served("POST /player_cards/upgrade/");
            // The refusal leaves the level, the gold and the client's card exactly as they were.
            Assert.Equal(1, (int)ServerCard("CARD_FIRETEAM")["level"]);
            Assert.Equal(5, ProfileManager.m_PlayerGold);
            Assert.Equal(1, PlayerUnitsManager.GetPlayerCard(CharacterManager.SquadTypes.CARD_FIRETEAM).Level);
        }

        [Fact]
        public void SellingDuplicatesEarnsMaterials()
        {
            // Two shotgunner copies make one duplicate: selling all duplicates keeps one copy and
            // sells the other.
            OpenArmy(p => { Add(p, "CARD_SHOTGUNNER"); Add(p, "CARD_SHOTGUNNER"); });
            Press("Army/SellAllDuplicatesButton");   // opens the popup, which asks for confirmation
            var sell = Object.FindObjectOfType<SellAllDuplicates>();
            Assert.True(sell.ConfirmPanel.activeInHierarchy);
            sell.CheckForMultiSell();   // the confirm button
            Served("POST /player_cards/destroy_units/");
            Until(() => !sell.gameObject.activeSelf, what: "the end of the sale");
            Assert.Single(ServerPlayer["_cards"].AsArray(), c => (string)c["card"] == "CARD_SHOTGUNNER");
            Assert.Single(PlayerUnitsManager._playerunits, c => c.Type == CharacterManager.SquadTypes.CARD_SHOTGUNNER);
            // The one sold infantry card earns one infantry material, which the popup shows as
            // "+1" munitions.
            Assert.Equal(1, ProfileManager.Instance.GetMaterialAmount(CharacterManager.UpgradeMaterial.INFRANTRY));
            Assert.True(sell.DuplicateRewardPanel.gameObject.activeInHierarchy);   // the earnings show, the button stays
            Assert.Equal("+1", sell.DuplicateRewardPanel.MunitionText.text);
            Assert.True(GameObject.Find("UI").transform.Find("Army/SellAllDuplicatesButton").gameObject.activeInHierarchy);
            Press("Army/Earnings/Close");   // back to the army panel, with the effect of the munitions earned
            Assert.False(sell.DuplicateRewardPanel.gameObject.activeSelf);
            Assert.Equal(GUIManager.Panel.ArmyPanel, GUIManager.CurrentPanel);
            Assert.True(sell.MunitionVFX.activeInHierarchy);
            // Only the munition effect plays, matching the one material kind earned.
            Assert.False(sell.IntelVFX.activeSelf || sell.BluePrintsVFX.activeSelf);
            // The effect's particle count is set to 12 for this sale.
            Assert.Equal(12, sell.MunitionVFX.GetComponent<ParticleSystem>().main.maxParticles);
            AssertNoException();
        }

        [Fact]
        public void ChosenCardIsSoldFromTheSellMenu()
        {
            OpenArmy(p => Add(p, "CARD_SHOTGUNNER"));
            Press("Army/SellCards");
            var menu = Object.FindObjectOfType<CardSellMenu>();
            Frames(2);
            var cards = menu.GetComponentsInChildren<SellableUnit>();
            // The menu lists one sellable entry for each card outside the deck.
            Assert.Equal(ServerPlayer["_cards"].AsArray().Count(c => (int)c["battle_deck_position"] < 0), cards.Length);   // the spare cards
            string id = PlayerUnitsManager.GetPlayerCard(CharacterManager.SquadTypes.CARD_SHOTGUNNER).Id;
            cards.Single(c => c.ID == id).MarkSelected();
            // One marked card makes the selected amount "1".
            Assert.Equal("1", menu.Amount.text);
            // Sell only opens the confirmation; CheckForMultiSell then confirms it and sends
            // destroy_units.
            Press("CardSell/Sell");
            Assert.True(menu.ConfirmPanel.activeSelf);
            menu.CheckForMultiSell();
            Served("POST /player_cards/destroy_units/");
            Until(() => !menu.gameObject.activeSelf, what: "the end of the sale");
            // The only shotgunner is sold, so it disappears from both sides and earns one infantry
            // material.
            Assert.DoesNotContain(ServerPlayer["_cards"].AsArray(), c => (string)c["card"] == "CARD_SHOTGUNNER");
            Assert.DoesNotContain(PlayerUnitsManager._playerunits, c => c.Type == CharacterManager.SquadTypes.CARD_SHOTGUNNER);
            Assert.Equal(1, ProfileManager.Instance.GetMaterialAmount(CharacterManager.UpgradeMaterial.INFRANTRY));
            AssertNoException();
        }

        [Fact]
        public void CardTappedWithNoSaleSlotLeftIsChosenOnceASlotIsFree()
        {
            // The added shotgunner and the card taken out of the deck at index 5 are both spare,
            // and the deck has one empty place.
            OpenArmy(p => { Add(p, "CARD_SHOTGUNNER"); ((JsonObject)p["_cards"][5])["battle_deck_position"] = -1; });   // a short deck keeps one spare card
            Press("Army/SellCards");
            var menu = Object.FindObjectOfType<CardSellMenu>();
            Frames(2);
            // The menu is closed and opened again because it counts the deck's empty place only on
            // this second opening.
            menu.gameObject.SetActive(false);
            Press("Army/SellCards");   // opened again, the menu counts the deck's empty place
            Frames(2);
            var cards = menu.GetComponentsInChildren<SellableUnit>();
            foreach (var card in cards) card.MarkSelected();   // the last tap finds no slot left
            // With N entries listed, N-1 taps succeed and the last one is refused, so the amount
            // reads N-1.
            Assert.Equal((cards.Length - 1).ToString(), menu.Amount.text);
            Assert.False(cards.Last().IsSelectedToSell);
            cards.First().MarkSelected();   // frees a slot
            cards.Last().MarkSelected();
            Assert.True(cards.Last().IsSelectedToSell);
            // Unmarking one card and marking the last card keeps the count at N-1.
            Assert.Equal((cards.Length - 1).ToString(), menu.Amount.text);
        }

        [Fact]
        public void OfficerChangeTakesTheOldOfficersCardsOutOfTheDeck()
        {
            // The player starts under Kruger, with the K9 at position 5 and the jeep it displaced
            // kept as a spare.
            OpenArmy(p =>
            {
                p["officer"] = "KRUGER";
                ((JsonObject)p["_cards"][5])["battle_deck_position"] = -1;   // CARD_GUNNER_JEEP's place goes to Kruger's own K9
                p["_cards"].AsArray().Add(new JsonObject { ["_id"] = GameServer.Server.NewId(), ["card"] = "CARD_K9", ["level"] = 1, ["amount"] = 1, ["battle_deck_position"] = 5, ["is_new"] = false });
            });
            Press("Army/Officers");
            // The officers button switches to the HQ panel, where the active officer, Kruger, is
            // the one selected.
            Assert.Equal(GUIManager.Panel.HQPanel, GUIManager.CurrentPanel);
            Frames(2);
            var officers = GUIManager.instance.hqPanel.GetComponent<OfficerMenuPanel>().OfficerList;
            // Harness.Get reads OfficerVisualItem's CurrentlySelectedOfficer by name.
            Assert.Same(officers.Single(o => o.OfficerType == Officer.OfficerType.KRUGER), Harness.Get<OfficerVisualItem>(typeof(OfficerVisualItem), "CurrentlySelectedOfficer"));
            officers.Single(o => o.OfficerType == Officer.OfficerType.JACK_MAVERICK).TrySetOfficer();   // its "use" button
            Served("POST /player/updateOfficer/");
            Assert.Equal("JACK_MAVERICK", (string)ServerPlayer["officer"]);
            // Leaving Kruger sends his K9 out of the deck on the server, to position -1.
            Assert.Equal(-1, (int)ServerCard("CARD_K9")["battle_deck_position"]);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.ArmyPanel, what: "the army panel");
            Assert.Equal(Officer.OfficerType.JACK_MAVERICK, ProfileManager.PlayersActiveOfficer);
            // Once back on the army panel, the client has Jack Maverick as its officer and no K9
            // in its deck.
            Assert.DoesNotContain(PlayerUnitsManager.PlayerBattleDeckUnits, c => c.Type == CharacterManager.SquadTypes.CARD_K9);
            AssertNoException();
        }
    }
}
