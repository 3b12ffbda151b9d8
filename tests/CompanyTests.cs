// Jobs of the company (gaps/jobs.md §8): create (and the refusal of an empty name), load at start and settings,
// search / join / leave, apply to a closed company, chat, and a leader's promote and kick.
using System.Linq;
using System.Text.Json.Nodes;
using CompanyModule;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CompanyTests : GameTest
    {
        /// <summary>What the player does in the create panel: picks a badge, types the name, leaves the field.</summary>
        static CreateCompanyPanel FillIn(string name)
        {
            var panel = GUIManager.instance._companyCreatePanel.GetComponent<CreateCompanyPanel>();
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyCreatePanel);
            Frames(2);
            panel.GetComponentInChildren<SelectCompanyBadge>().Clicked();
            Frames(2);
            Object.FindObjectsOfType<BadgeListItem>().First().Clicked();
            panel.EnableBlockname();
            panel.CompanyName.text = panel._companyNameTarget.text = name;
            panel.OnNameChange();
            panel.DisableBlockname();
            return panel;
        }

        /// <summary>Searches the company by id and taps its result row's info button.</summary>
        static void SearchAndOpen(string id)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
            GUIManager.instance._companySearchPanel.GetComponent<CompanySearchPanel>().OnCompanySearchClicked(id);
            Served("POST /clan/search/");
            Until(() => CompanyManager._companySearchResult.Any(c => c._id == id), what: "the search result");
            Until(() => Object.FindObjectsOfType<CompanySearchItem>().Any(r => r._infoButton._company?._id == id), what: "the result row");
            Object.FindObjectsOfType<CompanySearchItem>().First(r => r._infoButton._company._id == id)._infoButton.Clicked();
        }

        /// <summary>A company led by "Sarge"; with `rank` the booting player is in it too, at that rank.</summary>
        static string PresetCompany(JsonObject p = null, int rank = -1, string type = "OPEN")
        {
            string id = GameServer.Server.NewId();
            var members = new JsonArray(new JsonObject { ["player_id"] = "leader", ["name"] = "Sarge", ["rank"] = rank == 0 ? 2 : 0, ["donatedAmount"] = 0 });
            if (rank >= 0)
            {
                members.Add(new JsonObject { ["player_id"] = (string)p["playerId"], ["name"] = "Tester", ["rank"] = rank, ["donatedAmount"] = 0 });
                p["clan"] = id;
            }
            GameServer.Server.Clans[id] = new JsonObject
            {
                ["_id"] = id, ["name"] = "Open Ranks", ["type"] = type, ["badge"] = "badge_2", ["description"] = "", ["score_requirement"] = 0, ["xp"] = 0,
                ["members"] = members, ["_chat"] = new JsonArray(), ["_applications"] = new JsonArray(),
            };
            return id;
        }

        [Fact]
        public void CreatingACompanyTakesItsPriceAndMakesThePlayerItsLeader()
        {
            Boot(change: p => p["gold"] = 1500);
            FillIn("Iron Wolves").OnCreateClicked();
            var clan = Served("POST /clan/create/")["clan"];
            Assert.Equal("Iron Wolves", (string)clan["name"]);
            Until(() => ProfileManager.m_clanId == (string)clan["_id"], what: "the new company on the client");
            Assert.Equal(0, (int)GameServer.Server.Clan(ProfileManager.m_clanId)["members"][0]["rank"]);
            Assert.Equal(500, (int)ServerPlayer["gold"]);
            Assert.Equal(500, ProfileManager.m_PlayerGold);
            Assert.Equal(GUIManager.Panel.CompanyChatPanel, GUIManager.CurrentPanel);
        }

        [Fact]
        public void CompanyWithAnEmptyNameIsNotCreated()
        {
            Boot(change: p => p["gold"] = 1500);
            var panel = FillIn("   ");
            Assert.False(panel._createButton.GetComponent<UnityEngine.UI.Button>().interactable);
            panel.OnCreateClicked();
            Frames(60);
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /clan/create/"));
            Assert.Equal(1500, ProfileManager.m_PlayerGold);
            Assert.True(string.IsNullOrEmpty(ProfileManager.m_clanId));
        }

        [Fact]
        public void PlayerFindsJoinsAndLeavesAnOpenCompany()
        {
            string id = PresetCompany();
            Boot();
            var info = GUIManager.instance._companyInfoPanel.GetComponent<CompanyInfoPanel>();
            SearchAndOpen(id);
            info.OnJoinClicked();
            Served("POST /clan/join/");
            Until(() => ProfileManager.m_clanId == id, what: "the joined company");
            Served("GET /clan/");   // the chat's join event reloads the company: let it land before leaving
            Assert.Equal(id, ProfileManager.m_clanId);
            Assert.Equal(id, (string)ServerPlayer["clan"]);
            Assert.Equal(GUIManager.Panel.CompanyChatPanel, GUIManager.CurrentPanel);

            info.OnLeaveClicked();
            Served("POST /clan/member/leave/");
            Until(() => string.IsNullOrEmpty(ProfileManager.m_clanId), what: "leaving");
            Assert.True(string.IsNullOrEmpty(ProfileManager.m_clanId));
            Assert.Equal("", (string)ServerPlayer["clan"]);
            Assert.Equal(GUIManager.Panel.CompanyCreatePanel, GUIManager.CurrentPanel);
        }

        [Fact]
        public void ChatMessageIsSentToTheCompanyAndShown()
        {
            string id = null;
            Boot(change: p => id = PresetCompany(p, rank: 2));
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            var chat = GUIManager.instance._companyChatPanel.GetComponent<ChatModule.ChatView>();
            Served("POST /clanchat/message/get/");
            chat.ChatInput._chatInputField.text = "Hold the line";
            chat.OnSubmit();
            Served("POST /clanchat/message/send/");
            Assert.Equal("Hold the line", (string)GameServer.Server.Clan(id)["_chat"].AsArray().Last()["message"]["msg"]);
            var items = Harness.Get<System.Collections.Generic.List<ChatItem>>(chat, "ChatItemList");
            Until(() => items.Any(i => i.messageLabel.text.Contains("Hold the line")), what: "the message in the chat");
        }

        [Fact]
        public void OwnCompanyLoadsAtStartAndItsLeaderUpdatesItsSettings()
        {
            string id = null;
            Boot(change: p => id = PresetCompany(p, rank: 0));
            Until(() => CompanyManager._myCompany._id == id, what: "the own company");
            var panel = FillIn("Iron Wolves");
            panel.OnUpdateClicked();
            Served("POST /clan/update/");
            Assert.Equal("Iron Wolves", (string)GameServer.Server.Clan(id)["name"]);
            Until(() => CompanyManager._myCompany._name == "Iron Wolves", what: "the renamed company");
        }

        [Fact]
        public void LeaderPromotesAndKicksAMember()
        {
            string id = null;
            Boot(change: p => id = PresetCompany(p, rank: 0));
            Until(() => CompanyManager._myCompany._id == id, what: "the own company");
            var info = GUIManager.instance._companyInfoPanel.GetComponent<CompanyInfoPanel>();
            new GameObject("Info").AddComponent<CheckCompanyInfoButton>().Clicked();   // the own company's info button
            void Act(CompanyMemberInteractionButton.ActionType action)
            {
                var row = Harness.Get<System.Collections.Generic.List<VisualMemberInfoItem>>(info, "_visualItems").First(r => r._member._name == "Sarge");
                row.Clicked();
                row._actions._buttons.First(b => b._action == action).Clicked();
            }
            Act(CompanyMemberInteractionButton.ActionType.PROMOTE);
            Served("POST /clan/member/update/role/");
            Assert.Equal(1, (int)GameServer.Server.Clan(id)["members"].AsArray().First(m => (string)m["name"] == "Sarge")["rank"]);
            Until(() => Harness.Get<Company>(info, "_company")._members.First(m => m._name == "Sarge")._rank == 1, what: "the promoted member on the panel");
            Act(CompanyMemberInteractionButton.ActionType.KICK);
            Served("POST /clan/member/kick/");
            Assert.Single(GameServer.Server.Clan(id)["members"].AsArray());
            Until(() => Harness.Get<Company>(info, "_company")._members.Count == 1, what: "the panel without the kicked member");
        }

        [Fact]
        public void JoiningAClosedCompanySendsAnApplication()
        {
            string id = PresetCompany(type: "CLOSED");
            Boot();
            var info = GUIManager.instance._companyInfoPanel.GetComponent<CompanyInfoPanel>();
            SearchAndOpen(id);
            info.OnJoinClicked();
            Served("POST /clan/member/apply/request/");
            Assert.Contains((string)ServerPlayer["playerId"], GameServer.Server.Clan(id)["_applications"].AsArray().Select(a => (string)a));
            Assert.Single(GameServer.Server.Clan(id)["members"].AsArray());
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.CompanySearchPanel, what: "the search panel");
            Assert.True(string.IsNullOrEmpty(ProfileManager.m_clanId));
        }
    }
}
