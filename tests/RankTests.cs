// Jobs of the rank (gaps/jobs.md §13): promotion checked after the profile load (panel, new rank, the keys the
// server paid), the panel's close, demotion and its fail-safe, and the level-up panel.
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RankTests : GameTest
    {
        [Fact]
        public void EnoughMedalsPromoteWithTheRewardAndClosingClearsTheRewardScreen()
        {
            // 300 medals: Veteran I (rank 2), from Recruit I; the ranks between pay 5 + 10 golden keys
            var p = PresetPlayer(p => { p["score"] = 300; p["golden_keys"] = 1; });
            Boot(settle: false);
            Served("GET /player/checkPromotion/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.PromotionDemotionPanel, what: "the promotion panel");
            Assert.Equal(2, ProfileManager.m_CurrentMedalRank);
            Assert.Equal(16, ProfileManager.m_PlayerGoldenKeys);
            Assert.Equal(16, (int)p["golden_keys"]);
            Assert.True((bool)p["isRewardScreenWaiting"]);
            GUIManager.instance.promotionDemotionPanel.GetComponent<RankPromoteDemote>().GoBack();
            Served("GET /player/rewardScreen/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, what: "the main menu");
            Assert.False((bool)p["isRewardScreenWaiting"]);
            Assert.False(ProfileManager.IsResultScreenWaiting);
        }

        [Fact]
        public void TooFewMedalsDemoteOnlyAfterTheFailSafe()
        {
            var p = PresetPlayer(p => { p["score"] = 100; p["currentMedalRank"] = 2; p["lastEarnedMedalRank"] = 2; p["demotionFailSafeCounter"] = 2; });
            Boot(settle: false);
            Served("GET /player/checkDemotion/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.PromotionDemotionPanel, what: "the demotion panel");
            Assert.Equal(1, ProfileManager.m_CurrentMedalRank);
            Assert.Equal(1, (int)p["currentMedalRank"]);
        }

        [Fact]
        public void TooFewMedalsWithinTheFailSafeKeepTheRank()
        {
            var p = PresetPlayer(p => { p["score"] = 100; p["currentMedalRank"] = 2; p["lastEarnedMedalRank"] = 2; p["demotionFailSafeCounter"] = 1; });
            Boot();
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("GET /player/checkDemotion/"));
            Assert.Equal(2, ProfileManager.m_CurrentMedalRank);
            Assert.Equal(2, (int)p["currentMedalRank"]);
        }

        [Fact]
        public void LevelUpPanelShowsTheRankOfThePlayersXpAndLeadsBackToTheMenu()
        {
            Boot(change: p => p["xp"] = 750);   // ranks start at 0, 100, 300, 700, ... xp: rank 4
            GUIManager.instance.ChangeTo(GUIManager.Panel.LevelUpPanel);
            Assert.Equal("4", GUIManager.instance.levelUpPanel.GetComponent<LevelupMenu>().m_LevelLabel.text);
            GUIManager.instance.levelUpPanel.GetComponentInChildren<LevelUpMenuChangeMenuButton>().ChangeMenuButtonClicked();
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
        }
    }
}
