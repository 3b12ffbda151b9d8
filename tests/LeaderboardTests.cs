// Jobs of the leaderboards: the players' top list with the player's own row, the company tab of
// a player without a company and of a member, and a reply that comes after the window was closed.
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LeaderboardTests : GameTest
    {
        /// <summary>
        /// Switching to the leaderboard panel is what sends GET /toplist/: each test calls Served
        /// for it right after Open, and Served only matches requests after the last one it
        /// returned.
        /// </summary>
        Leaderboard Open()
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.LeaderBoards);
            return GUIManager.instance.leaderboardPanel.GetComponent<Leaderboard>();
        }

        [Fact]
        public void TopListShowsTheBestPlayersAndThePlayersOwnRow()
        {
            Boot(change: p => { p["score"] = 100000000; p["currentMedalRank"] = 4; p["lastEarnedMedalRank"] = 4; });
            var board = Open();
            // Served returns 10 frames after the answer, which may be too soon for the rows, so
            // the next line waits on the loading flag itself.
            Served("GET /toplist/");
            Until(() => !board.IsLoadingToplist, what: "the top list");
            string me = ProfileManager.m_PlayerId;
            Assert.Equal(me, board.GetLeaderboardPlayerAt(0).id);
            Assert.Equal(1, board.GetLeaderboardPlayerAt(0).position);
            Assert.True(board.TopPlayersGrid.transform.childCount > 0);
            // The personal grid holds one row, the player's own, besides the top list.
            Assert.Equal(1, board.PersonalPlayerGrid.transform.childCount);
            Assert.True(board.PersonalPlayerGrid.gameObject.activeSelf);
        }

        [Fact]
        public void CompanyTabWithoutACompanyShowsTheNoCompanyLabel()
        {
            Boot();
            var board = Open();
            Served("GET /toplist/");
            Until(() => !board.IsLoadingToplist, what: "the top list");
            // IsLoadingToplist is already true on return, before any frame is stepped, so the
            // company request starts inside this call.
            board.GetCompaniesList();
            Assert.True(board.IsLoadingToplist);
            Served("GET /clantoplist/");
            Until(() => !board.IsLoadingToplist, what: "the company list");
            // A player without a company has no clan segment in the path: it reads
            // "/clantoplist/25/" plus the player id, while a member's path (see the test below)
            // puts the clan id between them.
            lock (Harness.Served) Assert.EndsWith("/clantoplist/25/" + ProfileManager.m_PlayerId, Harness.Served[^1].Request);
            Assert.False(board.PersonalPlayerGrid.gameObject.activeSelf);
            Assert.True(board.RankedUnlocksLabel.gameObject.activeSelf);
        }

        [Fact]
        public void CompanyTabOfAMemberShowsTheCompanysOwnRow()
        {
            // Set inside the change callback, so the test knows the new clan id once Boot has run.
            string clan = null;
            Boot(change: p =>
            {
                var c = new JsonObject { ["_id"] = clan = GameServer.Server.NewId(), ["name"] = "Rangers", ["xp"] = 0, ["badge"] = "", ["description"] = "",
                    ["type"] = "open", ["score_requirement"] = 0, ["members"] = new JsonArray(), ["_chat"] = new JsonArray(), ["_applications"] = new JsonArray() };
                GameServer.Server.Clans[clan] = c;
                // Harness.Call matches AddMember by its three arguments and invokes it by
                // reflection: clan document, player document, 0.
                Harness.Call(typeof(GameServer.Server), "AddMember", c, p, 0);
            });
            // The board is opened only once the game has read the clan id from the loaded profile.
            Until(() => ProfileManager.m_clanId == clan, what: "the company");
            var board = Open();
            Served("GET /toplist/");
            Until(() => !board.IsLoadingToplist, what: "the top list");
            board.GetCompaniesList();
            Served("GET /clantoplist/25/" + clan + "/" + ProfileManager.m_PlayerId);
            Until(() => !board.IsLoadingToplist, what: "the company list");
            Assert.True(board.PersonalPlayerGrid.gameObject.activeSelf);
            Assert.Equal(1, board.PersonalPlayerGrid.transform.childCount);
            Assert.False(board.RankedUnlocksLabel.gameObject.activeSelf);
            Assert.True(board.isCompanyToplist());
            GameServer.Server.Clans.Remove(clan);
        }

        [Fact]
        public void ReplyAfterTheWindowClosedBuildsNoRows()
        {
            Boot();
            var board = Open();
            // Closes the window before any frame runs, so the reply comes back to a closed board.
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            Served("GET /toplist/");
            // Served steps only until the answer exists plus 10 frames; these 60 frames with 5 ms
            // sleeps give the game time to handle the reply.
            for (int i = 0; i < 60; i++) { System.Threading.Thread.Sleep(5); FrameLoop.Step(); }   // the reply arrives
            Assert.False(board.IsInitialized());
            Assert.Equal(0, board.TopPlayersGrid.transform.childCount);
        }

        [Fact]
        public void ReopeningWhileTheReplyIsPendingBuildsEachRowOnce()
        {
            // A score of 0 is what the label check on the last line relies on.
            Boot(change: p => p["score"] = 0);
            var board = Open();
            // Closing and reopening sends a second GET /toplist/ while the first is still pending.
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            Open();
            Served("GET /toplist/");
            // The second Served call matches the second request, since the first call moved the
            // cursor past the first one; its toplist length is the expected row count.
            int rows = Served("GET /toplist/")["toplist"].AsArray().Count;
            Until(() => !board.IsLoadingToplist, what: "the top list");
            for (int i = 0; i < 60; i++) { System.Threading.Thread.Sleep(5); FrameLoop.Step(); }   // the other reply arrives
            // If both replies built rows, the grid would hold twice the rows.
            Assert.Equal(rows, board.TopPlayersGrid.transform.childCount);
            Assert.Equal(1, board.PersonalPlayerGrid.transform.childCount);
            Assert.Equal("0", board.PersonalPlayerGrid.GetComponentInChildren<LeaderboardItem>().m_ScoreLabel.text.Trim());   // a score of zero reads 0
        }
    }
}
