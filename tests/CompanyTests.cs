// Jobs of the company: create (and the refusal of an empty name), load at start and settings,
// search / join / leave, apply to a closed company, chat, a leader's promote and kick from the own company's info tab,
// donations given and claimed, and a friendly challenge posted and accepted; all through the lobby's own objects.
using System.Linq;
using System.Text.Json.Nodes;
using CompanyModule;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test boots the lobby with Boot, drives its panels and buttons directly, waits with
    /// Until or Served for the in-process GameServer.Server to answer, and then checks both the
    /// server's JSON and the client's managers.
    /// </summary>
    public class CompanyTests : GameTest
    {
        /// <summary>What the player does in the create panel's name field: taps it, types the name, leaves it.</summary>
        static CreateCompanyPanel FillIn(string name)
        {
            // The panel is fetched before ChangeTo shows it. The two Frames calls let the panel
            // and the badge list become active before their buttons are clicked.
            var panel = GUIManager.instance._companyCreatePanel.GetComponent<CreateCompanyPanel>();
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyCreatePanel);
            Frames(2);
            // Opening the badge picker and taking the first listed badge fills the badge choice.
            // After that, the create button's interactable state in the tests depends on the typed
            // name.
            panel.GetComponentInChildren<SelectCompanyBadge>().Clicked();
            Frames(2);
            Object.FindObjectsOfType<BadgeListItem>().First().Clicked();
            // EnableBlockname and DisableBlockname bracket the text change, as the field's focus
            // would. The create button's interactable state is read only after the second call.
            panel.EnableBlockname();
            panel.CompanyName.text = name;
            panel.DisableBlockname();
            return panel;
        }

        /// <summary>Types the company's id into the search field, presses search and taps its result row's info button.</summary>
        static void SearchAndOpen(string id)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
            // The id is typed with a space appended. The search result and the row checked below
            // must still match the exact id.
            GUIManager.instance._companySearchPanel.GetComponentInChildren<TMPro.TMP_InputField>().text = id + " ";
            GUIManager.instance._companySearchPanel.GetComponentInChildren<SearchCompanyButton>().Clicked();
            // Served waits until the harness has answered the named request and returns its JSON;
            // later tests index into it.
            Served("POST /clan/search/");
            // There are two waits: first for the manager's result list, then for a visible row.
            // The row's info button can exist before its company is set, hence the
            // null-conditional.
            Until(() => CompanyManager._companySearchResult.Any(c => c._id == id), what: "the search result");
            Until(() => Object.FindObjectsOfType<CompanySearchItem>().Any(r => r._infoButton._company?._id == id), what: "the result row");
            Object.FindObjectsOfType<CompanySearchItem>().First(r => r._infoButton._company._id == id)._infoButton.Clicked();
        }

        /// <summary>A company led by "Sarge"; with `rank` the booting player is in it too, at that rank.</summary>
        static string PresetCompany(JsonObject p = null, int rank = -1, string type = "OPEN")
        {
            // Sarge, with player_id "leader", is always the first member. Donation requests and
            // rows in the other tests find him by that id or name.
            string id = GameServer.Server.NewId();
            // Sarge gets rank 2 when the booting player is made rank 0, and rank 0 otherwise, so
            // only one of the two starts at rank 0. For example, rank: 0 gives Sarge 2 and the
            // player 0; a later promotion moves Sarge to 1.
            var members = new JsonArray(new JsonObject { ["player_id"] = "leader", ["name"] = "Sarge", ["rank"] = rank == 0 ? 2 : 0, ["donatedAmount"] = 0 });
            // With the default rank of -1, no player is added and p may be null. Otherwise the
            // player joins at that rank, and p's clan field points at the company so the client
            // boots inside it.
            if (rank >= 0)
            {
                members.Add(new JsonObject { ["player_id"] = (string)p["playerId"], ["name"] = "Tester", ["rank"] = rank, ["donatedAmount"] = 0 });
                p["clan"] = id;
            }
            // The company is written straight into the server's Clans table. Its empty _chat and
            // _applications arrays are what later chat, donation and application checks append to
            // or read.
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
            // With 1500 gold, the creation price comes out of the gold asserted below: 1500 minus
            // the price leaves the 500 checked on both the server and the client.
            Boot(change: p => p["gold"] = 1500);
            var panel = FillIn("Iron Wolves");
            Assert.True(panel._createButton.GetComponent<UnityEngine.UI.Button>().interactable);
            string medals = panel._medalsRequired.text;
            // One step on the type picker turns the default OPEN into CLOSED, as the server's type
            // asserts below. The medal picker's step must change the shown requirement.
            panel.GetComponentInChildren<ChangeCompanyType>().Next();   // the type and medal pickers: a closed company, more medals
            panel.GetComponentInChildren<IncreaseRequiredMedals>().Next();
            Assert.NotEqual(medals, panel._medalsRequired.text);
            panel.OnCreateClicked();
            var clan = Served("POST /clan/create/")["clan"];
            Assert.Equal("Iron Wolves", (string)clan["name"]);
            Assert.Equal("CLOSED", (string)clan["type"]);
            // The server stores the requirement that the medal label showed when create was
            // pressed.
            Assert.Equal(panel._medalsRequired.text, ((int)clan["score_requirement"]).ToString());
            // The client learns the new id only after the create answer is handled, so the test
            // polls for it.
            Until(() => ProfileManager.m_clanId == (string)clan["_id"], what: "the new company on the client");
            // The creator is the company's first member and holds rank 0.
            Assert.Equal(0, (int)GameServer.Server.Clan(ProfileManager.m_clanId)["members"][0]["rank"]);
            Assert.Equal(500, (int)ServerPlayer["gold"]);
            Assert.Equal(500, ProfileManager.m_PlayerGold);
            Assert.Equal(GUIManager.Panel.CompanyChatPanel, GUIManager.CurrentPanel);
            AssertNoException();
        }

        [Fact]
        public void CompanyWithAnEmptyNameIsNotCreated()
        {
            Boot(change: p => p["gold"] = 1500);
            // A name of only spaces counts as empty: the create button stays disabled even with a
            // badge picked.
            var panel = FillIn("   ");
            Assert.False(panel._createButton.GetComponent<UnityEngine.UI.Button>().interactable);
            // Create is clicked anyway. Over the next 60 frames no create request may reach the
            // server, and the gold and company id stay as they were.
            panel.OnCreateClicked();
            Frames(60);
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /clan/create/"));
            Assert.Equal(1500, ProfileManager.m_PlayerGold);
            Assert.True(string.IsNullOrEmpty(ProfileManager.m_clanId));
        }

        [Fact]
        public void PlayerFindsJoinsAndLeavesAnOpenCompany()
        {
            // The company is made before Boot without a player, so the player starts outside any
            // company and finds it only by search.
            string id = PresetCompany();
            Boot();
            var info = GUIManager.instance._companyInfoPanel.GetComponent<CompanyInfoPanel>();
            SearchAndOpen(id);
            // OnClick is invoked by name on the join button.
            Harness.Call(info._joinButton.GetComponent<CompanyJoinButton>(), "OnClick");
            Served("POST /clan/join/");
            Until(() => ProfileManager.m_clanId == id, what: "the joined company");
            Served("GET /clan/");   // the chat's join event reloads the company: let it land before leaving
            Assert.Equal(id, ProfileManager.m_clanId);
            Assert.Equal(id, (string)ServerPlayer["clan"]);
            // An open company takes the player in at once, and the lobby moves to the company
            // chat.
            Assert.Equal(GUIManager.Panel.CompanyChatPanel, GUIManager.CurrentPanel);

            // Leaving clears the company id on both sides: the server stores an empty string, and
            // the client returns to the create panel.
            info._leaveButton.GetComponent<CompanyLeaveButton>().Clicked();
            Served("POST /clan/member/leave/");
            Until(() => string.IsNullOrEmpty(ProfileManager.m_clanId), what: "leaving");
            Assert.True(string.IsNullOrEmpty(ProfileManager.m_clanId));
            Assert.Equal("", (string)ServerPlayer["clan"]);
            Assert.Equal(GUIManager.Panel.CompanyCreatePanel, GUIManager.CurrentPanel);
            AssertNoException();
        }

        [Fact]
        public void ChatMessageIsSentToTheCompanyAndShown()
        {
            string id = null;
            // Rank 2 makes the player a plain member, with Sarge at rank 0.
            Boot(change: p => id = PresetCompany(p, rank: 2));
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            var chat = GUIManager.instance._companyChatPanel.GetComponent<ChatModule.ChatView>();
            // The chat's first message fetch is awaited before the message is typed and submitted.
            Served("POST /clanchat/message/get/");
            chat.ChatInput._chatInputField.text = "Hold the line";
            chat.OnSubmit();
            Served("POST /clanchat/message/send/");
            // The server appends each chat entry to _chat, with the text under message.msg.
            Assert.Equal("Hold the line", (string)GameServer.Server.Clan(id)["_chat"].AsArray().Last()["message"]["msg"]);
            // ChatItemList is read once from the view's field by name and then polled as it fills.
            var items = Harness.Get<System.Collections.Generic.List<ChatItem>>(chat, "ChatItemList");
            Until(() => items.Any(i => i.messageLabel.text.Contains("Hold the line")), what: "the message in the chat");
        }

        [Fact]
        public void OwnCompanyLoadsAtStartAndItsLeaderUpdatesItsSettings()
        {
            string id = null;
            // Rank 0 makes the booting player the leader, so the settings update is allowed; Sarge
            // sits at rank 2.
            Boot(change: p => id = PresetCompany(p, rank: 0));
            // The own company loads at start, before any company panel is opened.
            Until(() => CompanyManager._myCompany._id == id, what: "the own company");
            var panel = GUIManager.instance._companyCreatePanel.GetComponent<CreateCompanyPanel>();
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyCreatePanel);   // the settings: only the type changed
            Frames(2);
            // Only the type flips, from OPEN to CLOSED; the name check right after proves the
            // update left it as it was.
            panel.ChangeCompanyType();
            panel.OnUpdateClicked();
            Served("POST /clan/update/");
            Assert.Equal("CLOSED", (string)GameServer.Server.Clan(id)["type"]);
            Assert.Equal("Open Ranks", (string)GameServer.Server.Clan(id)["name"]);
            // FillIn shows the create panel again and types the new name into the same panel, so
            // the second update sends the rename.
            FillIn("Iron Wolves");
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
            // The passed true lets GetComponentInChildren find the tab's button even while it is
            // inactive.
            GUIManager.instance.companySubMenu.GetComponentInChildren<CheckCompanyInfoButton>(true).Clicked();   // the menu bar's info tab
            // The two rows are Sarge and the player; _visualItems is read from the panel by field
            // name.
            Until(() => Harness.Get<System.Collections.Generic.List<VisualMemberInfoItem>>(info, "_visualItems").Count == 2, what: "the member rows");
            // Act reads the row list on every call instead of keeping it, so the kick uses
            // whatever rows the panel holds after the promotion.
            void Act(CompanyMemberInteractionButton.ActionType action)
            {
                var row = Harness.Get<System.Collections.Generic.List<VisualMemberInfoItem>>(info, "_visualItems").First(r => r._member._name == "Sarge");
                row.Clicked();
                row._actions._buttons.First(b => b._action == action).Clicked();
            }
            Act(CompanyMemberInteractionButton.ActionType.PROMOTE);
            Served("POST /clan/member/update/role/");
            // The promotion takes Sarge from rank 2 to rank 1 on the server, and the panel's
            // company copy must follow.
            Assert.Equal(1, (int)GameServer.Server.Clan(id)["members"].AsArray().First(m => (string)m["name"] == "Sarge")["rank"]);
            Until(() => Harness.Get<Company>(info, "_company")._members.First(m => m._name == "Sarge")._rank == 1, what: "the promoted member on the panel");
            Act(CompanyMemberInteractionButton.ActionType.KICK);
            Served("POST /clan/member/kick/");
            // After the kick, only the player remains in the server's member list.
            Assert.Single(GameServer.Server.Clan(id)["members"].AsArray());
            Until(() => Harness.Get<Company>(info, "_company")._members.Count == 1, what: "the panel without the kicked member");
            AssertNoException();
        }

        /// <summary>A card donation request in the company chat (the server's shape), with the donors so far.</summary>
        static JsonObject Request(string senderId, string senderName, string card, params string[] donors) => new JsonObject
        {
            ["_id"] = GameServer.Server.NewId(), ["sender"] = new JsonObject { ["id"] = senderId, ["name"] = senderName },
            ["message"] = new JsonObject { ["type"] = "CHAT", ["sub_type"] = "REQUEST_DONATION", ["msg"] = card, ["data"] = new JsonObject
            {
                ["material"] = GameServer.Server.MaterialOf(card),
                ["contributors"] = new JsonArray(donors.Select(d => (JsonNode)new JsonObject { ["contributorId"] = d, ["contributorName"] = d }).ToArray()),
            } },
            ["card"] = card, ["donated"] = donors.Length, ["claimed"] = 0,
        };

        [Fact]
        public void DonationIsGivenAndClaimedWithTheClientsBalancesFollowing()
        {
            Boot(change: p =>
            {
                var chat = GameServer.Server.Clan(PresetCompany(p, rank: 2))["_chat"].AsArray();
                chat.Add(Request("leader", "Sarge", "CARD_SQUAD"));                               // Sarge asks for a card the player has
                chat.Add(Request((string)p["playerId"], "Tester", "CARD_GUNNER_JEEP", "Sarge", "Sarge"));   // Sarge gave two to the player
            });
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            var rows = Harness.Get<System.Collections.Generic.List<ChatItem>>(GUIManager.instance._companyChatPanel.GetComponent<ChatModule.ChatView>(), "ChatItemList");
            Until(() => rows.Count == 2, what: "the two requests");
            // Both balances are read before acting, so the donation's gold and the claim's
            // materials can be compared with them.
            int gold = ProfileManager.m_PlayerGold, vehicles = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.VEHICLE);

            // Exactly one row shows a donate button: Sarge's request, for a card the player has.
            // The player's own request shows the claim button instead.
            rows.Single(r => r.donateButton.activeSelf).OnDonateClicked();
            Served("POST /clan/donation/donate/");
            // Donating pays the donor gold. The client must reach the server's value, and that
            // value must be above the earlier balance.
            Until(() => ProfileManager.m_PlayerGold == (int)ServerPlayer["gold"], what: "the donor's gold");
            Assert.True(ProfileManager.m_PlayerGold > gold);

            rows.Single(r => r.claimButton.activeSelf).OnClaimClicked();
            // The claim answer's message is "CLAIMS".
            Assert.Equal("CLAIMS", (string)Served("POST /clan/donation/claim/")["message"]);
            // The jeep card's material is counted under VEHICLE. The client must match the
            // server's count, which rises above the balance read before.
            Until(() => ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.VEHICLE) == (int)ServerPlayer["materials"]["VEHICLE"], what: "the claimed materials");
            Assert.True((int)ServerPlayer["materials"]["VEHICLE"] > vehicles);
            // The received panel names the donor, Sarge, who gave both cards.
            Assert.Contains("Sarge", MaterialsReceivedPanel.Instance.SoldLabel.GetComponent<TMPro.TextMeshProUGUI>().text);
            AssertNoException();
        }

        [Fact]
        public void CardRequestedFromTheRequestPanelIsPostedAndShownInTheChat()
        {
            Boot(change: p => PresetCompany(p, rank: 2));
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            Served("POST /clanchat/message/get/");
            // The donation timer's own button opens the request panel.
            DonationTimer.Instance.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();   // the request button
            Frames(2);
            // The first card item that holds a player card is picked, and its card type is what
            // must be posted.
            var item = RequestCardPanel.instance.GetComponentsInChildren<RequestDonationCard>().First(i => i.GetComponent<CardCollectionItem>().CurrentPlayerCard != null);
            string card = item.GetComponent<CardCollectionItem>().CurrentPlayerCard.Type.ToString();
            item.RequestCard();
            Assert.Equal(card, (string)Served("POST /clan/donation/request/")["card"]);
            var rows = Harness.Get<System.Collections.Generic.List<ChatItem>>(GUIManager.instance._companyChatPanel.GetComponent<ChatModule.ChatView>(), "ChatItemList");
            Until(() => rows.Any(r => r.eventType == "REQUEST_DONATION"), what: "the request in the chat");
            // The request panel closes once the request is sent.
            Assert.False(RequestCardPanel.instance.gameObject.activeSelf);
            AssertNoException();
        }

        [Fact]
        public void FriendlyChallengeIsPostedAndAnotherMemberAcceptsIt()
        {
            string id = null;
            Boot(change: p => id = PresetCompany(p, rank: 2));
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            Served("POST /clanchat/message/get/");
            var chatPanel = GUIManager.instance._companyChatPanel;
            chatPanel.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "Challenge").onClick.Invoke();
            var create = chatPanel.GetComponentInChildren<CreateFriendlyBattlePanel>();
            create._messageInputField.text = "Bring your best";
            create.OnCreateClick();
            // The posted challenge carries the typed text and a room id other than "0", which the
            // accepting member connects to.
            var challenge = Served("POST /clan/member/challenge/send/");
            Assert.Equal("Bring your best", (string)challenge["message"]["msg"]);
            Assert.NotEqual("0", (string)challenge["message"]["roomId"]);
            string challenger = ProfileManager.m_PlayerId;
            AssertNoException();

            // A second test instance boots another player into the same company; using disposes it
            // when the test ends.
            using var member = new CompanyTests();   // another member of the company, on another device
            member.Boot(change: p =>
            {
                p["clan"] = id;
                // The member is added by pointing the new player's clan at the company and
                // appending him at rank 2 to the server's members.
                GameServer.Server.Clan(id)["members"].AsArray().Add(new JsonObject { ["player_id"] = (string)p["playerId"], ["name"] = "Tester", ["rank"] = 2, ["donatedAmount"] = 0 });
            });
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            ChatFriendlyBattleRequestItem request = null;
            // The challenge row is found by the first player's id, kept in challenger before the
            // second boot.
            Until(() => (request = Object.FindObjectsOfType<ChatFriendlyBattleRequestItem>().FirstOrDefault(r => r.ChallengerId == challenger)) != null, what: "the challenge in the chat");
            request.OnAcceptClicked();
            Served("POST /clan/member/challenge/accept/");
            var matchMaker = NG.GameServer.Instance.m_MatchMaker;
            // Accepting starts the match maker's connection to the challenger's room. The match
            // maker then ends at Finalized, and friendly PvP stays off.
            Until(() => matchMaker.DedicatedStatus == NG.MatchMaker.MatchMakerStatus.Connecting, what: "the connection to the challenger's room");
            Until(() => matchMaker.DedicatedStatus == NG.MatchMaker.MatchMakerStatus.Finalized, what: "the failed connection");   // the room's server is not run
            Assert.False(MatchManager.FriendlyPvP);
            AssertNoException();
        }

        [Fact]
        public void JoiningAClosedCompanySendsAnApplication()
        {
            // A closed company, made before Boot, needs an application instead of a join.
            string id = PresetCompany(type: "CLOSED");
            Boot();
            var info = GUIManager.instance._companyInfoPanel.GetComponent<CompanyInfoPanel>();
            SearchAndOpen(id);
            info.OnJoinClicked();
            Served("POST /clan/member/apply/request/");
            // The player's id lands in the company's _applications, and Sarge stays its only
            // member.
            Assert.Contains((string)ServerPlayer["playerId"], GameServer.Server.Clan(id)["_applications"].AsArray().Select(a => (string)a));
            Assert.Single(GameServer.Server.Clan(id)["members"].AsArray());
            // After applying, the lobby returns to the search panel, and the player still has no
            // company.
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.CompanySearchPanel, what: "the search panel");
            Assert.True(string.IsNullOrEmpty(ProfileManager.m_clanId));
        }
    }
}
