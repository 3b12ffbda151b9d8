using UnityEngine;
using I2.Loc;

/// <summary>
/// Tutorial state machine driven by repeated Run calls; CurrentTutorialStep selects the stage and
/// CurrentDisplayedStep lagging behind it marks a stage whose one-time setup has not run yet.
/// </summary>
public class TutorialFTUEFirstActCompletion : BaseTutorial {

    private bool _isCompleted;
    private bool _hasBeenInitialized;
    private UITutorialHelper TutorialHelper { get; set; }
    private CardCollectionMenu CardCollectionMenuPanel { get; set; }
    private CardStatsPanel CardStatsMenuPanel { get; set; }

    private ProgressBar LobbyMenuProgressBar;

    /// <summary>
    /// how many progress bars are to be played at this point of tutorial ( 2 for act 2, 3 for act 3)
    /// </summary>
    private int progressBarCount;

    public override bool IsCompleted()
    {
        return _isCompleted;
    }

    public override void Run()
    {
        // Initialize only sets _hasBeenInitialized after the chest config is loaded, so it is
        // retried on every Run until then.
        if (!_hasBeenInitialized)
        {
            Initialize();
        }

        //active only when the tutorial manager has been initialized
        if (!_hasBeenInitialized)
        {
            //disable campaign buttons
            LobbyMainMenu.instance.TutorialSetOverlayVisibility(true);
            GUIManager.instance.SetSubMenuButtonsState(false);
            return;
        }

        if (GUIManager.instance == null || TutorialHelper == null)
        {
            return;
        }

        // Only at step 0, resume from saved campaign progress: 1010 means the first of the two
        // battles is already won and jumps to the post-battle bar at step 3; 1020 means both are
        // won and jumps to the achievement step 8. Any other value starts from step 0.
        if (CurrentTutorialStep == 0)
        //check if act 2 was already completed or is undergoing
        {
            switch (ProfileManager.m_CampaignProgress)
            {
                case 1010: CurrentTutorialStep = 3;
                    progressBarCount = 2; //do two progress bars
                    break;
                case 1020: CurrentTutorialStep = 8;
                    progressBarCount = 3; //do three progress bars
                    break;
            }
        }

        // Steps 0 to 7 cover the two battles, so the engage button is re-highlighted whenever the
        // campaign menu is open with no indicator showing.
        if (CurrentTutorialStep < 8)
            HighlightEngageButton();


        // Order of stages: bar fill, 1010 battle, bar fill, name input, 1020 battle, bar fill,
        // graduation achievement, reward intro, chest menu, premium chest unlock, restore menus,
        // end.
        switch (CurrentTutorialStep)
        {
            case 0:
                WaitForMainMenu();
                break;
            case 1:
                WaitForBattleDialogue();
                break;
            case 2:
                WaitForCampaignProgress(1010);
                break;
            case 3:
                WaitForMainMenu();
                break;
            case 4:
                WaitForPlayerName();
                break;
            case 5:
                WaitForBattleDialogue();
                break;
            case 6:
                WaitForCampaignProgress(1020);
                break;
            case 7:
                WaitForMainMenu();
                break;
            case 8:
                WaitForAchievement();
                break;
            case 9:
                AlmostThereWaitForMainMenu();
                break;
            case 10:
                HighlightChestMenuButton();
                break;
            case 11:
                ShowEliteChest();
                break;
            case 12:
                HighlightUnlockButton();
                break;
            case 13:
                FinalWaitForMainMenu();
                break;
            case 14:
                EndTutorial();
                break;
        }
    }

    /// <summary>
    /// Forcibly disables the tutorial UI's and re-enables user control over the UI.
    /// </summary>
    public override void ForceEndTutorial()
    {
        EndTutorial();
    }

	/// <summary>
	/// Every advance also hides any NPC dialogue or memo, clears indicators and unpauses a match,
	/// so no stage inherits the previous stage's popups.
	/// </summary>
	public override void AdvanceTutorial ()
	{
		base.AdvanceTutorial ();
		GUIManager.instance.ShowNPCDialogueMemo (false);
		GUIManager.instance.ShowNPCDialogue (false, string.Empty);
		TutorialHelper.ClearTutorialIndicators ();
		PauseGame (false);
	}

    /// <summary>
    /// Congratulates the player for becoming the new Lieutenant
    /// </summary>
    private void CongratulateThePlayer()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, "Excellent work, Commander. Wait... Oh no! What's this?");
        }
    }

    /// <summary>
    /// Shows the note from Colonel Flower
    /// </summary>
    private void ShowWarlandHQMemo()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, string.Empty);
            GUIManager.instance.ShowNPCDialogueMemo(true);
        }
    }

    /// <summary>
    /// Warns the player that the Renegades are advancing
    /// </summary>
    private void YellAtThePlayer()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, "I just received word that the Renegades are advancing on our territory!");
        }
    }

    /// <summary>
    /// Highlights the home menu buttonthen advance to the next step when the player goes back to the home menu.
    /// </summary>
    private void HighlightHomeMenuButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForMainMenu = true;
            TutorialHelper.ShowBottomMenuButtonIndicator(GUIManager.Panel.MainMenu);
            GUIManager.instance.SetSubMenuButtonsState(false, GUIManager.Panel.MainMenu);
        }
    }

    /// <summary>
    /// Pause / unpause game.
    /// </summary>
    /// <param name="state">If set to <c>true</c> state.</param>
    private void PauseGame(bool state)
    {
        // Pausing only applies inside a match; in the lobby there is nothing to pause.
        if (MatchManager.instance == null)
        {
            return;
        }

        TutorialManager.Instance.TutorialPaused = state;
        TutorialManager.Instance.DisableUnitSpawn = state;
        ClearDraggedCard();
    }

    /// <summary>
    /// Removes the card the player is drapping at the moment so that they can't keep placing down a card during a popup dialogue.
    /// </summary>
    private void ClearDraggedCard()
    {
        if (!CardSelectionDragDrop.isDragging)
        {
            return;
        }

        CardSelectionDragDrop.ResetDrag();
    }

    /// <summary>
    /// Tells the campaign progress bar in the early Lobby to give the player their skill request.
    /// </summary>
    private void ProgressTutorialBar()
    {
        if (LobbyMenuProgressBar == null)
        {
            LobbyMainMenu.instance.TutorialSetOverlayVisibility(false);
            AdvanceTutorial();
            return;
        }

        // Bars are filled starting from index 4.
        int barFillFrom = 4;

        // Bar count follows saved progress: 1000 gives 2, 1010 gives 3, 1020 gives 4, anything
        // else 2. This overrides the value set at step 0 in Run.
        switch (ProfileManager.m_CampaignProgress)
        {
            case 1000: {
                    progressBarCount = 2;
                    break;
                 }
            case 1010: {
                   //since m_CampaignProgress is changed and saved when the battle is finished, this should be the bar that is filled AFTER the battle,
                   // so it's taken multiple times per playthrough of this single tutorial
                   progressBarCount = 3;
                   break;//do three progress bars 
                }
            case 1020: {
                    progressBarCount = 4;
                   break;
                }
            default: {
                   progressBarCount = 2;
                   break;
                }
        }

        // The play button stays disabled until the fill animation completes, so a new battle
        // cannot start mid-animation.
        LobbyMainMenu.instance.CampaignPlayButton.interactable = false;
        LobbyMenuProgressBar.OnProgressComplete += ContinueAfterProgressFill;
        // Example: at progress 1010, progressBarCount is 3, so the fill starts at bar 2 and uses a
        // count of 3 over 1.5 seconds.
        LobbyMenuProgressBar.FillBarThroughTime(1.5f /*time to fill*/, progressBarCount - 1, //first bar to fill, so that bar 0 is the tutorial tribute
                                                progressBarCount, barFillFrom);
    }

    /// <summary>
    /// Continues the tutorial after the campaign bar has been filled and animation is finished.
    /// </summary>
    private void ContinueAfterProgressFill()
    {
        // Unsubscribe first, because ProgressTutorialBar subscribes again on every later bar fill
        // and a leftover handler would advance the tutorial twice.
        LobbyMenuProgressBar.OnProgressComplete -= ContinueAfterProgressFill;
        LobbyMainMenu.instance.TutorialSetOverlayVisibility(false);
        LobbyMainMenu.instance.CampaignPlayButton.interactable = true;

        //act 3 settings
        if (ProfileManager.m_CampaignProgress == 1020)
        {
            AnalyticsEventSender.SendTutorialStepEvent("Tutorial Battles complete", 18, 22);
        }
        AdvanceTutorial();
    }

    /// <summary>
    /// If the player hasn't given a name yet, this shows a name input box. Otherwise moves on.
    /// </summary>
    private void WaitForPlayerName()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            // A name equal to the device name or "<unknown>" counts as not chosen yet; any other
            // name skips the input step.
            if (ProfileManager.m_PlayerName != SystemInfo.deviceName && ProfileManager.m_PlayerName != "<unknown>")
            {
                AdvanceTutorial();
                return;
            }
            else
            {
                GUIManager.instance.SetSubMenuButtonsState(false);
                TutorialManager.Instance.IsWaitingForPlayerName = true;
                LobbyMainMenu.instance.TutorialShowNameInputField(true);
                AnalyticsEventSender.SendTutorialStepEvent("Player name input shown", 18, 14);
            }
        }

        // IsWaitingForPlayerName is cleared elsewhere once the name is submitted; this polls for
        // it on each Run.
        if (TutorialManager.Instance.IsWaitingForPlayerName == false)
        {
            GUIManager.instance.SetSubMenuButtonsState(true);
            LobbyMainMenu.instance.TutorialShowNameInputField(false);
            LobbyMainMenu.instance.playerNameInput.text = LocalizationManager.TreatAsName(ProfileManager.m_PlayerName);
            AnalyticsEventSender.SendTutorialStepEvent("Player name inputted", 18, 15);
            AdvanceTutorial();
        }
    }

    /// <summary>
    /// Waits for the battle dialogue to show.
    /// </summary>
    private void WaitForBattleDialogue()
    {
        // Dialogue waits until a campaign match has actually started and its battle data exists.
        if (MatchManager.instance == null || !MatchManager.instance.matchStarted)
        {
            return;
        }

        if (MatchManager.m_CampaignBattleData == null)
        {
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            // The match is paused and any dragged card dropped while the battle intro dialogue is
            // shown.
            PauseGame(true);
            CurrentDisplayedStep = CurrentTutorialStep;

            // Only battles 1010 and 1020 get a dialogue; any other index just pauses and marks the
            // step shown.
            if (MatchManager.m_CampaignBattleData.BattleIndex == 1010)
            {
                AnalyticsEventSender.SendTutorialStepEvent("Third battle start", 18, 11);
                AnalyticsEventSender.SendTutorialStepEvent("Flower Adams", 18, 12);
                GUIManager.instance.ShowNPCDialogue(true, ScriptLocalization.Get("Tutorial/FTUEFIRSTACTCOMPLETE_SKILL_TEST"));
            }
            else if (MatchManager.m_CampaignBattleData.BattleIndex == 1020)
            {
                AnalyticsEventSender.SendTutorialStepEvent("Fourth battle start", 18, 19);
                AnalyticsEventSender.SendTutorialStepEvent("Flower Adams", 18, 20);
                GUIManager.instance.ShowNPCDialogue(true, ScriptLocalization.Get("Tutorial/FTUEFIRSTACTCOMPLETE_FINAL_BATTLE"));
            }
        }
    }

    /// <summary>
    /// Highlights the start battle button in the campaign menu.
    /// </summary>
    private void HighlightEngageButton()
    {
        if (TutorialHelper.CurrentTutorialIndicator != null || GUIManager.CurrentPanel != GUIManager.Panel.CampaignMenu)
        {
            return;
        }
        CampaignMenu campaignMenu = GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>();
        // Passes null when the campaign menu has no battle button.
        TutorialHelper.ShowIndicatorOnRectTransform(!(campaignMenu.m_BattleButton != null) ? null : campaignMenu.m_BattleButton.transform as RectTransform);
    }

    /// <summary>
    /// Waits for the player to go back to the main menu.
    /// </summary>
    private void WaitForMainMenu()
    {
 
        // Runs each frame but does nothing until the main menu is the current panel.
        if (GUIManager.CurrentPanel != GUIManager.Panel.MainMenu)
        {
            return;
        }
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            LobbyMainMenu.instance.TutorialSetOverlayVisibility(true);
            GUIManager.instance.SetSubMenuButtonsState(true);

            // The progress bar is fetched fresh each time because the lobby menu can be rebuilt
            // between battles; if it is null, ProgressTutorialBar skips straight to the next step.
            LobbyMenuProgressBar = LobbyMainMenu.instance.GetTutorialProgressBar();
            CurrentDisplayedStep = CurrentTutorialStep;
            ProgressTutorialBar();
        }
    }

    /// <summary>
    /// Waits for story progression.
    /// </summary>
    private void WaitForCampaignProgress(int progressIndex)
    {
        // Progress is saved when a battle finishes, so this simply polls until the expected battle
        // index has been reached.
        if (ProfileManager.m_CampaignProgress == progressIndex)
        {
            if (progressIndex == 1020)
            {
                // Marks the boss win for this session; it is cleared again at step 9.
                TutorialManager.Instance.CompletedTutorialBossInThisSession = true;
            }
            AdvanceTutorial();
        }
    }

    /// <summary>
    /// waits for all achievements to be processed
    /// </summary>
    private void WaitForAchievement()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            // With pending achievements, they are processed once and the step is not advanced
            // here; the graduation check below is repeated on every Run.
            if(ProfileManager.waitingAchievement.Count > 0)
            {
                ProfileManager.Instance.CheckAchievementWaitingList();

                //display rewards 
                if(LobbyMainMenu.instance != null)
                    LobbyMainMenu.instance.ShowAchievementMedalsAmountNotificaiton(true);

            }
        }
        if (ProfileManager.waitingAchievement.Count == 0)
        {
            {
                ProfileManager.Achievement achiev = ProfileManager.Instance.GetAchievement(ProfileManager.ACHIEVEMENT_ID.GRADUATION);

                // A missing graduation achievement is treated like a completed one so the tutorial
                // cannot get stuck.
                if (achiev == null || achiev.IsCompleted())
                {
                    //display rewards 
                    if (LobbyMainMenu.instance != null)
                        LobbyMainMenu.instance.ShowAchievementMedalsAmountNotificaiton(true);

                    AdvanceTutorial();
                }  
            }
        }
    }

    /// <summary>
    /// Waits for the player to return to the home menu after playing.
    /// </summary>
    private void AlmostThereWaitForMainMenu()
    {
        if (GUIManager.CurrentPanel != GUIManager.Panel.MainMenu)
        {
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            LobbyMainMenu.instance.ShowTutorialState(false);
            GUIManager.instance.ShowNPCDialogue(true, ScriptLocalization.Get("Tutorial/FTUEFIRSTACTCOMPLETE_REWARD"));
            AnalyticsEventSender.SendTutorialStepEvent("Tutorial Reward sequence start", 18, 24);
            LobbyMainMenu.instance.TutorialRefreshRankedButton();
            // Only the chest menu button is left usable before the chest indicator appears.
            GUIManager.instance.SetSubMenuButtonsState(false, GUIManager.Panel.ChestMenu);
            LobbyMainMenu.instance.TutorialSetOverlayVisibility(true);
            TutorialManager.Instance.CompletedTutorialBossInThisSession = false;
            
            CurrentDisplayedStep = CurrentTutorialStep;
        }
    }

    /// <summary>
    /// Highlights the chest menu button to give the player the elite and premium chests
    /// </summary>
    private void HighlightChestMenuButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            // Both flags are reset before waiting on them, so leftover values from an earlier
            // session cannot skip the chest steps.
            TutorialManager.Instance.ChestMenuOpened = false;
            TutorialManager.Instance.PremiumChestUnlocked = false;
            TutorialHelper.ShowBottomMenuButtonIndicator(GUIManager.Panel.ChestMenu);
            AnalyticsEventSender.SendTutorialStepEvent("Chests menu indicator", 18, 25);
            CurrentDisplayedStep = CurrentTutorialStep;
        }

        if (TutorialManager.Instance.ChestMenuOpened)
        {
            ChestMenu chestMenu = GUIManager.instance.chestPanel.GetComponent<ChestMenu>();
            // Chest menu input stays off until the unlock button is highlighted in step 12.
            chestMenu.TutorialEnableInput(false);
            AdvanceTutorial();
        }
    }

    private void ShowEliteChest()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            ChestMenu chestMenu = GUIManager.instance.chestPanel.GetComponent<ChestMenu>();
            chestMenu.TutorialShowChestGold();
            // Advances on the same frame, so step 11 takes no player action.
            AdvanceTutorial();
        }
    }

    /// <summary>
    /// Highlights the unlock button in the chest menu and waits for the player to open it.
    /// </summary>
    private void HighlightUnlockButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            ChestMenu chestMenu = GUIManager.instance.chestPanel.GetComponent<ChestMenu>();
            chestMenu.SetUnlockButtonInteractableState(true);
            TutorialHelper.ShowIndicatorOnRectTransform(chestMenu.m_ChestUnlockButton.transform as RectTransform);
            AnalyticsEventSender.SendTutorialStepEvent("Unlock button indicator", 18, 26);
        }
        // PremiumChestUnlocked is set elsewhere when the premium chest is opened; input is
        // restored and the player sent back to the main menu.
        if (TutorialManager.Instance.PremiumChestUnlocked)
        {
            ChestMenu chestMenu = GUIManager.instance.chestPanel.GetComponent<ChestMenu>();
            chestMenu.TutorialEnableInput(true);
            AnalyticsEventSender.SendTutorialStepEvent("Golden Chest collected", 18, 27);
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            AdvanceTutorial();
        }
    }

    /// <summary>
    /// Runs once with no wait: restores the overlay and menu buttons, then moves to the final step.
    /// </summary>
    private void FinalWaitForMainMenu()
    {
        LobbyMainMenu.instance.TutorialSetOverlayVisibility(false);
        GUIManager.instance.SetSubMenuButtonsState(true);
        AdvanceTutorial();
    }

    /// <summary>
    /// Highlights the campaign button on the home menu.
    /// </summary>
    private void HighlightCampaignButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForMainMenu = false;
            TutorialManager.Instance.IsWaitingForCampaignMenu = true;
        }
    }
    /// <summary>
    /// Welcomes the player to the campaign menu.
    /// </summary>
    private void WelcomeThePlayerToCampaignMenu()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForCampaignMenu = false;
            GUIManager.instance.ShowNPCDialogue(true, "Lieutenant Jenkins is our best mentor. You'll be ready for the Renegades in no time!");
            GUIManager.instance.SetSubMenuButtonsState(false);
        }
    }

    /// <summary>
    /// Wishes the player good luck on their first battle.
    /// </summary>
    private void WishThePlayerGoodLuck()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, "Let's go, Commander. Lieutenant Jenkins is waiting at the Boot Camp!");
            GUIManager.instance.SetSubMenuButtonsState(false);
        }
    }

    /// <summary>
    /// Highlights the battle button and waits for the player to click on it.
    /// </summary>
    private void HighlightBattleButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForCampaignBattleButtonPress = true;
            CampaignMenu campaignMenu = GUIManager.instance.campaignMenuPanel != null ? GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>() : null;
            if (campaignMenu != null)
            {
                campaignMenu.TutorialSetCampaignMenuInteractiblityState(false);
                TutorialHelper.ShowIndicatorOnRectTransform(!(campaignMenu.m_BattleButton != null) ? null : campaignMenu.m_BattleButton.transform as RectTransform);
            }
            GUIManager.instance.SetSubMenuButtonsState(false, GUIManager.Panel.None);
        }
    }

    /// <summary>
    /// show to the player that the act2 continues, highlight the battle menu to let the player play
    /// </summary>
    private void ShowPlayterAct2()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            //close last tribute box
            GUIManager.instance.ShowDialog(GUIManager.Dialog.EagerDialog, false);

            //switch to campaign menu
            GUIManager.instance.ChangeTo(GUIManager.Panel.CampaignMenu);


            //enable highlight for the campaign menu

            CampaignMenu campaignMenu = GUIManager.instance.campaignMenuPanel != null ? GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>() : null;
            if (campaignMenu != null)
            {
                TutorialHelper.ShowIndicatorOnRectTransform(!(campaignMenu.m_BattleButton != null) ? null : campaignMenu.m_BattleButton.transform as RectTransform);
                AdvanceTutorial();
            }
        }
    }

    private void ShowPlayerCompleteAct()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep && ProfileManager.m_CampaignProgress > 1020 && GUIManager.CurrentPanel == GUIManager.Panel.MainMenu)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, "Congratulations, Commander! Lieutenant Jenkins gave you top marks. You’re now ready to face the Renegade threat.");
            AnalyticsEventSender.SendTutorialStepEvent("Tutorial ranked screen entered", 20, 0);
        }
    }

    /// <summary>
    /// player recieves rewards for act 2, 
    /// </summary>
    private void ShowPlayerCompleteAct1_5()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            ProfileManager.Instance.CheckAchievementWaitingList();

        }
    }

    /// <summary>
    /// tells the player there is something more to show
    /// </summary>
    private void ShowPlayerCompleteAct2()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep && ProfileManager.m_CampaignProgress > 1020 && GUIManager.CurrentPanel == GUIManager.Panel.MainMenu)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, "Oh, let me show you something!");
        }
    }

    private void ShowPlayerCompleteAct3()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            LobbyMainMenu mainMenu = GUIManager.instance.mainMenuPanel != null ? GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>() : null;
            if (mainMenu != null)
            {
                CurrentDisplayedStep = CurrentTutorialStep;
                mainMenu.TutorialSetRenkedMenuButtonInteractableOnly(true);
                GUIManager.instance.SetSubMenuButtonsState(false, GUIManager.Panel.RankedMenu);
                TutorialHelper.ShowIndicatorOnRectTransform(!(mainMenu.RankedPlayButton != null) ? null : mainMenu.RankedPlayButton.transform as RectTransform);
                AdvanceTutorial();
            }
        }
    }

    private void ShowPlayerCompleteAct6()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {//if dialog from act3 has disapperared

            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, "Good luck, Commander. I’ll be following your progress closely!");
            LobbyMainMenu mainMenu = GUIManager.instance.mainMenuPanel != null ? GUIManager.instance.mainMenuPanel.GetComponent<LobbyMainMenu>() : null;
            if (mainMenu != null)
            {
                mainMenu.TutorialSetRenkedMenuButtonInteractableOnly(false);
            }
            GUIManager.instance.SetSubMenuButtonsState(true, GUIManager.Panel.None);
            AnalyticsEventSender.SendTutorialStepEvent("Info screen seen", 21, 0);
        }
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    private void Initialize()
    {
        TutorialHelper = TutorialManager.Instance.TutorialHelper;

        //check if game is already passed the FTUE before this point, by checking act progress
        if (ProfileManager.m_CampaignProgress >= 1020 && !ProfileManager.m_TutorialCompleted)
        {
            CurrentTutorialStep = 8;
        }

        ChestConfig chestConfig = ConfigData.GetChestConfig();

        if (chestConfig == null || !chestConfig.IsLoaded )
        {
            return;
        }
        // If the player cannot afford the premium chest, the chest steps are skipped and the
        // tutorial goes straight to restoring the menus at step 13.
        if(CurrentTutorialStep == 8 && ProfileManager.m_PlayerGoldenKeys < chestConfig.GetChestData("CHEST_PREMIUM").Cost)
        {
            CurrentTutorialStep = 13;
        }

        _hasBeenInitialized = true;
    }

    /// <summary>
    /// Ends the tutorial.
    /// </summary>
    private void EndTutorial()
    {
        // Marks all first-time tutorials complete; ForceEndTutorial uses this same path.
        AnalyticsEventSender.SendTutorialStepEvent("Tutorial end", 23, 0);
        TutorialManager.Instance.SetFTUETutorialsCompleted();
    }
}
