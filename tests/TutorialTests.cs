// Jobs of the lobby tutorials: the lobby step that follows the tutorial battle, its skip when the
// player cannot pay the chest it teaches, and the finish that saves every tutorial flag.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TutorialTests : GameTest
    {
        /// <summary>A player who has won the tutorial battle and done nothing else, named so that the load saves nothing.</summary>
        void BootAfterTheTutorialBattle(int silverKeys) =>
            Boot(tutorialDone: false, change: p => { p["tutorial_first_battle_completed"] = true; p["name"] = "Tester"; p["silver_keys"] = silverKeys; });

        [Fact]
        public void AfterTheTutorialBattleTheLobbyStartsTheMainMenuStep()
        {
            BootAfterTheTutorialBattle(silverKeys: 100);
            Until(() => TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEMainMenu, what: "the main-menu tutorial");
            Assert.True(GUIManager.instance.mainMenuPanel.activeSelf);
            Assert.False(TutorialManager.Instance.IsInFTUETutorial());
        }

        [Fact]
        public void MainMenuStepIsSkippedAndSavedWhenThePlayerCannotPayItsChest()
        {
            BootAfterTheTutorialBattle(silverKeys: 0);
            Until(() => TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUECardCollectionMenu, what: "the next tutorial");
            Assert.True(ProfileManager.m_TutorialMainMenuCompleted);
            Until(() => (bool)ServerPlayer["tutorial_main_menu_completed"], what: "the save");
        }

        [Fact]
        public void FinishingTheTutorialsSavesEveryFlag()
        {
            BootAfterTheTutorialBattle(silverKeys: 100);
            TutorialManager.Instance.SetFTUETutorialsCompleted();
            Assert.False(TutorialManager.Instance.IsInTutorial());
            Until(() => ServerPlayer.Where(kv => kv.Key.StartsWith("tutorial_")).All(kv => (bool)kv.Value), what: "the saved flags");
        }
    }
}
