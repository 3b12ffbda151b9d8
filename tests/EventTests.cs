// Jobs of the campaign, raid, live events, news, settings and rate menus: the campaign
// menu and back, the raid entry paid from the lobby's live-event button, the entry the player cannot pay, a won raid
// mission's reward claimed once, a raid battle without fuel, the weekend event's windows opened from the main menu,
// a finished weekend operation's reward claim, the unread news and messages badge, the news tabs and an article
// closed, the support mail, the rate answers and the feedback form with its address check.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests use PresetPlayer to edit and keep the server's player object before Boot, so its
    /// fields can be checked after the client acts.
    /// </summary>
    public class EventTests : GameTest
    {
        /// <summary>
        /// This is a shortcut to the live-event manager's singleton, read by the raid tests.
        /// </summary>
        static LiveEventManager Events => LiveEventManager.Instance;

        [Fact]
        public void RaidEntryIsPaidAndTheLiveEventButtonThenLeadsToTheRaidProgress()
        {
            var p = PresetPlayer(p => p["golden_keys"] = 7);   // the raid's entry fee: 5 golden keys
            Boot();
            // The raid must be loaded and active before the live-event button leads anywhere.
            Until(() => Events.EventsLoaded && Events.activeEvent != null, what: "the raid");
            LobbyMainMenu.instance.OnLiveEventButtonClicked();
            // Before the raid is paid, the live-event button leads to the entry panel. After
            // paying, the same button leads to the progress panel.
            Assert.Equal(GUIManager.Panel.RaidEntryPanel, GUIManager.CurrentPanel);
            GUIManager.instance.raidEntryPanel.GetComponent<RaidEntryPanel>().EntryButtonClicked();
            Served("POST /live_event/activate/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.RaidBoughPanel, what: "the bought panel");
            // Seven keys minus the five-key fee leave two, on the client and in the server's copy.
            Assert.Equal(2, ProfileManager.m_PlayerGoldenKeys);
            Assert.Equal(2, (int)p["golden_keys"]);
            // Paying marks the server's raid as started.
            Assert.True((bool)p["_raid"]["isStarted"]);
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            LobbyMainMenu.instance.OnLiveEventButtonClicked();
            Assert.Equal(GUIManager.Panel.RaidProgressPanel, GUIManager.CurrentPanel);
        }

        [Fact]
        public void RaidEntryThePlayerCannotPayIsNotSent()
        {
            // Four keys are one short of the five-key fee.
            var p = PresetPlayer(p => p["golden_keys"] = 4);
            Boot();
            Until(() => Events.EventsLoaded && Events.activeEvent != null, what: "the raid");
            LobbyMainMenu.instance.OnLiveEventButtonClicked();
            GUIManager.instance.raidEntryPanel.GetComponent<RaidEntryPanel>().EntryButtonClicked();
            // The loop steps thirty frames with short sleeps between them, giving any request time
            // to go out before the served list is checked.
            for (int i = 0; i < 30; i++) { System.Threading.Thread.Sleep(5); FrameLoop.Step(); }
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /live_event/activate/"));
            Assert.Equal(GUIManager.Panel.RaidEntryPanel, GUIManager.CurrentPanel);
            Assert.Equal(4, (int)p["golden_keys"]);
            // The entry panel stays open, and the keys and the raid's started flag are unchanged.
            Assert.False((bool)p["_raid"]["isStarted"]);
        }

        /// <summary>Boots a player whose raid is paid for; `change` edits the server's copy of the raid first.</summary>
        JsonObject BootInTheRaid(Action<JsonObject> change = null)
        {
            JsonObject raid = null;
            var p = PresetPlayer(p =>
            {
                // ActiveRaid is called on the server type by name and returns the player's raid
                // JSON, which is marked started. change runs after this, so it can edit the raid
                // further.
                raid = (JsonObject)Harness.Call(typeof(GameServer.Server), "ActiveRaid", p);
                raid["isStarted"] = true;
                change?.Invoke(p);
            });
            Boot();
            // The client's copy must also report the raid as started, so the button opens the
            // progress panel, not the entry panel.
            Until(() => Events.EventsLoaded && Events.activeEvent != null && Events.activeEvent.IsStarted(), what: "the raid");
            LobbyMainMenu.instance.OnLiveEventButtonClicked();
            Assert.Equal(GUIManager.Panel.RaidProgressPanel, GUIManager.CurrentPanel);
            var panel = GUIManager.instance.raidProgressPanel.GetComponent<RaidProgressPanel>();   // its labels and mission list
            Assert.Equal(Events.activeEvent.title, panel.titleLabel.text);
            // The mission grid shows one CampaignItem per mission of the raid.
            Assert.Equal(((LiveEventRaid)Events.activeEvent).TotalMissionCount(), panel.m_CampaignGrid.GetComponentsInChildren<CampaignItem>().Length);
            AssertNoException();
            return p;
        }

        [Fact]
        public void WonRaidMissionsRewardIsClaimedOnce()
        {
            // the first mission ("The beach", 100 gold) won
            var p = BootInTheRaid(p => p["_raid"]["content"]["acts"][0]["missions"][0]["isCompleted"] = true);
            int gold = ProfileManager.m_PlayerGold;
            var panel = GUIManager.instance.raidProgressPanel.GetComponent<RaidProgressPanel>();
            // The shown progress starts at 0 and becomes 1 only after the reward animation ends.
            Assert.Equal("0", panel.currentProgressLabel.text);
            panel.DoClaimRewards();
            panel.DoClaimRewards();   // a second tap before the answer
            // The reward is 100 gold, paid once even after two taps.
            Until(() => ProfileManager.m_PlayerGold == gold + 100, what: "the reward");
            Assert.True(panel.battleRewardsAnim.GetCurrentAnimatorStateInfo(0).IsName("_RaidProgressScreen_Rewards_Init"));   // the reward animation plays
            Until(() => panel.battleRewardsAnim.GetCurrentAnimatorStateInfo(0).IsName("_RaidProgressScreen_Rewards_Idle"), what: "the reward animation's end, on which the panel refreshes");
            Until(() => panel.currentProgressLabel.text == "1", 10, "the refreshed progress");
            Assert.Equal(gold + 100, (int)p["gold"]);
            Assert.Equal(1, (int)p["_raid"]["progress"]);
            // Only one claim request reaches the server for the two taps.
            lock (Harness.Served) Assert.Single(Harness.Served, s => s.Request.StartsWith("POST /live_event/claim_mission_reward/"));
        }

        [Fact]
        public void RaidBattleWithoutFuelOpensTheOutOfFuelPanel()
        {
            BootInTheRaid(p => { p["energy"] = 1; p["_energy_ts"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); });   // a raid battle costs 2
            // The shown stamina must be 1 before the battle button is pressed.
            Until(() => StaminaManager.instance.currentStaminaAmount == 1, what: "the energy");
            GUIManager.instance.raidProgressPanel.GetComponent<RaidProgressPanel>().BattleButtonClicked();
            Assert.Equal(GUIManager.Panel.OutOfFuelPanel, GUIManager.CurrentPanel);
            Frames(10);
            // Without enough fuel, no energy is spent: no useEnergy request is sent.
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /player/useEnergy/"));
        }

        [Fact]
        public void WeekendEventWindowsOpenFromTheMainMenuFilledWithItsChallenges()
        {
            Boot();
            // The weekend event's data must be loaded before its buttons are used.
            Until(() => EventManager.Instance.LiveEventData != null, what: "the weekend event");
            var ops = EventManager.Instance.GetAllLiveEventOperations();
            // The true includes inactive buttons, so the three event buttons are found by name
            // whether shown or not.
            var buttons = LobbyMainMenu.instance.GetComponentsInChildren<UnityEngine.UI.Button>(true);
            buttons.Single(b => b.name == "WeekendChallengesButton").onClick.Invoke();
            var list = LobbyMainMenu.instance.GetComponentInChildren<LiveEventsModule.WeekendChallengesList>();
            // The visible challenge rows show the operations' descriptions, in the same order.
            Assert.Equal(ops.Select(o => o.description), list.weekendChallengeItems.Where(i => i.gameObject.activeSelf).Select(i => i.descriptionLabel.text));
            buttons.Single(b => b.name == "EventDescriptionButton").onClick.Invoke();
            var description = LobbyMainMenu.instance.GetComponentInChildren<LiveEventsModule.EventDescriptionPanel>();
            // The title comes from the event data's "title", with an empty string when it is
            // missing.
            Assert.Equal(EventManager.Instance.LiveEventData["eventData"].GetString("title", ""), description.Title.text);
            // The description and rewards panels each hold one item per operation.
            Assert.Equal(ops.Count, description.SubItemParent.GetComponentsInChildren<LiveEventsModule.LiveOperationProgressItem>().Length);
            buttons.Single(b => b.name == "EventRewardsButton").onClick.Invoke();
            var rewards = LobbyMainMenu.instance.GetComponentInChildren<LiveEventsModule.EventRewardsPanel>();
            Assert.Equal(ops.Count, rewards.SubItemParent.GetComponentsInChildren<LiveEventsModule.OperationRewardItem>().Length);
            AssertNoException();
        }

        [Fact]
        public void FinishedWeekendOperationShowsItsPanelAndTheClaimPaysTheReward()
        {
            // "Reinforcements": deploy 10 units, 50 gold
            var p = PresetPlayer(p => p["_ops"] = new JsonObject { ["101"] = 10 });
            // Boot is called with settle set to false, and the live-ops check is awaited
            // explicitly. That check leads to the reward panel for the finished operation 101.
            Boot(settle: false);
            Served("GET /player/checkLiveOps/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.LiveEventRewardPanel, what: "the operation's reward panel");
            int gold = ProfileManager.m_PlayerGold;
            var panel = GUIManager.instance.liveEventReceivedPanel.GetComponent<LiveEventsModule.LiveEventCompletePanel>();
            // The private _exitIsAllowed flag is polled, so the tap comes only after the panel's
            // animation allows leaving.
            Until(() => Harness.Get<bool>(panel, "_exitIsAllowed"), what: "the panel's animation");
            panel.TapToContinueClicked();
            Served("POST /live_event_operation/claimReward/");
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, what: "the way back");
            // The claim adds 50 gold on both sides and marks operation 101 as claimed in
            // _ops_claimed.
            Assert.Equal(gold + 50, ProfileManager.m_PlayerGold);
            Assert.Equal(gold + 50, (int)p["gold"]);
            Assert.True((bool)p["_ops_claimed"]["101"]);
        }
    
        [Fact]
        public void CampaignButtonOpensTheCampaignMenuAndBackLeadsToTheMainMenu()
        {
            Boot();
            Until(() => LobbyMainMenu.HasEnoughCards(false), what: "the full deck");   // Boot's deck flag may be a former test's
            LobbyMainMenu.instance.OnClickCampaignMenu();
            Assert.Equal(GUIManager.Panel.CampaignMenu, GUIManager.CurrentPanel);
            Assert.True(GUIManager.instance.campaignMenuPanel.activeSelf);
            // Back from the campaign menu returns straight to the main menu.
            GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>().BackToMainMenu();
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
        }

        [Fact]
        public void UnreadNewsAndMessagesAreCountedOnTheMainMenuBadge()
        {
            // the news item is dated 2026-12-01; the welcome gift message is unread
            Boot(change: p => p["latest_news_recieved"] = "2026-11-01T00:00:00Z");
            // The badge counts both news and messages, so both must be loaded first.
            Until(() => SocialManager.Instance.NewsLoaded && SocialManager.Instance.MessagesLoaded, what: "the news and messages");
            Frames(2);
            Assert.True(LobbyMainMenu.instance.NewsIndicatorAndroid.activeSelf);
            // The count 2 is the one article newer than the stored latest-news time plus the one
            // unread gift message.
            Assert.Equal("2", LobbyMainMenu.instance.NewsIndicatorAndroidLabel.text);
        }

        [Fact]
        public void NewsButtonShowsTheServersArticles()
        {
            Boot();
            // The served news answer is an array of articles, kept to compare titles.
            var served = Served("GET /news/");
            LobbyMainMenu.instance.NewsButton.onClick.Invoke();
            Assert.Equal(GUIManager.Panel.NewsPanel, GUIManager.CurrentPanel);
            var news = GUIManager.instance.newsPanel.GetComponent<News>();
            Until(() => news.NewsGrid.GetComponentsInChildren<NewsItem>().Any(), 60, "the news items");
            string lang = I2.Loc.LocalizationManager.CurrentLanguageCode;
            // Each title is read from the field named "title_" plus the current language code. The
            // grid keeps the server's order, and the first article is the featured one.
            Assert.Equal(served.AsArray().Select(a => (string)a["title_" + lang]), news.NewsGrid.GetComponentsInChildren<NewsItem>().Select(i => i.TitleText.text));
            Assert.Equal((string)served[0]["title_" + lang], news.FeaturedArticleTitle.text);   // the one featured article
        }

        [Fact]
        public void NewsWithAnArticleWithoutAPictureStopsLoading()
        {
            Boot();
            Until(() => SocialManager.Instance.NewsLoaded, what: "the news");
            // The first article's picture is emptied before the panel opens.
            SocialManager.Instance.NewsItems[0].Image = string.Empty;   // an article without a picture
            LobbyMainMenu.instance.NewsButton.onClick.Invoke();
            var news = GUIManager.instance.newsPanel.GetComponent<News>();
            Until(() => news.NewsGrid.GetComponentsInChildren<NewsItem>().Any(), 60, "the news items");
            // With that article, the loading indicator must still go off.
            Until(() => !news.LoadingIndicator.activeSelf, 300, "the end of the loading");
        }

        [Fact]
        public void NewsTabsSwitchAndAnOpenedArticleClosesBackToTheNews()
        {
            Boot();
            LobbyMainMenu.instance.NewsButton.onClick.Invoke();
            var news = GUIManager.instance.newsPanel.GetComponent<News>();
            // The tabs are switched only after the pictures have loaded.
            Until(() => !news.LoadingIndicator.activeSelf, 300, "the articles' pictures");
            news.ShowMessagesContainer();
            Assert.True(news.MessagesContainer.activeSelf && !news.NewsContainer.activeSelf);
            // The selected tab shows its selectedLabel sprite and the other tab its
            // unselectedLabel sprite.
            Assert.Same(news.inboxButton.selectedLabel, news.inboxButton.button.image.sprite);
            Assert.Same(news.newsButton.unselectedLabel, news.newsButton.button.image.sprite);
            news.ShowNewsContainer();
            Assert.True(news.NewsContainer.activeSelf && !news.MessagesContainer.activeSelf);
            news.NewsGrid.GetComponentInChildren<NewsItem>().OnClicked();
            var article = GUIManager.instance.newsArticle;
            Assert.True(article.activeSelf);
            article.GetComponent<NewsArticle>().BackClicked();
            // Closing the article hides it and leaves the news panel current.
            Assert.False(article.activeSelf);
            Assert.Equal(GUIManager.Panel.NewsPanel, GUIManager.CurrentPanel);
            AssertNoException();
        }

        [Fact]
        public void SupportMailCarriesThePlayersIdentity()
        {
            Boot();
            LobbyMainMenu.instance.GetComponentInChildren<SettingsPanel>(true).AskForSupport();
            string mail;
            // The last logged OpenURL line is the mail link the settings panel opened.
            lock (Harness.Log) mail = Harness.Log.Last(l => l.Contains("OpenURL: "));
            Assert.StartsWith("Log: OpenURL: mailto:support@studio.example?subject=Support%20request&body=", mail);
            // The body is URL-escaped, so it is unescaped before the player's id is searched for.
            Assert.Contains(ProfileManager.m_PlayerId, Uri.UnescapeDataString(mail));
        }

        [Fact]
        public void NotRatingIsSavedAndNotAskedAgain()
        {
            Boot();
            // AskToRate is set to true so that the answers below can be seen to clear it.
            ProfileManager.AskToRate = true;
            GUIManager.instance.ChangeTo(GUIManager.Panel.RateGamePanel);
            var rate = GUIManager.instance.rateGamePanel.GetComponent<RateMePanel>();
            rate.EnjoyYes();
            // Enjoying the game but declining to rate returns to the main menu, clears the flag,
            // and saves rate_me_completed on the server.
            rate.RateNo();
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
            Assert.False(ProfileManager.AskToRate);
            Until(() => (bool?)ServerPlayer["rate_me_completed"] == true, what: "the save");
        }

        [Fact]
        public void FeedbackIsSentWithTheFormsTextAndALooksBadAddressIsNot()
        {
            Boot();
            GUIManager.instance.ChangeTo(GUIManager.Panel.RateGamePanel);
            var rate = GUIManager.instance.rateGamePanel.GetComponent<RateMePanel>();
            // Not enjoying the game and agreeing to leave feedback opens the feedback form.
            rate.EnjoyNo();
            rate.LeaveFeedBackYes();
            // An address with a doubled at-sign and doubled dots must be refused.
            rate.Email.text = "someone@@example..com";
            rate.Feedback.text = "More tanks";
            rate.SendFeedback();
            // After thirty stepped frames, the server holds no feedback and the form is still
            // shown.
            for (int i = 0; i < 30; i++) { System.Threading.Thread.Sleep(5); FrameLoop.Step(); }
            Assert.Null(ServerPlayer["_feedback"]);
            Assert.Equal(GUIManager.Panel.RateGamePanel, GUIManager.CurrentPanel);
            // With a valid address, the same text is sent and the form closes to the main menu.
            rate.Email.text = "someone@example.com";
            rate.SendFeedback();
            Served("POST /feedback/");
            var sent = ServerPlayer["_feedback"][0];   // kept by the server
            Assert.Equal("More tanks", (string)sent["message"]);
            Assert.Equal("someone@example.com", (string)sent["email"]);
            // The stored feedback carries the sender's player id with the text and the address.
            Assert.Equal(ProfileManager.m_PlayerId, (string)sent["playerId"]);
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, what: "the way back");
        }
    }
}
