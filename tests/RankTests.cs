// Jobs of the rank: promotion checked after the profile load (panel, new rank, the keys the
// server paid), the panel's close, demotion and its fail-safe, the rank list, and the level-up panel.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests set up the server's player record, boot the client, and then check the same values
    /// both in ProfileManager and in the record the server keeps.
    /// </summary>
    public class RankTests : GameTest
    {
        [Fact]
        public void EnoughMedalsPromoteWithTheRewardAndClosingClearsTheRewardScreen()
        {
            // 300 medals: Veteran I (rank 2), from Recruit I; the ranks between pay 5 + 10 golden keys
            var p = PresetPlayer(p => { p["score"] = 300; p["golden_keys"] = 1; });
            // Booted without settling, so the test can wait for the promotion check request itself
            // instead of finding it already answered.
            Boot(settle: false);
            Served("GET /player/checkPromotion/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.PromotionDemotionPanel, what: "the promotion panel");
            Assert.Equal(2, ProfileManager.m_CurrentMedalRank);
            // The starting 1 key plus 5 and 10 for the two ranks passed gives 16.
            Assert.Equal(16, ProfileManager.m_PlayerGoldenKeys);
            // The server's record holds the same 16, so the reward was paid on the server and not
            // only counted on the client.
            Assert.Equal(16, (int)p["golden_keys"]);
            Assert.True((bool)p["isRewardScreenWaiting"]);
            // Closing the panel is what requests the reward screen, and that request clears the
            // waiting flag on both sides.
            GUIManager.instance.promotionDemotionPanel.GetComponent<RankPromoteDemote>().GoBack();
            Served("GET /player/rewardScreen/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, what: "the main menu");
            Assert.False((bool)p["isRewardScreenWaiting"]);
            Assert.False(ProfileManager.IsResultScreenWaiting);
        }

        [Fact]
        public void TooFewMedalsDemoteOnlyAfterTheFailSafe()
        {
            // 100 medals is below rank 2. A fail-safe counter of 2 lets the demotion happen;
            // compare the counter of 1 in the next test.
            var p = PresetPlayer(p => { p["score"] = 100; p["currentMedalRank"] = 2; p["lastEarnedMedalRank"] = 2; p["demotionFailSafeCounter"] = 2; });
            Boot(settle: false);
            Served("GET /player/checkDemotion/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.PromotionDemotionPanel, what: "the demotion panel");
            Assert.Equal(1, ProfileManager.m_CurrentMedalRank);
            // The demotion is also written to the server's record, not only to the client.
            Assert.Equal(1, (int)p["currentMedalRank"]);
        }

        [Fact]
        public void TooFewMedalsWithinTheFailSafeKeepTheRank()
        {
            // The same medals as the demotion test, but a counter of 1 is still within the
            // fail-safe.
            var p = PresetPlayer(p => { p["score"] = 100; p["currentMedalRank"] = 2; p["lastEarnedMedalRank"] = 2; p["demotionFailSafeCounter"] = 1; });
            Boot();
            // Harness.Served is locked while it is searched, because requests are added to it
            // while the client runs.
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("GET /player/checkDemotion/"));
            Assert.Equal(2, ProfileManager.m_CurrentMedalRank);
            Assert.Equal(2, (int)p["currentMedalRank"]);
        }

        [Fact]
        public void RankShieldOpensTheRanksWithThePlayersOwnMarked()
        {
            Boot(change: p => { p["score"] = 150; p["currentMedalRank"] = 1; p["lastEarnedMedalRank"] = 1; });   // Recruit II
            LobbyMainMenu.instance.insigniaSpriteObject.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(GUIManager.Panel.InsigniaPanel, GUIManager.CurrentPanel);
            // Two frames let the panel fill its rank list before it is read.
            Frames(2);
            var list = GUIManager.instance.insigniaPanel.GetComponent<RankList>();
            Assert.Equal(5, list.Insignias.Count);   // the config's ranks, under their divisions' headings
            // Rank 1 is the second entry, since ranks count from 0, so only that entry shows the
            // player's marker.
            Assert.Equal(new[] { false, true, false, false, false }, list.Insignias.Select(i => i.IsMyRankSprite.activeSelf));
            Assert.Equal(new[] { "MoW/RECRUITCLASS", "MoW/VETERANCLASS", "MoW/ELITECLASS" },
                list.gridContent.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name == "ClassDividerLabel").Select(t => t.text));
            AssertNoException();
        }

        [Fact]
        public void LevelUpPanelShowsTheRankOfThePlayersXpItsUnlockedCardsAndLeadsBackToTheMenu()
        {
            // 350 xp is past 300 but short of 700, which gives rank 3.
            Boot(change: p => p["xp"] = 350);   // ranks start at 0, 100, 300, 700, ... xp: rank 3
            GUIManager.instance.ChangeTo(GUIManager.Panel.LevelUpPanel);
            var menu = GUIManager.instance.levelUpPanel.GetComponent<LevelupMenu>();
            Assert.Equal("3", menu.m_LevelLabel.text);
            // Single also fails the test if more than one bucket, or none, unlocks at rank 3.
            var unlocked = BucketManager.instance.BucketList.Single(b => b.levelRequirement == 3);
            Assert.Equal(unlocked.units.Count + unlocked.commands.Count, menu.m_NewCardsGrid.GetComponentsInChildren<CardCollectionItem>().Length);
            var hq = BuildingModule.BuildingManager.GetBuildingStats("Building_HQ", 2);   // the rank before, and the increase
            // The shown stats are the HQ's at rank 2, read from the building stats, compared as
            // text in the order health then damage.
            Assert.Equal(new[] { hq.MaxHealth.ToString(), hq.Damage.ToString() }, menu.m_StatHolderList.Select(h => h.m_CurrentStat.text));
            GUIManager.instance.levelUpPanel.GetComponentInChildren<LevelUpMenuChangeMenuButton>().ChangeMenuButtonClicked();
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
        }
    }
}
