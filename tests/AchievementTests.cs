// Jobs of the achievements: progress sent to the server opening the reward popup, the popup's
// "seen" call, progress batched while a request is pending, a completed achievement that sends nothing, and the
// list's detail with its steps and show-off.
// The definitions (steps 1, 5, 25) load once a run with the game config; the tests use CLOSE_CALL.
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Id = ProfileManager.ACHIEVEMENT_ID;

namespace Tests
{
    /// <summary>
    /// Each test boots the game through Boot, sometimes with a changed stored player, and then
    /// drives ProfileManager or the achievement panels. It checks the client's state and also the
    /// player record that the server keeps, read through ServerPlayer and the list of served
    /// requests.
    /// </summary>
    public class AchievementTests : GameTest
    {
        /// <summary>
        /// Every test works on this one achievement. The completed-achievement test's profile shows
        /// its three steps reaching 1, 5 and 25.
        /// </summary>
        const Id CloseCall = Id.CLOSE_CALL;

        /// <summary>The achievement as a new player has it: the definitions are statics that keep a former test's progress.</summary>
        static ProfileManager.Achievement Fresh()
        {
            var a = ProfileManager.Instance.GetAchievement(CloseCall);
            a.CurrentStep = 0;
            // Each step's progress and acknowledged flag is reset, as well as CurrentStep. Without
            // this, a single update of 1 would not reliably complete step 0 when an earlier test
            // has already advanced it.
            for (int i = 0; i < a.StepCount; i++) { a.SetStepProgress(i, 0); a.SetIsStepCompleteAckwnoledged(i, false); }
            return a;
        }

        /// <summary>
        /// This is null until the server has stored an entry for CLOSE_CALL, which is why the
        /// batching test checks for null before indexing it.
        /// </summary>
        JsonNode Stored => ServerPlayer["achievements"].AsArray().FirstOrDefault(a => (string)a["achievementId"] == "CLOSE_CALL");

        [Fact]
        public void FirstStepReachedIsStoredAndOpensTheRewardPopup()
        {
            Boot();
            var a = Fresh();
            // One update of 1 meets step 0's target of 1, so the reply completes a step, and that
            // is what opens the popup.
            ProfileManager.Instance.UpdateAchievementProgress(CloseCall, 1f);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.AchievementRewardPanel, what: "the reward popup");
            // After step 0 is reached, currentStep is 1 on both the server and the client. The
            // waiting entry below still names the completed step by its index, 0.
            Assert.Equal(1, (int)Stored["currentStep"]);
            Assert.Equal(1, a.CurrentStep);
            Assert.Contains(ProfileManager.waitingAchievement, w => w.waitingID == CloseCall && w.waitingStep == 0);
        }

        [Fact]
        public void TapToContinueMarksTheStepSeenAndGoesBack()
        {
            Boot();
            Fresh();
            ProfileManager.Instance.UpdateAchievementProgress(CloseCall, 1f);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.AchievementRewardPanel, what: "the reward popup");
            var panel = GUIManager.instance.achievementReceivedPanel.GetComponent<AchievementEarnedPanel>();
            panel.TapToContinueClicked();   // before the popup's animation allows it: ignored
            // The second tap can only count once the popup has set its private _canContinue flag.
            Until(() => Harness.Get<bool>(panel, "_canContinue"), what: "the popup's animation");
            panel.TapToContinueClicked();
            Served("POST /player/achievementSeen/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, what: "the way back");
            // The seen call empties the server's waiting list and flags step 0 as acknowledged in
            // the stored achievement.
            Assert.Empty(ServerPlayer["achievementsWaiting"].AsArray());
            Assert.True((bool)Stored["steps"][0]["hasPlayerAckwnolegde"]);
            // Exactly one achievementSeen request reached the server, so the early tap sent
            // nothing.
            lock (Harness.Served) Assert.Single(Harness.Served, s => s.Request.StartsWith("POST /player/achievementSeen/"));
        }

        [Fact]
        public void ProgressMadeWhileARequestIsPendingIsSentAfterwardsInOne()
        {
            Boot();
            Fresh();
            // The served list is cleared so that the count at the end covers only this test's
            // requests.
            lock (Harness.Served) Harness.Served.Clear();
            // Three updates of 1 in a row. The first is sent on its own. The other two come while
            // its request is pending and go out together afterwards. Step 0 takes 1 of the
            // progress and step 1 takes the remaining 2.
            for (int i = 0; i < 3; i++) ProfileManager.Instance.UpdateAchievementProgress(CloseCall, 1f);
            // The test waits until the server shows step 1 at 2, which means the batched request
            // has been handled.
            Until(() => Stored != null && (int)Stored["steps"][1]["currentProgress"] == 2, what: "the batched progress");
            // Two requests in all: the first update alone, then the two batched updates in one.
            lock (Harness.Served) Assert.Equal(2, Harness.Served.Count(s => s.Request.StartsWith("POST /player/updateAchievement/")));
        }

        [Fact]
        public void CompletedAchievementLoadedWithTheProfileSendsNoProgress()
        {
            // Every step is at its target (1, 5 and 25) and already acknowledged. currentStep 3
            // lies past the last of the three steps.
            Boot(change: p => p["achievements"] = new JsonArray(new JsonObject
            {
                ["achievementId"] = "CLOSE_CALL", ["currentStep"] = 3,
                ["steps"] = new JsonArray(new[] { 1, 5, 25 }.Select(n => (JsonNode)new JsonObject { ["currentProgress"] = n, ["hasPlayerAckwnolegde"] = true }).ToArray()),
            }));
            Assert.True(ProfileManager.Instance.GetAchievement(CloseCall).IsCompleted());
            lock (Harness.Served) Harness.Served.Clear();
            ProfileManager.Instance.UpdateAchievementProgress(CloseCall, 1f);
            // There is no event to wait for here. Thirty frames with short sleeps give any
            // progress request time to go out before the check.
            for (int i = 0; i < 30; i++) { System.Threading.Thread.Sleep(5); FrameLoop.Step(); }
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /player/updateAchievement/"));
        }

        [Fact]
        public void ListItemOpensTheDetailWhoseCompletedStepIsShownOff()
        {
            Boot(change: p =>   // CLOSE_CALL: bronze won, silver at 2 of 5
            {
                p["achievements"] = new JsonArray(new JsonObject
                {
                    ["achievementId"] = "CLOSE_CALL", ["currentStep"] = 1,
                    ["steps"] = new JsonArray(new[] { 1, 2, 0 }.Select(n => (JsonNode)new JsonObject { ["currentProgress"] = n, ["hasPlayerAckwnolegde"] = n == 1 }).ToArray()),
                });
                // The show-off starts as "NONE", so the change made below is visible on the
                // server.
                p["showOffAchievement"] = new JsonObject { ["achievementId"] = "NONE", ["achievementStep"] = 0 };
            });
            LobbyMainMenu.instance.AchievementsMenuButton.onClick.Invoke();
            Assert.Equal(GUIManager.Panel.AchievementListPanel, GUIManager.CurrentPanel);
            // Clicking the list item for CLOSE_CALL opens its detail panel.
            Object.FindObjectsOfType<AchievementListItem>().First(i => i._ach.ID == CloseCall).OnClick();
            var detail = Object.FindObjectOfType<AchievementInfo>();
            Frames(2);
            Assert.Equal("2/5", detail.progressBarLabel.text);   // opens on the current step
            // The silver step being shown is not complete, so the show-off button stays disabled.
            Assert.False(detail.setShowOffAchievement.interactable);
            // This moves the detail back to bronze, which is complete, so the button becomes
            // usable.
            detail.PreviousStepClick();
            Assert.True(detail.setShowOffAchievement.interactable);
            detail.SetShowOffAchievement();
            Served("POST /player/setShowOffAchievement/");
            Assert.Equal("CLOSE_CALL", (string)ServerPlayer["showOffAchievement"]["achievementId"]);
            // The show-off stores the step that was displayed, index 0, not the achievement's
            // currentStep.
            Assert.Equal(0, (int)ServerPlayer["showOffAchievement"]["achievementStep"]);
            Assert.Equal(CloseCall, ProfileManager.ShowOffAchievement.ID);
            AssertNoException();
        }

        [Fact]
        public void ShowOffOfTheShownOffAchievementSwitchesToTheDisplayedStep()
        {
            Boot(change: p =>   // CLOSE_CALL: bronze and silver won, bronze shown off
            {
                p["achievements"] = new JsonArray(new JsonObject
                {
                    ["achievementId"] = "CLOSE_CALL", ["currentStep"] = 2,
                    ["steps"] = new JsonArray(new[] { 1, 5, 0 }.Select(n => (JsonNode)new JsonObject { ["currentProgress"] = n, ["hasPlayerAckwnolegde"] = n > 0 }).ToArray()),
                });
                // CLOSE_CALL is already shown off, at bronze (step 0).
                p["showOffAchievement"] = new JsonObject { ["achievementId"] = "CLOSE_CALL", ["achievementStep"] = 0 };
            });
            LobbyMainMenu.instance.AchievementsMenuButton.onClick.Invoke();
            Object.FindObjectsOfType<AchievementListItem>().First(i => i._ach.ID == CloseCall).OnClick();
            var detail = Object.FindObjectOfType<AchievementInfo>();
            Frames(2);
            detail.PreviousStepClick();   // silver
            Assert.True(detail.setShowOffAchievement.interactable);
            detail.SetShowOffAchievement();
            Served("POST /player/setShowOffAchievement/");
            Assert.Equal("CLOSE_CALL", (string)ServerPlayer["showOffAchievement"]["achievementId"]);
            // The achievement id stays the same and only the step changes, to silver's index 1.
            Assert.Equal(1, (int)ServerPlayer["showOffAchievement"]["achievementStep"]);
        }
    }
}
