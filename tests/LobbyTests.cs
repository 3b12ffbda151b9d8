// Jobs of the main menu and navigation: the main-menu sequence after the profile load,
// panel switching through the bottom menu, the deck guard that keeps a short deck in the army panel, and the
// error panel's text and way back.
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LobbyTests : GameTest
    {
        static void Click(GUIManager.Panel panel) =>
            Object.FindObjectsOfType<BottomMenuItem>().First(b => b.m_MenuPanel == panel).OnClick();

        [Fact]
        public void MainMenuSequenceEndsWithTodaysDailyOperations()
        {
            Boot(settle: false);
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
            Served("GET /player/checkLiveOps/");
            var answer = Served("GET /player/checkDailyOperations/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.DailyOperationDaily, what: "the daily operations panel (a new day)");
            var ids = answer["operationData"]["operations"].AsArray().Select(o => (int)o["operationId"]);
            Assert.Equal(ids, ProfileManager.dailyOperations.operations.Select(o => o.id));
        }

        [Fact]
        public void BottomMenuSwitchesPanels()
        {
            Boot();
            Click(GUIManager.Panel.ShopPanel);
            Assert.Equal(GUIManager.Panel.ShopPanel, GUIManager.CurrentPanel);
            Assert.True(GUIManager.instance.shopPanel.activeSelf);
            Click(GUIManager.Panel.MainMenu);
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
            Assert.True(GUIManager.instance.mainMenuPanel.activeSelf);
            Assert.False(GUIManager.instance.shopPanel.activeSelf);
        }

        [Fact]
        public void ShortDeckKeepsThePlayerOutOfOtherPanels()
        {
            // the last starting card out: 2 commands, under the 3 the config asks for
            Boot(change: p => p["_cards"].AsArray().RemoveAt(p["_cards"].AsArray().Count - 1));
            Click(GUIManager.Panel.ShopPanel);
            Assert.Equal(GUIManager.Panel.ErrorPanel, GUIManager.CurrentPanel);
            Assert.False(GUIManager.instance.shopPanel.activeSelf);
            Click(GUIManager.Panel.ArmyPanel);   // the army panel opens; from it, Army again shows the error twice
            Click(GUIManager.Panel.ArmyPanel);
            Click(GUIManager.Panel.ArmyPanel);
            Assert.Equal(GUIManager.Panel.ErrorPanel, GUIManager.CurrentPanel);
            GUIManager.instance._errorPanel.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();   // its back button
            Assert.Equal(GUIManager.Panel.ArmyPanel, GUIManager.CurrentPanel);
        }

        [Fact]
        public void ErrorPanelShowsTextSetBeforeItOpensAndLeadsBack()
        {
            Boot(change: p => p["_cards"].AsArray().Add(new JsonObject { ["_id"] = GameServer.Server.NewId(), ["card"] = "CARD_FIRETEAM", ["level"] = 1,
                ["amount"] = 1, ["battle_deck_position"] = -1, ["is_new"] = false }));   // a second card of a deck card's type
            Click(GUIManager.Panel.ArmyPanel);
            Frames(2);
            var slots = Object.FindObjectsOfType<CardSelectionSlot>().Where(s => s.CurrentCardId != null).ToList();
            Object.FindObjectsOfType<CardCollectionItem>().First(i => !i.IsOnSlot && i.CurrentPlayerCard != null
                && i.CurrentPlayerCard.Type == CharacterModule.CharacterManager.SquadTypes.CARD_FIRETEAM).OnSelected();   // that card: selected,
            CardCollectionSelectedItem.CurrentActiveSelectItem.OnUse();   // to be used...
            slots[1].SetSlotCard();   // ...in a slot: a second card of its type (the label is set before the panel shows)
            Assert.Equal(GUIManager.Panel.ErrorPanel, GUIManager.CurrentPanel);
            Assert.StartsWith("Sorry you cant have 2 units", GUIManager.instance._errorPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            GUIManager.instance._errorPanel.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();   // its back button
            Assert.Equal(GUIManager.Panel.ArmyPanel, GUIManager.CurrentPanel);
            AssertNoException();
        }
    }
}
