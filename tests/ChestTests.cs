// Jobs of the chests: a chest bought with keys opened by tapping it in the chest menu, the refusal
// when the player can't pay, the free and daily chests, the daily rewards list, the company chest and the raid's chest.
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test seeds keys, chest stacks or a company through Boot's change delegate, then opens
    /// the chest menu on one chest type with OpenChests. It starts the unlock either from the chest
    /// tap or from ChestUnlockSequence, then checks the server's player against ProfileManager and
    /// the chest managers. PlayThrough carries the sequence to its end, so the checks after it see
    /// the final balances. The interval test calls FreeChestManager's initializers directly,
    /// without a boot.
    /// </summary>
    public class ChestTests : GameTest
    {
        static ChestMenu OpenChests(ScrollDragHandler.ChestType type)
        {
            // The menu needs two frames after the panel change before ChestMenu.Instance can be
            // used; RefreshOnDrag then selects the chest type.
            GUIManager.instance.ChangeTo(GUIManager.Panel.ChestMenu);
            Frames(2);
            ChestMenu.Instance.RefreshOnDrag(type);
            return ChestMenu.Instance;
        }

        /// <summary>Plays the unlock sequence to its end: the chest's opening animation, then the player's taps.</summary>
        static void PlayThrough()
        {
            var seq = ChestUnlockSequence.Instance;
            // The state is read by name and compared as text. The order of the waits matters: the
            // first wait ends when the reply arrives, and only then can leaving UNLOCK_ANIM mark
            // the animation's end rather than a state not yet reached.
            Until(() => Harness.Get<object>(seq, "m_State").ToString() != "SERVER_REQUEST", what: "the chest's contents");
            Until(() => Harness.Get<object>(seq, "m_State").ToString() != "UNLOCK_ANIM", what: "the chest's opening animation");
            // Each poll taps NextState once while the sequence still unlocks, standing for the
            // player's taps.
            Until(() => { if (seq.IsUnlocking) seq.NextState(); return !seq.IsUnlocking; }, what: "the end of the unlock sequence");
        }

        [Fact]
        public void KeyChestOpensAndGivesItsCards()
        {
            // The basic chest costs one silver key, so 3 keys become 2 and the chest adds 3 card
            // copies.
            Boot(change: p => p["silver_keys"] = 3);
            var menu = OpenChests(ScrollDragHandler.ChestType.NORMAL);
            Assert.Equal("CHEST_BASIC", ChestItem.m_SelectedItem.m_Id);
            Assert.True(menu.CanUnlockThisChest());
            int cards = ServerPlayer["_cards"].AsArray().Sum(c => (int)c["amount"]);
            // A PointerEventData with no event system is enough to call the chest's click handler.
            menu.ChestScroll.OnPointerClick(new PointerEventData(null));   // the player taps the chest
            var answer = Served("GET /chest/open_v2/");
            PlayThrough();
            Assert.Equal(2, (int)ServerPlayer["silver_keys"]);
            Assert.Equal(2, ProfileManager.m_PlayerSilverKeys);
            Assert.Equal(cards + 3, ServerPlayer["_cards"].AsArray().Sum(c => (int)c["amount"]));
            // The client's gold must equal the gold_balance in the server's reply.
            Assert.Equal((int)answer["gold_balance"], ProfileManager.m_PlayerGold);
            lock (Harness.Log) Assert.DoesNotContain(Harness.Log, l => l.Contains("Unable to load NONE"));   // a card's absent other kind is no card
            AssertNoException();
        }

        [Fact]
        public void KeyChestIsRefusedWhenThePlayerCannotPay()
        {
            Boot(change: p => p["golden_keys"] = 0);
            var menu = OpenChests(ScrollDragHandler.ChestType.PREMIUM);
            Assert.False(menu.CanUnlockThisChest());
            // With no golden key the locked button replaces the unlock button.
            Assert.True(menu.m_LockedChestButton.gameObject.activeSelf);
            Assert.False(menu.m_ChestUnlockButton.gameObject.activeSelf);
            // sent anyway: the server refuses, the sequence ends with nothing given
            int cards = ServerPlayer["_cards"].AsArray().Count;
            ChestUnlockSequence.Instance.OnChestUnlockStartClicked();
            Assert.NotNull(Served("GET /chest/open_v2/")["msg"]);
            Until(() => !ChestUnlockSequence.Instance.IsUnlocking, what: "the end of the sequence");
            Assert.Equal(0, (int)ServerPlayer["golden_keys"]);
            Assert.Equal(cards, ServerPlayer["_cards"].AsArray().Count);
            // After the refusal the menu must again allow navigation to other panels.
            Assert.True(GUIManager.instance.AllowedToGoToDifferentMenu);
        }

        [Fact]
        public void FreeChestOpensAndCountsDown()
        {
            // The timestamp is the current Unix time as a string, so the player starts with 2 free
            // chests.
            Boot(change: p => p["free_chest"] = new JsonObject { ["stack"] = 2, ["timestamp"] = GameServer.Server.Unix().ToString() });
            var menu = OpenChests(ScrollDragHandler.ChestType.FREE);
            Until(() => FreeChestManager.currentChestAmount == 2, what: "the free chests from the profile");
            Assert.True(menu.CanUnlockThisChest());
            ChestUnlockSequence.Instance.OnChestUnlockStartClicked();
            Served("GET /chest/open_v2/");
            PlayThrough();
            // Opening one chest takes the stack from 2 to 1 on both sides.
            Assert.Equal(1, FreeChestManager.currentChestAmount);
            Assert.Equal(1, (int)ServerPlayer["free_chest"]["stack"]);
        }

        [Fact]
        public void FreeChestsAreNotFilledUpWhenTheIntervalComesAfterTheProfile()
        {
            FreeChestManager.intervalInited = FreeChestManager.chestStatusInited = false;   // as at a start: the statics outlive earlier tests
            FreeChestManager.nextChestReceiveTime = default;
            FreeChestManager.InitChestStatus(System.DateTime.UtcNow, 0);   // the profile: the last free chest opened just now
            FreeChestManager.InitChestInterval(System.TimeSpan.FromHours(4), 2);   // the config, loaded after it
            // The profile's chest was opened just now, so the later interval must not fill the
            // stack up; the count stays 0 and the next chest is due in the future.
            Assert.Equal(0, FreeChestManager.currentChestAmount);
            Assert.True(FreeChestManager.nextChestReceiveTime > System.DateTime.UtcNow);
        }

        [Fact]
        public void DailyChestGivesTheDaysCardsOnce()
        {
            // One daily chest is waiting.
            Boot(change: p => p["daily_chest"] = new JsonObject { ["stack"] = 1, ["timestamp"] = GameServer.Server.Unix().ToString() });
            var menu = OpenChests(ScrollDragHandler.ChestType.DAILY);
            Until(() => DailyRewardManager.Instance.currentRewardAmount == 1, what: "the daily chest from the profile");
            Assert.True(menu.CanUnlockThisChest());
            ChestUnlockSequence.Instance.OnChestUnlockStartClicked();
            var answer = Served("GET /chest/open_v2/");
            PlayThrough();
            var day1 = DailyRewardManager.Instance.dailyChestList[0];
            // The reply's cardsBundle holds one entry for each unit and each command listed for
            // day 1.
            Assert.Equal(day1["units"].Count + day1["commands"].Count, answer["cardsBundle"].AsArray().Count);
            Assert.Equal(0, DailyRewardManager.Instance.currentRewardAmount);
            Assert.Equal(0, (int)ServerPlayer["daily_chest"]["stack"]);
            // With the stack at 0 the daily chest can no longer be unlocked.
            Assert.False(menu.CanUnlockThisChest());
        }

        [Fact]
        public void DailyRewardsListShowsADayPlateEach()
        {
            Boot();
            var main = GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>();
            main.DailyRewardsButton.onClick.Invoke();
            var list = Object.FindObjectOfType<DailyRewardCreator>();
            // The plates are built over several frames, so the test waits until there is one plate
            // per entry of the daily chest list.
            Until(() => list.GetComponentsInChildren<RewardPlate>().Length == DailyRewardManager.Instance.dailyChestList.Count, what: "the day plates");
            var plates = list.GetComponentsInChildren<RewardPlate>();
            // The plates must show the days in list order, and exactly one plate is highlighted.
            Assert.Equal(Enumerable.Range(0, plates.Length).Select(i => DailyRewardManager.Instance.dailyChestList[i].GetInt("day", 0)), plates.Select(p => p.Day));
            Assert.Single(plates, p => p.Highlight);   // the day to claim
            Frames(5);
            AssertNoException();
        }

        [Fact]
        public void RaidChestIsShownFromTheRaidPanel()
        {
            Boot();
            // Showing the raid's chest must switch to the chest menu with the RAID_CHEST currency
            // selected and the free unlock button visible.
            GUIManager.instance.raidProgressPanel.GetComponent<RaidProgressPanel>().ShowRewardChest();   // the raid panel's chest button
            Assert.Equal(GUIManager.Panel.ChestMenu, GUIManager.CurrentPanel);
            Assert.Equal(InGameCurrency.RAID_CHEST, ChestItem.m_SelectedItem.m_Currency);
            Assert.True(ChestMenu.Instance.m_FreeChestUnlockButton.gameObject.activeSelf);
            AssertNoException();
        }

        [Fact]
        public void CompanyChestIsClaimedOnceTheWeekIsOver()
        {
            // The company is put straight into the server's clan table with the player as its only
            // member. Its chest week ended a day ago with 6 team wins, and the player contributed
            // 2 wins against a requirement of 1 and has not claimed yet.
            string clan = GameServer.Server.NewId();
            // The chest is kept in a local so the test can read hasClaimed on the server's own
            // object after the claim.
            JsonObject chest = null;
            Boot(change: p =>
            {
                p["clan"] = clan;
                GameServer.Server.Clans[clan] = new JsonObject
                {
                    ["_id"] = clan, ["name"] = "Open Ranks", ["type"] = "OPEN", ["badge"] = "badge_2", ["_chat"] = new JsonArray(), ["_applications"] = new JsonArray(),
                    ["members"] = new JsonArray(new JsonObject { ["player_id"] = (string)p["playerId"], ["name"] = "Tester", ["rank"] = 0 }),
                    ["_chest"] = chest = new JsonObject
                    {
                        ["wins"] = 6, ["end_time"] = System.DateTime.UtcNow.AddDays(-1).ToString("o"),
                        ["contributors"] = new JsonArray(new JsonObject { ["contributorId"] = (string)p["playerId"], ["wins"] = 2, ["hasClaimed"] = false }),
                        ["config"] = new JsonObject { ["tier1WinRequirement"] = 5, ["tier2WinRequirement"] = 15, ["tier3WinRequirement"] = 30, ["playerWinRequirement"] = 1 },
                    },
                };
            });
            var menu = OpenChests(ScrollDragHandler.ChestType.FREE);
            menu.OnItemChanged(ChestVisualObjects.instance.Chests[4].gameObject);   // scrolled on to the company chest
            Assert.Equal("CHEST_COMPANY", ChestItem.m_SelectedItem.m_Id);
            // Scrolling onto the company chest makes the client fetch its status.
            Served("POST /companychest/getCompanyChest/");
            Assert.True(menu.IsCompanyChestUnlockable);
            Assert.Equal("MoW/CHEST_COMPANY_TIER 1", menu.m_ItemNameLabel.text);   // 6 team wins: tier 1 (5) reached, tier 2 (15) not
            Assert.True(menu.m_FreeChestUnlockButton.gameObject.activeSelf);
            int cards = ServerPlayer["_cards"].AsArray().Sum(c => (int)c["amount"]);
            ChestUnlockSequence.Instance.OnChestUnlockStartClicked();
            Served("POST /companychest/claimCompanyChest");
            PlayThrough();
            Assert.True((bool)chest["contributors"][0]["hasClaimed"]);
            // Claiming the tier 1 chest adds 4 card copies and marks the player's contribution as
            // claimed.
            Assert.Equal(cards + 4, ServerPlayer["_cards"].AsArray().Sum(c => (int)c["amount"]));
            Served("POST /companychest/getCompanyChest/");
            // Fetched again after the claim, the chest is no longer unlockable.
            Assert.False(menu.IsCompanyChestUnlockable);
        }
    }
}
