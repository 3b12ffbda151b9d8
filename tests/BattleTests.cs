// Jobs of matchmaking and the battle: a match set up from the menus reaches
// MatchManager.StartMatch on the local host; a card dragged from the HUD deploys its squad and the battle plays by
// itself to the match's end, with the rewards the server applies; command cards dragged from the HUD; a rally order
// by tap; the HQ artillery of the side that holds No-Man's-Land.
using System;
using System.Collections.Generic;
using System.Linq;
using CharacterModule;
using PlayerUnitsModule;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts a ranked bot match or a campaign match on the local host. It plays cards
    /// through the HUD with Slot and Drag, and advances time with Until, Frames and FrameLoop.Step.
    /// It then asserts on MatchManager, the two HQs, the squads and the server's player record.
    /// </summary>
    public class BattleTests : GameTest
    {
        public BattleTests() { Squad.allInstances.RemoveAll(q => q == null); }   // squads of an earlier test, dropped by FrameLoop.Reset

        static MatchManager Match => MatchManager.instance;

        static void UntilStarted() => Until(() => Match != null && Match.matchStarted, 1500, "the match start");

        /// <summary>Boots a player who finished the tutorial and starts a ranked battle (no master server: a bot match).</summary>
        void RankedBotMatch()
        {
            Boot();
            // The main menu's battle button starts the ranked flow. UntilStarted waits for
            // MatchManager to report that the match has started.
            GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>().OnBattleClicked();
            UntilStarted();
        }

        [Fact]
        public void RankedBattleFallsBackToABotMatch()
        {
            RankedBotMatch();
            Assert.Equal(MatchCategory.RankedBotMatch, NGNetworkManager.instance._matchCategory);
            // The player is always team 0 and the bot is team 1. The bot's player id carries the
            // RANKED_BOT_ prefix.
            Assert.Equal(0, Squad.playerInstance.team);
            Assert.StartsWith("RANKED_BOT_", NetworkPlayerHub.GetPlayerByTeam(1).Id);
            Assert.True(Building_HQ.team0.isAlive && Building_HQ.team1.isAlive);
            Served("POST /matchmanager/start/");
        }

        [Fact]
        public void CampaignBattleStartsTheSelectedMission()
        {
            Boot(change: p => p["campaign_progress"] = 1020, settle: false);   // the tutorial's battles are behind a player who finished it
            // campaign_progress 1020 is written into the stored player before boot. The test then
            // waits for the battle deck to load.
            Until(() => PlayerUnitsManager.playerBattleDeckLoaded, what: "the battle deck");
            // the load reports the campaign achievements earned so far, one request after the other: a reply that completes a
            // step opens the reward popup over the current panel (over the campaign menu, it would stop the battle's start)
            Until(() => !Harness.Get<bool>(ProfileManager.Instance, "isUpdatingAchievement") && Harness.Get<Coroutine>(ProfileManager.Instance, "WaitAchievementProgressUpdateHandle") == null, what: "the achievement updates");
            var popup = GUIManager.instance.achievementReceivedPanel.GetComponent<AchievementEarnedPanel>();
            // Each pass taps one popup away and waits for its seen request. A later reply may open
            // another popup, so the loop runs until the current panel is no longer the reward
            // popup.
            while (GUIManager.CurrentPanel == GUIManager.Panel.AchievementRewardPanel)
            {   // the player taps it away
                Until(() => Harness.Get<bool>(popup, "_canContinue"), what: "the popup's animation");
                popup.TapToContinueClicked();
                Served("POST /player/achievementSeen/");
            }
            var menu = GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>();
            GUIManager.instance.ChangeTo(GUIManager.Panel.CampaignMenu);
            // Opening the campaign menu selects a battle. The assertion below checks that the
            // selected battle is one of the items in the menu's grid.
            Until(() => CampaignItem.m_SelectedItem != null, 60, "a selected campaign battle");
            Assert.Contains(CampaignItem.m_SelectedItem, menu.m_CampaignGrid.GetComponentsInChildren<CampaignItem>());   // the list shown in the menu
            AssertNoException();
            Until(() => StaminaManager.instance.currentStaminaAmount >= 0, what: "the energy");   // its reply may come after the deck's
            menu.OnBattleClicked();
            UntilStarted();
            Assert.Equal(MatchCategory.CampaignMatch, NGNetworkManager.instance._matchCategory);
            // The scene that gets loaded is the one the selected campaign item names.
            Assert.Equal(CampaignItem.m_SelectedItem.GetSceneName(), UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // The match length is taken from the campaign battle's data.
            Assert.Equal(MatchManager.m_CampaignBattleData.BattleDuration, Harness.Get<float>(Match, "battleLength"));
        }

        [Fact]
        public void BackButtonLeavesTheMatchForTheLobbysMainMenu()
        {
            RankedBotMatch();
            // The back button ends the match. The test waits for the lobby scene and for the
            // network server to stop.
            NGNetworkManager.instance.GoBackButton();
            Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Start.Scenes.Lobby && !NetworkServer.active, what: "the lobby");
            Assert.Null(MatchManager.instance);
            Frames(2);
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
            Assert.True(GUIManager.instance.mainMenuPanel.activeInHierarchy);
        }

        [Fact]
        public void CommandCardSpawnsItsAgents()
        {
            RankedBotMatch();
            // Reinforcements are excluded, and so is any command that maps to an order. The chosen
            // card therefore spawns CommandAgent objects that can be found.
            var command = Slot(b => b._command != null && !CommandModule.CommandManager.IsReinforcements(b.TypeCommand) && Orders.OrderFactory.GetOrder(CommandModule.CommandManager.GetCommandStats(b.TypeCommand, b._command.Level)) == null);   // rally and dig-in are orders
            int cost = CommandPoints(command);
            float points = Match.GetCommandPoints(0);
            // The (0, 50) offset is subtracted from the screen point because the drop adds it
            // back.
            Drag(command, new Vector3(-20, 0, 10), new Vector2(0, 50));
            Until(() => UnityEngine.Object.FindObjectsOfType<CommandAgent>().Any(), 300, "the command's agents");
            var agents = UnityEngine.Object.FindObjectsOfType<CommandAgent>();
            // Playing the card costs exactly its DeployCost in command points.
            Assert.Equal(points - cost, Match.GetCommandPoints(0));
            Assert.All(agents, a => Assert.Equal(command.TypeCommand, a.commandType));
        }

        /// <summary>Deploys units (each earns a command point) until the command card can be played; returns its cost.</summary>
        int CommandPoints(CardSelectionButton command)
        {
            // The cost is read from the command's stats at the card's level.
            int cost = CommandModule.CommandManager.GetCommandStats(command.TypeCommand, command._command.Level).DeployCost;
            // At most ten deployments are made. Each waits for enough manpower and stops once the
            // command points cover the cost.
            for (int i = 0; i < 10 && Match.GetCommandPoints(0) < cost; i++)
            {
                var card = Slot(b => b._card != null);
                Until(() => card.dragEnable, what: "the manpower for a card");
                Drag(card, new Vector3(-25, 0, -10));
                Frames(2);
            }
            // This wait still applies if ten deployments were not enough. The card only becomes
            // draggable once the points suffice.
            Until(() => command.dragEnable, what: "the command points");
            return cost;
        }

        [Fact]
        public void BombDropExplodesOnLandingAndDamagesTheEnemiesInItsRadius()
        {
            RankedBotMatch();
            var bomb = Slot(b => b.TypeCommand == CommandModule.CommandManager.CommandTypes.COMMAND_BOMB_DROP);
            CommandPoints(bomb);
            var hq = Building_HQ.team1;
            float health = hq.health;
            Drag(bomb, hq.transform.position, new Vector2(0, 50));   // onto the enemy HQ
            Until(() => UnityEngine.Object.FindObjectOfType<Grenade>() != null, 60, "the falling bomb");
            var agent = UnityEngine.Object.FindObjectOfType<Grenade>().GetComponent<CommandAgent>();
            // The test waits until the agent is destroyed. In Unity, a destroyed object compares
            // equal to null.
            Until(() => agent == null, 300, "the bomb's landing");
            // Exactly one hit of DamageOfAgents, at the card's level, lands on the enemy HQ.
            Assert.Equal(health - CommandModule.CommandManager.GetCommandStats(bomb.TypeCommand, bomb._command.Level).DamageOfAgents, hq.health);
        }

        [Fact]
        public void MachineGunBuildingIsBuiltByItsEngineerAndShootsTheEnemiesInRange()
        {
            // The profile's dig-in card is swapped for the machine-gun building, so the deck holds
            // that command.
            Boot(change: p => p["_cards"].AsArray().First(c => (string)c["card"] == "COMMAND_DIG_IN")["card"] = "COMMAND_MACHINE_GUN_BUILDING");
            GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>().OnBattleClicked();
            UntilStarted();
            var card = Slot(b => b.TypeCommand == CommandModule.CommandManager.CommandTypes.COMMAND_MACHINE_GUN_BUILDING);
            CommandPoints(card);
            var spot = new Vector3(-25, 0, -10);
            Drag(card, spot, new Vector2(0, 50));
            Until(() => UnityEngine.Object.FindObjectOfType<MachineGun_Building>() != null, 60, "the building");
            var building = UnityEngine.Object.FindObjectOfType<MachineGun_Building>();
            Assert.False(building.IsBuilt);
            var engineer = UnityEngine.Object.FindObjectOfType<Engineer>();
            // The engineer starts more than 10 units from the spot, so the building depends on the
            // engineer walking there.
            Assert.True(ToolKit.Distance2D(engineer.transform.position, spot) > 10, "the engineer starts at " + engineer.transform.position);
            Until(() => building.IsBuilt, 900, "the engineer's building");
            // After the building is built, the engineer is either gone or within the building's
            // EngineerRange of the spot.
            Assert.True(engineer == null || ToolKit.Distance2D(engineer.transform.position, spot) < building.BuildingStats.EngineerRange);
            Character target = null;
            float health = 0;
            // The check remembers each new target together with its health at that moment. It
            // passes once that same target's health falls below the remembered value.
            Until(() =>
            {
                var t = building.shootAI.currentTarget as Character;
                if (t != target && t != null) (target, health) = (t, t.health);
                return target != null && target.health < health;
            }, 3000, "the building's shot at an enemy");
            // The target that was hit belongs to the bot, and it was within the building's Range
            // of the spot when checked.
            Assert.Equal(1, target.team);
            Assert.InRange(ToolKit.Distance2D(target.transform.position, spot), 0, building.BuildingStats.Range);
        }

        [Fact]
        public void DigInOrderTakesCoverNearby()
        {
            RankedBotMatch();
            var card = Slot(b => b._card != null);
            Until(() => card.dragEnable, what: "the manpower for the card");
            Drag(card, new Vector3(-25, 0, -10));
            Frames(2);
            var squad = Squad.allInstances.Last(q => q.team == 0);
            var digIn = Slot(b => b.TypeCommand == CommandModule.CommandManager.CommandTypes.COMMAND_DIG_IN);
            Until(() => digIn.dragEnable, what: "the command points");
            float points = Match.GetCommandPoints(0);
            Drag(digIn, squad.leaderCharacter.transform.position, new Vector2(0, 50));   // the dig-in card dropped on the squad
            Frames(2);
            Assert.True(squad.isInCover);
            Assert.Equal(points - CommandModule.CommandManager.GetCommandStats(digIn.TypeCommand, digIn._command.Level).DeployCost, Match.GetCommandPoints(0));
        }

        [Fact]
        public void NoMansLandHeldByTheBotShellsThePlayersHq()
        {
            RankedBotMatch();   // the player deploys nothing: the bot's squads take both sections
            // The player deploys nothing, so the bot comes to hold No-Man's-Land, which makes its
            // HQ shell the player's HQ.
            Until(() => Match.NMLOwnerTeam == 1, 3000, "the bot holding No-Man's-Land");
            Until(() => UnityEngine.Object.FindObjectOfType<Grenade>() != null, 600, "the bot HQ's shell");
            var shell = UnityEngine.Object.FindObjectOfType<Grenade>();
            Assert.True(shell.transform.position.x > 0, "launched at " + shell.transform.position);   // from the bot's HQ, east
            float health = Building_HQ.team0.health;
            Until(() => shell == null, 300, "the shell's landing");
            // The range accepts any health from 0 up to one ArtilleryDamage below the start, so
            // more than one hit also passes.
            Assert.InRange(Building_HQ.team0.health, 0, health - Building_HQ.team1.BuildingStats.ArtilleryDamage);
            // The bot's HQ takes no damage.
            Assert.Equal(Building_HQ.team1.maxHealth, Building_HQ.team1.health);
        }

        [Fact]
        public void BotDeploysSquadsOfItsOwn()
        {
            RankedBotMatch();
            // The test waits for a team-1 squad that has at least one character.
            Until(() => Squad.allInstances.Any(q => q != null && q.team == 1 && q.characters.Count > 0), 1200, "a bot squad");
        }

        /// <summary>The HUD's card button (unit slots, then command slots) that holds the card.</summary>
        static CardSelectionButton Slot(Func<CardSelectionButton, bool> card)
        {
            var hud = GUIManager.instance.ingamePanel.GetComponent<CardSelection>();
            // Unit slots are searched before command slots. First throws if no button matches,
            // which fails the test.
            return hud.UnitCardGrid.GetComponentsInChildren<CardSelectionButton>().Concat(hud.CommandCardGrid.GetComponentsInChildren<CardSelectionButton>()).First(card);
        }

        /// <summary>Drags the card from its slot and lets go over the spot of the field (minus the offset that the drop adds),
        /// as the event system calls the button.</summary>
        internal static void Drag(CardSelectionButton card, Vector3 spot, Vector2 offset = default)
        {
            // The cast to Vector2 drops the screen depth. The offset is subtracted because the
            // card's drop adds it back.
            var data = new PointerEventData(null) { position = (Vector2)Camera.main.WorldToScreenPoint(spot) - offset };
            // Begin, drag and end are called in the same order as the event system, all with the
            // same pointer data.
            card.OnBeginDrag(data);
            card.OnDrag(data);
            card.OnEndDrag(data);
        }

        [Fact]
        public void CardDraggedFromTheHudFightsTheMatchToItsEnd()
        {
            RankedBotMatch();
            var card = Slot(b => b._card != null);
            var type = card.TypeUnit;
            // The test waits for both the button and the match's manpower to cover the unit's
            // deploy cost.
            Until(() => card.dragEnable && Match.GetManPower(0) >= CharacterManager.GetDeployCost(type), what: "the manpower for the card");
            float manpower = Match.GetManPower(0);
            Drag(card, new Vector3(-7.5f, 0, 20));   // onto the first No-Man's-Land section
            Frames(2);
            var squad = Squad.allInstances.Last(q => q.team == 0);   // the bot deploys too
            Assert.Equal(type, squad.NetworkType);
            Assert.Equal(CharacterManager.GetUnitCount(type), squad.characters.Count);
            Assert.All(squad.characters, c => Assert.True(c.isClient && c.health > 0 && c.health == c.maxHealth));
            // The range allows 0.5 above the exact difference, for manpower that accrues over the
            // two frames since the drop.
            Assert.InRange(Match.GetManPower(0), 0, manpower - CharacterManager.GetDeployCost(type) + 0.5f);
            var start = squad.characters.ToDictionary(c => c, c => c.transform.position);
            var seen = new HashSet<Character>();
            var owners = new HashSet<int>();
            float moved = 0;
            // The loop runs up to 1000 steps of 0.25 while there is no result. Each step records
            // every character seen and the owners of both No-Man's-Land sections.
            for (int i = 0; i < 1000 && !Match.resultSequence; i++)
            {
                FrameLoop.Step(0.25f);
                seen.UnionWith(Character.allInstances);
                // This is the furthest any squad member has moved from its drop position. A
                // destroyed character counts as 0.
                moved = Math.Max(moved, start.Max(p => p.Key != null ? Vector3.Distance(p.Key.transform.position, p.Value) : 0));
                owners.Add(Match.FirstNMLSectionCurrentOwnerTeam);
                owners.Add(Match.SecondNMLSectionCurrentOwnerTeam);
            }
            Assert.True(moved > 10, "moved " + moved);
            Assert.Contains(seen, c => c == null || !c.isAlive);
            // Any value of 0 or above is a team, so at least one section was held at some point.
            Assert.Contains(owners, o => o >= 0);
            Assert.True(Match.resultSequence);
            bool bothStand = Building_HQ.team0.isAlive && Building_HQ.team1.isAlive;
            // Example: if both HQs stand and team 0 holds No-Man's-Land, then won is true and lost
            // is false. If neither HQ falls and neither side holds it, both are false.
            bool won = !Building_HQ.team1.isAlive || bothStand && Match.NMLOwnerTeam == 0, lost = !Building_HQ.team0.isAlive || bothStand && Match.NMLOwnerTeam == 1;
            Assert.True(!bothStand || Building_HQ.team0.health < Building_HQ.team0.maxHealth || Building_HQ.team1.health < Building_HQ.team1.maxHealth, "no HQ damaged");
            Served("POST /matchmanager/end/");
            // The end request adds one to matches_won or to matches_lost, or to neither when the
            // result is neither.
            Assert.Equal(won ? 1 : 0, (int)ServerPlayer["matches_won"]);
            Assert.Equal(lost ? 1 : 0, (int)ServerPlayer["matches_lost"]);
            Until(() => GUIManager.instance.BattleResultsPanel.activeSelf, what: "the results");
            // Once the results show, the client's gold equals the gold the server applied.
            Assert.Equal((int)ServerPlayer["gold"], ProfileManager.m_PlayerGold);
            AssertNoException();
        }

        [Fact]
        public void RallyTapMovesTheSquad()
        {
            RankedBotMatch();
            var card = Slot(b => b._card != null);
            Until(() => card.dragEnable && Match.GetManPower(0) >= CharacterManager.GetDeployCost(card.TypeUnit), what: "the manpower for the card");
            var spot = new Vector3(-25, 0, -10);
            Drag(card, spot);
            Frames(2);
            var squad = Squad.allInstances.Last(q => q.team == 0);
            // The squad first walks to the drop point, so the rally move afterwards can be
            // measured from there.
            Until(() => ToolKit.Distance2D(squad.leaderCharacter.transform.position, spot) < 2, 600, "the squad at the card's drop");
            var rally = Slot(b => b.TypeCommand == CommandModule.CommandManager.CommandTypes.COMMAND_RALLY);
            Until(() => Match.GetCommandPoints(0) >= CommandModule.CommandManager.GetCommandStats(rally._command.Type, rally._command.Level).DeployCost, what: "the command points");
            Drag(rally, squad.leaderCharacter.transform.position, new Vector2(0, 50));   // the drop adds the drag offset
            // The rally card arms an order that waits for a tap on the field.
            Assert.NotNull(Orders.OrderFactory.m_preActivatedOrder);
            var point = new Vector3(-35, 0, -30);
            // A single touch ending at the rally point is supplied to the HUD. Input.touches is
            // cleared after the call so later frames see no touch.
            Input.touches = new[] { new Touch { position = Camera.main.WorldToScreenPoint(point), phase = TouchPhase.Ended } };
            GUIManager.instance.ingamePanel.GetComponent<BattleHUD>().OnRallyPositionTapped();
            Input.touches = null;
            Frames(2);
            // Every member of the squad is rallying before the test waits for them to reach the
            // point.
            Assert.All(squad.characters, c => Assert.True(c.IsRallying));
            Until(() => squad.characters.All(c => ToolKit.Distance2D(c.transform.position, point) < 4), 600, "the squad at the rally point");
        }
    }
}
