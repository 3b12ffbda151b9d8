// Jobs that wait for the animations the start declares (Start/Animations.cs): the battle HUD's reveal in the tutorial
// match (played through its steps to its end and back to the lobby) and the results screen after a ranked match. (The
// achievement popup, the live-event reward panel and the raid reward claim wait for theirs in AchievementTests and
// EventTests.)
using System;
using System.Linq;
using CharacterModule;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    public class AnimationTests : GameTest
    {
        static void UntilStarted() => Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 1500, "the match start");

        static string Errors() { lock (Harness.Log) return string.Join("\n", Harness.Log.Where(l => l.StartsWith("Exception") || l.StartsWith("Error: AnimationEvent"))); }

        /// <summary>The first unit card or command card shown on the HUD that can be dragged now, or null.</summary>
        static CardSelectionButton Playable(bool command)
        {
            var hud = GUIManager.instance.ingamePanel.GetComponent<CardSelection>();
            return (command ? hud.CommandCardGrid : hud.UnitCardGrid).GetComponentsInChildren<CardSelectionButton>()
                .FirstOrDefault(b => b.gameObject.activeInHierarchy && b.dragEnable && (command ? b._command != null : b._card != null));
        }

        /// <summary>Taps the results screen on through its result and rewards, back to the lobby without the host.</summary>
        static void QuitResults()
        {
            var panel = GUIManager.instance.BattleResultsPanel.GetComponent<BattleResultsPanel>();
            Until(() => panel.gameObject.activeInHierarchy, what: "the results");
            Until(() => Harness.Get<bool>(panel, "_canContinue"), what: "the result's animation");
            panel.QuitResults();   // the rewards
            Assert.False(Harness.Get<bool>(panel, "_canContinue"));
            Until(() => Harness.Get<bool>(panel, "_canContinue"), what: "the rewards' animation");
            panel.QuitResults();
            Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Start.Scenes.Lobby && !NetworkServer.active, what: "the lobby");
            Frames(2);
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
            Assert.False(GUIManager.instance.BattleResultsPanel.activeSelf);
        }

        [Fact]
        public void TutorialMatchPlaysThroughItsStepsToTheLobby()
        {
            Boot(tutorialDone: false);
            UntilStarted();
            Assert.Equal(MatchCategory.Tutorial, NGNetworkManager.instance._matchCategory);
            Assert.True(MatchManager.instance.TutorialFTUEIsActive);
            var tutorial = (BaseTutorial)TutorialManager.Instance.CurrentTutorial;
            var npc = GUIManager.instance.npcDialogue.GetComponent<NPCDialoguePanel>();
            bool Step(TutorialSteps step)
            {
                if (npc.gameObject.activeInHierarchy) npc.OnClickButton();   // the player taps the guide's dialogue away
                return tutorial.CurrentDisplayedStep == (int)step;
            }
            Until(() => Step(TutorialSteps.FTUE_SHOW_HOW_TO_SPAWN_UNITS), 900, "the deploy prompt");
            Assert.True(BattleHUD.Instance.Deployed);
            var pointer = Harness.Get<GameObject>(Harness.Get<TutorialUI>(TutorialManager.Instance, "_ui"), "CurrentTutorialIndicator").GetComponent<TweenToPosition>();
            Until(() => Harness.Get<bool>(pointer, "_moving"), 60, "the pointer's deploy animation");
            Until(() => Playable(false) != null, what: "a card to deploy");
            BattleTests.Drag(Playable(false), new Vector3(-20, 0, 0));
            Until(() => Step(TutorialSteps.FTUE_COMMANDS_EXPLAINED_DURING_DRAG), 900, "the command prompt");
            Until(() => Playable(true) != null, what: "the command the tutorial asks for");
            Assert.Equal(CommandModule.CommandManager.CommandTypes.COMMAND_BOMB_DROP, Playable(true).TypeCommand);
            BattleTests.Drag(Playable(true), Character.allInstances.First(c => c.team == 1).transform.position, new Vector2(0, 50));   // onto the enemy squad
            Until(() => Step(TutorialSteps.FTUE_WAITING_FOR_BATTLE_END), 900, "the last step");
            for (int i = 0; i < 2000 && !MatchManager.instance.resultSequence; i++)
            {   // the player deploys each card it can pay towards the enemy HQ
                if (Playable(false) is CardSelectionButton card) BattleTests.Drag(card, new Vector3(-20, 0, 0));
                FrameLoop.Step(0.25f);
            }
            Assert.False(Building_HQ.team1.isAlive);
            Served("POST /matchmanager/end/");
            Assert.True((bool)ServerPlayer["tutorial_first_battle_completed"]);   // stored: a new start does not send the player back into it
            QuitResults();
            Assert.False(TutorialManager.Instance.IsInFTUETutorial());
            Assert.Equal("", Errors());
        }

        [Fact]
        public void RankedMatchResultsQuitToTheMainMenu()
        {
            Boot();
            GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>().OnBattleClicked();
            UntilStarted();
            for (int i = 0; i < 200 && !MatchManager.instance.resultSequence; i++) FrameLoop.Step(1f);   // the match runs out
            QuitResults();
            Assert.Equal("", Errors());
        }
    }
}
