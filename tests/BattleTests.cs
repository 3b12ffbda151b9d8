// Jobs of matchmaking and the battle (gaps/jobs.md §16, §17): a match set up from the menus reaches
// MatchManager.StartMatch on the local host; deployed squads spawn; damage, deaths and the match's end
// with the rewards the server applies.
using System;
using System.Linq;
using PlayerUnitsModule;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    public class BattleTests : GameTest, IDisposable
    {
        /// <summary>Stops the local host (the network statics outlive FrameLoop.Reset).</summary>
        void IDisposable.Dispose()
        {
            if (NetworkServer.active) { NetworkManager.singleton?.StopHost(); Frames(3); }   // the match's objects go as after a match
            NetworkServer.Reset();
            NetworkClient.ShutdownAll();
            NetworkPlayerHub.ClearNetworkPlayers();
            Dispose();
        }

        public BattleTests() { Squad.allInstances.RemoveAll(q => q == null); }   // squads of an earlier test, dropped by FrameLoop.Reset

        static MatchManager Match => MatchManager.instance;

        static void UntilStarted() => Until(() => Match != null && Match.matchStarted, 1500, "the match start");

        /// <summary>Boots a player who finished the tutorial and starts a ranked battle (no master server: a bot match).</summary>
        void RankedBotMatch()
        {
            Boot();
            GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>().OnBattleClicked();
            UntilStarted();
        }

        [Fact]
        public void RankedBattleFallsBackToABotMatch()
        {
            RankedBotMatch();
            Assert.Equal(MatchCategory.RankedBotMatch, NGNetworkManager.instance._matchCategory);
            Assert.Equal(0, Squad.playerInstance.team);
            Assert.StartsWith("RANKED_BOT_", NetworkPlayerHub.GetPlayerByTeam(1).Id);
            Assert.True(Building_HQ.team0.isAlive && Building_HQ.team1.isAlive);
            Served("POST /matchmanager/start/");
        }

        [Fact]
        public void NewPlayerStartsInTheTutorialMatch()
        {
            Boot(tutorialDone: false);
            UntilStarted();
            Assert.Equal(MatchCategory.Tutorial, NGNetworkManager.instance._matchCategory);
            Assert.True(Match.TutorialFTUEIsActive);
        }

        [Fact]
        public void CampaignBattleStartsTheSelectedMission()
        {
            Boot(change: p => p["campaign_progress"] = 1020, settle: false);   // the tutorial's battles are behind a player who finished it
            Until(() => PlayerUnitsManager.playerBattleDeckLoaded, what: "the battle deck");
            var menu = GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>();
            GUIManager.instance.ChangeTo(GUIManager.Panel.CampaignMenu);
            Until(() => CampaignItem.m_SelectedItem != null, 60, "a selected campaign battle");
            Assert.Contains(CampaignItem.m_SelectedItem, menu.m_CampaignGrid.GetComponentsInChildren<CampaignItem>());   // the list shown in the menu
            lock (Harness.Log) Assert.DoesNotContain(Harness.Log, l => l.StartsWith("Exception"));
            Until(() => StaminaManager.instance.currentStaminaAmount >= 0, what: "the energy");   // its reply may come after the deck's
            menu.OnBattleClicked();
            UntilStarted();
            Assert.Equal(MatchCategory.CampaignMatch, NGNetworkManager.instance._matchCategory);
            Assert.Equal(CampaignItem.m_SelectedItem.GetSceneName(), UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(MatchManager.m_CampaignBattleData.BattleDuration, Harness.Get<float>(Match, "battleLength"));
        }

        [Fact]
        public void BackButtonLeavesTheMatchForTheLobby()
        {
            RankedBotMatch();
            NGNetworkManager.instance.GoBackButton();
            Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Start.Scenes.Lobby && !NetworkServer.active, what: "the lobby");
            Assert.Null(MatchManager.instance);
        }

        [Fact]
        public void BackButtonEndsOnTheMainMenu()
        {
            RankedBotMatch();
            NGNetworkManager.instance.GoBackButton();
            Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Start.Scenes.Lobby && !NetworkServer.active, what: "the lobby");
            Frames(2);
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
            Assert.True(GUIManager.instance.mainMenuPanel.activeInHierarchy);
        }

        [Fact]
        public void DeployedSquadSpawnsItsCharactersForItsManpower()
        {
            RankedBotMatch();
            var card = PlayerUnitsManager.PlayerBattleDeckUnits[0];
            Until(() => Match.GetManPower(0) >= CharacterModule.CharacterManager.GetDeployCost(card.Type), what: "the manpower for a card");
            float manpower = Match.GetManPower(0);
            Squad.playerInstance.SpawnSquadAt(card, new Vector3(0, 0, -30), new Vector3(0, 0, 0), NetworkInstanceId.Invalid);
            Frames(2);
            var squad = Squad.allInstances.Last(q => q.team == 0);   // the bot deploys too
            Assert.Equal(card.Type, squad.NetworkType);
            Assert.True(squad.isClient && squad.team == 0);
            Assert.Equal(CharacterModule.CharacterManager.GetUnitCount(card.Type), squad.characters.Count);
            Assert.All(squad.characters, c => Assert.True(c.isClient && c.health > 0 && c.health == c.maxHealth));
            Assert.InRange(Match.GetManPower(0), 0, manpower - CharacterModule.CharacterManager.GetDeployCost(card.Type) + 0.5f);
        }

        [Fact]
        public void CommandCardSpawnsItsAgents()
        {
            RankedBotMatch();
            var command = PlayerCommandsModule.PlayerCommandsManager.PlayerBattleDeckCommands.First(c => !CommandModule.CommandManager.IsReinforcements(c.Type) && Orders.OrderFactory.GetOrder(CommandModule.CommandManager.GetCommandStats(c.Type, c.Level)) == null);   // rally and dig-in are orders
            var card = PlayerUnitsManager.PlayerBattleDeckUnits[0];
            for (int i = 0; i < 10 && Match.GetCommandPoints(0) < CommandModule.CommandManager.GetCommandStats(command.Type, command.Level).DeployCost; i++)
            {   // each unit deployed earns a command point
                Until(() => Match.GetManPower(0) >= CharacterModule.CharacterManager.GetDeployCost(card.Type), what: "the manpower for a card");
                Squad.playerInstance.SpawnSquadAt(card, Vector3.zero, Vector3.zero, NetworkInstanceId.Invalid);
            }
            float points = Match.GetCommandPoints(0);
            Squad.playerInstance.SpawnCommandAt(command, new Vector3(0, 0, 10));
            Until(() => UnityEngine.Object.FindObjectsOfType<CommandAgent>().Any(), 300, "the command's agents");
            var agents = UnityEngine.Object.FindObjectsOfType<CommandAgent>();
            Assert.Equal(points - CommandModule.CommandManager.GetCommandStats(command.Type, command.Level).DeployCost, Match.GetCommandPoints(0));
            Assert.All(agents, a => Assert.Equal(command.Type, a.commandType));
        }

        [Fact]
        public void DigInOrderTakesCoverNearby()
        {
            RankedBotMatch();
            Squad.playerInstance.SpawnSquadAt(PlayerUnitsManager.PlayerBattleDeckUnits[0], Vector3.zero, Vector3.zero, NetworkInstanceId.Invalid);
            Frames(2);
            var squad = Squad.allInstances.Last(q => q.team == 0);
            var digIn = PlayerCommandsModule.PlayerCommandsManager.PlayerBattleDeckCommands.First(c => c.Type == CommandModule.CommandManager.CommandTypes.COMMAND_DIG_IN);
            float points = Match.GetCommandPoints(0);
            var hud = GUIManager.instance.ingamePanel.GetComponent<CardSelection>();
            Assert.True((bool)Harness.Call(hud, "GiveOrder", digIn, squad.leaderCharacter.transform.position));   // the dig-in card dropped on the squad
            Frames(2);
            Assert.True(squad.isInCover);
            Assert.Equal(points - CommandModule.CommandManager.GetCommandStats(digIn.Type, digIn.Level).DeployCost, Match.GetCommandPoints(0));
        }

        [Fact]
        public void BotDeploysSquadsOfItsOwn()
        {
            RankedBotMatch();
            Until(() => Squad.allInstances.Any(q => q != null && q.team == 1 && q.characters.Count > 0), 1200, "a bot squad");
        }

        [Fact]
        public void ShotDamagesTheEnemyHQ()
        {
            RankedBotMatch();
            Squad.playerInstance.SpawnSquadAt(PlayerUnitsManager.PlayerBattleDeckUnits[0], Vector3.zero, new Vector3(0, 0, 45), NetworkInstanceId.Invalid);
            Frames(2);
            var shooter = Squad.allInstances.Last(q => q.team == 0).characters[0];
            float health = Building_HQ.team1.health;
            shooter.cachedBehaviourTree.SetVariable("target", (BehaviorDesigner.Runtime.SharedGameObject)Building_HQ.team1.gameObject);   // as its tree's target search does
            shooter.shootAI.ShootEvent();   // the shot animation's event
            Frames(30);
            Assert.True(Building_HQ.team1.health < health, "HQ health " + Building_HQ.team1.health + " of " + health);
        }

        [Fact]
        public void KilledSquadIsRemoved()
        {
            RankedBotMatch();
            Squad.playerInstance.SpawnSquadAt(PlayerUnitsManager.PlayerBattleDeckUnits[0], Vector3.zero, Vector3.zero, NetworkInstanceId.Invalid);
            Frames(2);
            var squad = Squad.allInstances.Last(q => q.team == 0);
            var characters = squad.characters.ToList();
            foreach (var c in characters) c.TakeDamage(c.maxHealth + 1, Building_HQ.team1);
            Assert.All(characters, c => Assert.False(c.isAlive));
            Assert.False(squad.isAlive);
            Until(() => squad == null && characters.All(c => c == null), 600, "the dead squad's removal");
            Assert.False(Match.resultSequence);   // units dying do not end the match
        }

        [Fact]
        public void EnemyHQDestroyedWinsTheMatch()
        {
            RankedBotMatch();
            int gold = (int)ServerPlayer["gold"];
            Building_HQ.team1.TakeDamage(1e6f, Squad.playerInstance);
            var answer = Served("POST /matchmanager/end/");
            Assert.Equal(1, (int)ServerPlayer["matches_won"]);
            Assert.Equal(gold + (int)answer["winner"]["gold"], (int)ServerPlayer["gold"]);
            Until(() => GUIManager.instance.BattleResultsPanel.activeSelf, what: "the results");
            Assert.Equal((int)ServerPlayer["gold"], ProfileManager.m_PlayerGold);
        }

        [Fact]
        public void OwnHQDestroyedLosesTheMatch()
        {
            RankedBotMatch();
            int xp = (int)ServerPlayer["xp"];
            Building_HQ.team0.TakeDamage(1e6f, null);
            var answer = Served("POST /matchmanager/end/");
            Assert.Equal(1, (int)ServerPlayer["matches_lost"]);
            Assert.Equal(xp + (int)answer["loser"]["xp"], (int)ServerPlayer["xp"]);
            Until(() => GUIManager.instance.BattleResultsPanel.activeSelf, what: "the results");
        }

        [Fact]
        public void TimeOutEndsTheMatch()
        {
            RankedBotMatch();
            for (int i = 0; i < 200 && !Match.resultSequence; i++) FrameLoop.Step(1f);
            Assert.True(Match.TimeRunOut);
            Served("POST /matchmanager/end/");
            Until(() => GUIManager.instance.BattleResultsPanel.activeSelf, what: "the results");
        }
    }
}
