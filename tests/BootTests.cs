// Jobs of the app start: version check, profile load, ban screen, token renewal, static data,
// and the request body cipher every server call rests on.
using System.Text.Json.Nodes;
using CharacterModule;
using CommandModule;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test boots the game against the test server and drives the client through its own
    /// managers and panels. It then checks both sides: client statics such as
    /// ProfileManager.m_PlayerId, and the server's stored player JSON that ServerPlayer exposes.
    /// Boot seeds the player, either with tutorialDone or with a change delegate that edits the
    /// player's JSON. Until waits for a client condition and names what it waits for, while Frames
    /// only lets a fixed number of frames pass.
    /// </summary>
    public class BootTests : GameTest
    {
        [Fact]
        public void NewPlayerIsCreatedSavedAndSentToTheTutorial()
        {
            // With tutorialDone false the client starts as a new player, so the id and token it
            // holds must be the ones the server just stored for that player.
            Boot(tutorialDone: false);
            Assert.Equal((string)ServerPlayer["playerId"], ProfileManager.m_PlayerId);
            Assert.Equal((string)ServerPlayer["token"], ProfileManager.m_ServerToken);
            // The unnamed player's save arrives asynchronously, so the server-side name is polled
            // rather than asserted right after Boot.
            Until(() => (string)ServerPlayer["name"] == SystemInfo.deviceName, what: "the save of the unnamed player");
            Assert.True(TutorialManager.Instance.IsInFTUETutorial());
        }

        [Fact]
        public void VersionBelowTheServersLowestShowsTheUpdateDialogAndHoldsTheProfileLoad()
        {
            System.Environment.SetEnvironmentVariable("APP_VERSION", "0.9");   // the server's config accepts 1.0 on
            try
            {
                // Started directly rather than through Boot, so the test can watch a start that is
                // expected never to reach the profile load.
                Start.Program.Boot();
                Until(() => GUIManager.instance != null && GUIManager.instance.serverMessageDialog.activeSelf, what: "the update dialog");
                // The 300 extra frames give a held profile load time to happen anyway; Loaded must
                // stay false and the server must hold no player.
                Frames(300);
                Assert.False(Loaded);
                Assert.Null(ServerPlayer);
            }
            finally { System.Environment.SetEnvironmentVariable("APP_VERSION", null); }
        }

        [Fact]
        public void BannedPlayerSeesTheBanScreen()
        {
            // The seeded ban ends at 2030-01-02 UTC, which the screen is expected to render day
            // first: 2030-01-02 becomes "02/01/2030".
            Boot(change: p => p["_ban"] = new JsonObject { ["endOfBan"] = "2030-01-02T00:00:00Z", ["reason"] = "cheating", ["detail"] = "" });
            Until(() => GUIManager.instance.bannedScreen.activeSelf, what: "the ban screen");
            var screen = GUIManager.instance.bannedScreen.GetComponent<BannedScreenScript>();
            Assert.Contains("02/01/2030", screen.bannedUntilLabel.text);
            Assert.Contains("cheating", screen.bannedReasonLabel.text);
        }

        [Fact]
        public void ResumeRenewsTheToken()
        {
            Boot();
            string old = ProfileManager.m_ServerToken;
            // A pause followed by a resume makes the client renew its token; the new token must
            // differ from the old one and match the server's record.
            FrameLoop.Pause(true);
            FrameLoop.Pause(false);
            Until(() => ProfileManager.m_ServerToken != old, what: "the new token");
            Assert.Equal((string)ServerPlayer["token"], ProfileManager.m_ServerToken);
        }

        [Fact]
        public void LanguageChangeRestartsIntoTheSamePlayer()
        {
            Boot();
            var before = ProfileManager.Instance;
            GUIManager.instance.mainMenuPanel.GetComponentInChildren<SettingsPanel>(true).SelectLanguage("de");
            // A destroyed Unity object compares equal to null, so before == null shows that the
            // old ProfileManager went away in the restart.
            Until(() => before == null && Loaded, 3000, "the profile load after the restart");
            Assert.Equal((string)ServerPlayer["playerId"], ProfileManager.m_PlayerId);
            Assert.Equal(I2.Loc.LocalizationManager.GetSupportedLanguage("de"), I2.Loc.LocalizationManager.CurrentLanguage);
        }

        [Fact]
        public void RefusedTokenRenewalShowsTheNetworkError()
        {
            Boot();
            // The dialog is checked hidden first, so that its later activation can only come from
            // the refused renewal.
            Assert.False(GUIManager.instance.dialog.gameObject.activeSelf);
            // Status 498 is set for every renew_token request; the resume that follows sends one.
            Harness.Answer("GET", "/player/renew_token/{x}", r => { r.Status = 498; return null; });
            FrameLoop.Pause(false);
            Until(() => GUIManager.instance.dialog.gameObject.activeSelf, what: "the network error dialog");
        }

        [Fact]
        public void StaticDataLoadsFromTheServer()
        {
            // The static stat caches outlive earlier tests, so they are emptied here; this way the
            // counts checked after Boot come from this load.
            CommandManager._commandStats.Clear();
            Officer.OfficerManager.OfficerStats.Clear();
            Boot();
            Until(() => CharacterManager.characterStatsLoaded && CommandManager.commandStatsLoaded
                && SkillManager.skillStatsLoaded, what: "the stats");
            Until(() => Officer.OfficerManager.OfficerStats.Count > 0, what: "the officer stats");
            // The client's command stats must hold as many entries as the server's CommandStats
            // array.
            Assert.Equal(((JsonArray)Harness.Call(typeof(GameServer.Server), "CommandStats")).Count, CommandManager._commandStats.Count);
            Assert.NotEmpty(CharacterManager._characterStats);
            Assert.True(ConfigData.ConfigsLoaded());
        }

        [Fact]
        public void RequestBodyAndReplyCrossTheCipherBothWays()
        {
            Boot();
            // The name mixes accented Latin, a symbol and CJK characters, so the body and reply
            // must carry multi-byte UTF-8 through the cipher both ways.
            string id = ProfileManager.m_PlayerId, name = "Zoë ✓ 名前", reply = null;
            var body = new JSONObject("{\"bundle\":{\"name\":\"" + name + "\"}}");
            NetworkRequestManager.Instance.Request("/player/update/" + id, body, null, s => reply = s);
            Until(() => reply != null, what: "the reply");
            Assert.Equal(name, (string)ServerPlayer["name"]);
            // The callback receives the decrypted reply text, which must parse as JSON with msg
            // "updated".
            Assert.Equal("updated", (string)JsonNode.Parse(reply)["msg"]);
        }
    }
}
