// Jobs of the officers: choosing an officer from its info panel, the deck's cards of the old
// officer leaving the deck, and the refusal when no spare card could fill their place.
using System.Linq;
using System.Text.Json.Nodes;
using Officer;
using PlayerUnitsModule;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BootUnderKruger seeds a player under Kruger with the K9 card in deck position 5, where the
    /// gunner jeep sat; the jeep is either kept as a spare or removed. Choose opens an officer's
    /// info panel and presses its use button. When spare cards can take the old officer's places,
    /// the change is sent as POST /player/updateOfficer/ and the client goes back to the army
    /// panel. Otherwise no such request goes out, and both sides keep the old officer.
    /// </summary>
    public class CommandTests : GameTest
    {
        /// <summary>A player under Kruger with his K9 in the deck's last unit slot; `spare` keeps the jeep it replaced.</summary>
        void BootUnderKruger(bool spare)
        {
            Boot(change: p =>
            {
                p["officer"] = "KRUGER";
                var cards = p["_cards"].AsArray();
                var jeep = cards.First(c => (string)c["card"] == "CARD_GUNNER_JEEP");
                // With spare false the jeep is removed rather than moved out of the deck, which
                // leaves no spare card to fill the K9's place.
                if (spare) jeep["battle_deck_position"] = -1; else cards.Remove(jeep);
                cards.Add(new JsonObject { ["_id"] = GameServer.Server.NewId(), ["card"] = "CARD_K9", ["level"] = 1, ["amount"] = 1, ["battle_deck_position"] = 5, ["is_new"] = false });
            });
            // Choose runs only after both the officer stats and the deck have loaded.
            Until(() => OfficerManager.OfficerStats.Count > 0 && PlayerUnitsManager.playerBattleDeckLoaded, what: "the officers and the deck");
        }

        /// <summary>The officer's info panel and its "use" button.</summary>
        static void Choose(OfficerType officer)
        {
            OfficerInfoPanel.ShowOfficerInfoPanel(officer);
            // Two frames let the info panel set itself up before its use button is pressed.
            Frames(2);
            GUIManager.instance.officerInfoPanel.GetComponent<OfficerInfoPanel>().TrySetOfficer();
        }

        [Fact]
        public void ChosenOfficerIsSavedAndTheOldOfficersCardsLeaveTheDeck()
        {
            BootUnderKruger(spare: true);
            Assert.Contains(PlayerUnitsManager.PlayerBattleDeckUnits, c => c.Type == CharacterModule.CharacterManager.SquadTypes.CARD_K9);
            Choose(OfficerType.TINCAN);
            Served("POST /player/updateOfficer/");
            Assert.Equal("TINCAN", (string)ServerPlayer["officer"]);
            Assert.Equal(OfficerType.TINCAN, ProfileManager.PlayersActiveOfficer);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.ArmyPanel, what: "the army panel");
            Assert.DoesNotContain(PlayerUnitsManager.PlayerBattleDeckUnits, c => c.Type == CharacterModule.CharacterManager.SquadTypes.CARD_K9);
        }

        [Fact]
        public void OfficerChangeWithAnEmptyReplyTakesTheLoadingScreenDown()
        {
            BootUnderKruger(spare: true);
            // Every updateOfficer request gets an empty body back, and the loading screen shown
            // for the change must still come down.
            Harness.Answer("POST", "/player/updateOfficer/{x}", r => { r.Image = System.Array.Empty<byte>(); return null; });   // an empty body
            Choose(OfficerType.TINCAN);
            Served("POST /player/updateOfficer/");
            Until(() => !GUIManager.instance.loadingScreen.activeSelf, what: "the loading screen taken down");
        }

        [Fact]
        public void OfficerChangeIsRefusedWhenNoSpareCardCouldFillTheDeck()
        {
            BootUnderKruger(spare: false);
            Choose(OfficerType.TINCAN);
            Frames(60);
            // The record of served requests is read under its lock; after 60 frames it must hold
            // no officer update.
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /player/updateOfficer/"));
            Assert.Equal(OfficerType.KRUGER, ProfileManager.PlayersActiveOfficer);
            Assert.Equal("KRUGER", (string)ServerPlayer["officer"]);
        }

        [Fact]
        public void OfficerChangeIsRefusedWhenFewerSpareCardsThanFreedSlots()
        {
            Boot(change: p =>
            {
                // The sniper, taken out of the deck, is the only spare card.
                p["officer"] = "TINCAN";   // his two cards in the deck's last unit slots; the sniper the only spare
                var cards = p["_cards"].AsArray();
                cards.Remove(cards.First(c => (string)c["card"] == "CARD_GUNNER_JEEP"));
                cards.First(c => (string)c["card"] == "CARD_SNIPER")["battle_deck_position"] = -1;
                foreach (var (card, slot) in new[] { ("CARD_BIOGRENADIER", 4), ("CARD_BIOFLAMETHROWER", 5) })
                    cards.Add(new JsonObject { ["_id"] = GameServer.Server.NewId(), ["card"] = card, ["level"] = 1, ["amount"] = 1, ["battle_deck_position"] = slot, ["is_new"] = false });
            });
            Until(() => OfficerManager.OfficerStats.Count > 0 && PlayerUnitsManager.playerBattleDeckLoaded, what: "the officers and the deck");
            // Switching to Kruger would free Tincan's two deck places, and the single spare card
            // cannot fill both, so the change is refused.
            Choose(OfficerType.KRUGER);
            Frames(60);
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /player/updateOfficer/"));
            Assert.Equal(OfficerType.TINCAN, ProfileManager.PlayersActiveOfficer);
        }
    }
}
