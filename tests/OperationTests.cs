// Jobs of the daily operations: progress counted for the operations of the matching requirement,
// a finished operation's panel and its claim, a claim the server refuses, and the two swaps a day.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test boots with a known daily draw written to the stored player, then checks both the
    /// game's copy and the server's document (Stored) after each request.
    /// </summary>
    public class OperationTests : GameTest
    {
        /// <summary>Boots with today's operations already drawn on the server: Victor (win 3, 100 gold), Veteran (play 5), Support (use 5).</summary>
        void BootWithOperations(int victorProgress = 0)
        {
            // settle is false, so Boot returns right after the profile load and this method waits
            // for the daily-operations fetch itself.
            Boot(settle: false, change: p => p["_daily"] = new JsonObject
            {
                ["day"] = DateTime.UtcNow.ToString("yyyy-MM-dd"), ["operations_refreshed"] = 0, ["next"] = DateTime.UtcNow.Date.AddDays(1).ToString("o"),
                ["operations"] = new JsonArray(new[] { (1, victorProgress), (4, 0), (3, 0) }
                    .Select(o => (JsonNode)new JsonObject { ["operationId"] = o.Item1, ["progress"] = o.Item2, ["claimed"] = 0 }).ToArray()),
            });
            Served("GET /player/checkDailyOperations/");
            // Both conditions are needed: the loading flag alone could clear before the three
            // operations are in place.
            Until(() => !ProfileManager.Instance.isLoadingDailyOperations && ProfileManager.GetDailyOperations().Length == 3, what: "the operations");
        }

        /// <summary>
        /// Looks an operation up by id, not by slot; First throws if no operation has that id.
        /// </summary>
        JsonNode Stored(int id) => ServerPlayer["_daily"]["operations"].AsArray().First(o => (int)o["operationId"] == id);

        [Fact]
        public void ProgressCountsForTheOperationsOfThatRequirementOnly()
        {
            BootWithOperations();
            // PLAY_BATTLE advances only Veteran (id 4), which sits in slot 1, so the client list
            // reads {0, 1, 0}.
            ProfileManager.Instance.UpdateDailyOperations(RequirementType.PLAY_BATTLE, new JSONObject());
            Served("POST /player/updateDailyOperation/");
            Assert.Equal(1, (int)Stored(4)["progress"]);
            Assert.Equal(0, (int)Stored(1)["progress"]);
            Assert.Equal(new[] { 0, 1, 0 }, ProfileManager.GetDailyOperations().Select(o => o.progress));
        }

        [Fact]
        public void FinishedOperationShowsItsPanelAndTheClaimPaysTheReward()
        {
            // A progress of 3 meets Victor's 3 wins, so the game opens the completed panel without
            // help.
            BootWithOperations(victorProgress: 3);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.DailyOperationCompleted, what: "the completed panel");
            // Gold is read before the claim; the checks below expect Victor's 100 gold to be added
            // on both the client and the server.
            int gold = ProfileManager.m_PlayerGold;
            GUIManager.instance.dailyOperationCompleted.GetComponent<DailyOperationCompleted>().TapToContinueClicked();
            Assert.True((bool)Served("POST /player/completeDailyOperation/")["didComplete"]);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, what: "the main menu");
            Assert.Equal(gold + 100, ProfileManager.m_PlayerGold);
            Assert.Equal(gold + 100, (int)ServerPlayer["gold"]);
            Assert.Equal(1, (int)Stored(1)["claimed"]);
        }

        [Fact]
        public void ClaimOfAnUnfinishedOperationIsRefusedAndPaysNothing()
        {
            BootWithOperations();
            int gold = ProfileManager.m_PlayerGold;
            var panel = GUIManager.instance.dailyOperationCompleted.GetComponent<DailyOperationCompleted>();
            // The game would not show this panel for Victor at progress 0, so the test sets it up
            // and opens it directly.
            panel.SetCompletedOperation(ProfileManager.GetDailyOperations()[0]);
            GUIManager.instance.ChangeTo(GUIManager.Panel.DailyOperationCompleted);
            panel.TapToContinueClicked();
            Assert.False((bool)Served("POST /player/completeDailyOperation/")["didComplete"]);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, what: "the main menu");
            Assert.Equal(gold, ProfileManager.m_PlayerGold);
            Assert.Equal(gold, (int)ServerPlayer["gold"]);
        }

        [Fact]
        public void TwoSwapsADayReplaceTheOperationThenTheSwapButtonsHide()
        {
            BootWithOperations();
            var list = GUIManager.instance.OperationsPanel.GetComponent<DailyOperationList>();
            GUIManager.instance.ChangeTo(GUIManager.Panel.DailyOperationDaily);
            // Slots 0 and 1 are swapped in turn; each swap goes through the confirmation dialog
            // and waits for the server's new operation.
            for (int slot = 0; slot < 2; slot++)
            {
                int old = ProfileManager.GetDailyOperations()[slot].id;
                list.operationItems[slot].ActivateConfirmationScreen();
                Assert.True(GUIManager.instance.SwapConfirmationDialog.activeSelf);
                GUIManager.instance.SwapConfirmationDialog.GetComponent<SwapMissionConfirmation>().ConfirmClicked();
                Assert.NotNull(Served("POST /player/swapDailyOperation/")["operationData"]);
                Until(() => ProfileManager.GetDailyOperations()[slot].id != old, what: "the new operation");
                // The server's slot order matches the client's, so the new id must appear at the
                // same index in both.
                Assert.Equal(ProfileManager.GetDailyOperations()[slot].id, (int)ServerPlayer["_daily"]["operations"][slot]["operationId"]);
            }
            // After two swaps the counter reads 2, which is the daily limit at which every swap
            // button is hidden.
            Assert.Equal(2, ProfileManager.Instance.GetDailyOperationsRefreshCounter());
            Assert.All(list.operationItems, i => Assert.False(i.discardMissionButton.gameObject.activeSelf));
        }
    }
}
