// Jobs that wait for the animations the start declares (Start/Animations.cs): the battle HUD's reveal in the tutorial
// match and the results screen after a ranked match. (The achievement popup, the live-event reward panel and the raid
// reward claim wait for theirs in AchievementTests and EventTests.)
using System;
using System.Linq;
using PlayerUnitsModule;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    public class AnimationTests : GameTest, IDisposable
    {
        void IDisposable.Dispose()
        {
            if (NetworkServer.active) { NetworkManager.singleton?.StopHost(); Frames(3); }
            NetworkServer.Reset();
            NetworkClient.ShutdownAll();
            NetworkPlayerHub.ClearNetworkPlayers();
            Dispose();
        }

        static void UntilStarted() => Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 1500, "the match start");

        static string Errors() { lock (Harness.Log) return string.Join("\n", Harness.Log.Where(l => l.StartsWith("Exception") || l.StartsWith("Error: AnimationEvent"))); }

        [Fact]
        public void TutorialMatchPassesTheDeployStepOnceTheHudIsRevealed()
        {
            Boot(tutorialDone: false);
            UntilStarted();
            var tutorial = (BaseTutorial)TutorialManager.Instance.CurrentTutorial;
            var npc = GUIManager.instance.npcDialogue.GetComponent<NPCDialoguePanel>();
            Until(() =>
            {
                if (npc.gameObject.activeInHierarchy) npc.OnClickButton();   // the player taps the guide's dialogue away
                return tutorial.CurrentDisplayedStep == (int)TutorialSteps.FTUE_SHOW_HOW_TO_SPAWN_UNITS;
            }, 900, "the deploy prompt");
            Assert.True(BattleHUD.Instance.Deployed);
            var pointer = Harness.Get<GameObject>(Harness.Get<TutorialUI>(TutorialManager.Instance, "_ui"), "CurrentTutorialIndicator").GetComponent<TweenToPosition>();
            Until(() => Harness.Get<bool>(pointer, "_moving"), 60, "the pointer's deploy animation");
            var card = PlayerUnitsManager.PlayerBattleDeckUnits[0];
            Squad.playerInstance.SpawnSquadAt(card, new Vector3(-45, 0, 0), Vector3.zero, NetworkInstanceId.Invalid);   // as the HUD's card drag ends (CardSelection.OnUnitDragEnd)
            Until(() => tutorial.CurrentTutorialStep > (int)TutorialSteps.FTUE_SHOW_HOW_TO_SPAWN_UNITS, 300, "the next step");
            Assert.Equal("", Errors());
        }

        [Fact]
        public void RankedMatchResultsQuitToTheMainMenu()
        {
            Boot();
            GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>().OnBattleClicked();
            UntilStarted();
            for (int i = 0; i < 200 && !MatchManager.instance.resultSequence; i++) FrameLoop.Step(1f);   // the match runs out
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
            Assert.Equal("", Errors());
        }
    }
}
