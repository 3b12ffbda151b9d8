/*
 * Drives a first-time tutorial through the card collection menu as a step machine that Run polls.
 * Run waits for player units to load, then Initialize caches the helper and panels and may jump
 * straight to step 6. Each step method shares the guard CurrentDisplayedStep <
 * CurrentTutorialStep, so its dialogue, indicators, TutorialManager wait flags and analytics fire
 * once per step even though Run calls it repeatedly. Steps 0 and 2 advance themselves; the other
 * steps only arm flags, indicators or dialogue and do not move the step counter. Step 8 unlocks
 * the menus, saves the profile and starts the campaign menu tutorial.
 */
using System.Collections;
using UnityEngine;

public class TutorialFTUECardCollectionMenu : BaseTutorial
{
    /// <summary>
    /// Set only by EndTutorial; IsCompleted reports it.
    /// </summary>
    bool _isCompleted;
    /// <summary>
    /// Stays false while the helper or the collection panel is missing, so Run retries Initialize
    /// on every call until both are found.
    /// </summary>
    bool _hasBeenInitialized;
    /// <summary>
    /// One-shot flag: when true, the next AdvanceTutorial keeps the current indicators on screen
    /// and then resets it.
    /// </summary>
    bool _ignoreClear;

    UITutorialHelper TutorialHelper { get; set; }
    CardCollectionMenu CardCollectionMenuPanel { get; set; }
    CardStatsPanel CardStatsMenuPanel { get; set; }
    CardSellConfirmation CardConfirmationPanel { get; set; }

    public override bool IsCompleted()
    {
        return _isCompleted;
    }

    public override void Run()
    {
        // Initialization waits for player units to load because Initialize scans their levels to
        // decide whether to skip ahead.
        if (!_hasBeenInitialized)
        {
            if (!PlayerUnitsModule.PlayerUnitsManager.playerUnitsLoaded)
                return;

            Initialize();
        }

        // Checked on every call, not only after Initialize, so no step runs without the GUI,
        // helper or collection panel; the method just returns and tries again on the next call.
        if (GUIManager.instance == null || TutorialHelper == null || CardCollectionMenuPanel == null)
            return;

        // Any step above 8 matches no case and does nothing.
        switch (CurrentTutorialStep)
        {
            case 0:
                PromptThePlayerToCardCollectionMenu();
                break;
            case 1:
                HighlightCardCollectionMenuButton();
                break;
            case 2:
                WelcomeThePlayerToCardCollectionMenu();
                break;
            case 3:
                PromptThePlayerToTapBattleDeckFireteam();
                break;
            case 4:
                PromptThePlayerToTapFireteamUpgradeButton();
                break;
            case 5:
                PromptThePlayerToTapInfoMenuUpgradeButton();
                break;
            case 6:
                WelcomeThePlayerBackToMenuAfterUpgrade();
                break;
            case 7:
                InfoThePlayerAboutUpgradingCards();
                break;
            case 8:
                EndTutorial();
                break;
        }
    }

    //no longer used
    private void TellWhatWillHappenInCardCollectionMenu()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUECARDCOLLECTION_MUNITIONS"));
        }
    }

    IEnumerator ScrollDown(int yPos)
    {
        float y = CardCollectionMenuPanel.MenuScrollRect.content.localPosition.y;
        int speed = 1000;
        while (y < yPos)
        {
            CardCollectionMenuPanel.MenuScrollRect.content.localPosition = new Vector3(0, y + (Time.deltaTime * speed), 0);
            y = CardCollectionMenuPanel.MenuScrollRect.content.localPosition.y;
            yield return null;
        }
    }

    void WelcomeThePlayerToCardStatsMenu()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForCardStatsMenu = false;
            CardStatsMenuPanel.TutorialSetBackButtonInteractibilityState(false);
            GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUECARDCOLLECTION_SELLING"));
        }
    }

    void HighlightThePlayerToSellUnit()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForSellButtonPress = true;
        }
    }

    void HighlightThePlayerToConfirmSellUnit()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForSellButtonPress = false;
            TutorialManager.Instance.IsWaitingForSellConfirmation = true;
            CardStatsMenuPanel.TutorialSetBackButtonInteractibilityState(true);
            CardConfirmationPanel.SetConfirmationNoButtonInteractibilityState(false);
            TutorialHelper.ShowIndicatorOnRectTransform(CardStatsMenuPanel.ConfirmationYesButton == null ? null : CardStatsMenuPanel.ConfirmationYesButton.transform as RectTransform, null, 55f, -55.0f);
        }
    }

    void PromptThePlayerToUpgradeUnit()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForCardCollectionMenu = false;
            GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUECARDCOLLECTION_IMPROVEMENTS"));
            GUIManager.instance.SetSubMenuButtonsState(false);
        }
    }

    void PromptThePlayerToTapSquadCard()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForCardStatsMenu = true;
            TutorialHelper.ShowSquadCardIndicatorOnRectTransform(CardCollectionMenuPanel.GetUnitCardRectTransform(CharacterModule.CharacterManager.SquadTypes.CARD_SQUAD));
            CardCollectionMenuPanel.TutorialDisableNonTutorialCards();
        }
    }


    void HighlightCardUpgradeButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForCardStatsMenu = true;
            TutorialManager.Instance.IsWaitingForUpgradeButtonPress = true;
            CardStatsMenuPanel.TutorialSetBackButtonInteractibilityState(false);
            CardStatsMenuPanel.TutorialSetSellButtonInteractibilityState(false);
            TutorialHelper.ShowIndicatorOnRectTransform(CardStatsMenuPanel.UpgradeButton == null ? null : CardStatsMenuPanel.UpgradeButton.transform as RectTransform, null, 0f, 0f);
        }
    }

    void HighlightCardStatsPanelBackButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            TutorialManager.Instance.IsWaitingForCardStatsMenu = false;
            TutorialManager.Instance.IsWaitingForCardCollectionMenu = true;
            CardStatsMenuPanel.TutorialSetSellButtonInteractibilityState(false);
            CardStatsMenuPanel.TutorialSetUpgradeButtonInteractibilityState(false);
            CardStatsMenuPanel.TutorialSetBackButtonInteractibilityState(true);
            TutorialHelper.ShowIndicatorOnRectTransform(CardStatsMenuPanel.BackButton == null ? null : CardStatsMenuPanel.BackButton.transform as RectTransform, null, 0f, 0f);
        }
    }

    /// <summary>
    /// Force-ending goes through the same guard, so the displayed step is moved back first to let
    /// it act even when the current step has already been displayed.
    /// </summary>
    public override void ForceEndTutorial()
    {
        CurrentDisplayedStep = CurrentTutorialStep - 1;
        EndTutorial();
    }

    public override void AdvanceTutorial()
    {
        base.AdvanceTutorial();

        // Every advance hides the NPC dialogue, so one step's text never carries into the next.
        GUIManager.instance.ShowNPCDialogue(false, string.Empty);
        if (!_ignoreClear)
            TutorialHelper.ClearTutorialIndicators();

        // Reset on every advance, so the keep-indicators exception covers only a single advance.
        _ignoreClear = false;
    }

    /// <summary>
    /// The panels are looked up through GUIManager's army and card stats panel objects; either can
    /// stay null if its object or component is missing.
    /// </summary>
    private void Initialize()
    {
        TutorialHelper = TutorialManager.Instance.TutorialHelper;

        if (GUIManager.instance != null)
        {
            CardCollectionMenuPanel = GUIManager.instance.armyPanel == null ? null : GUIManager.instance.armyPanel.GetComponent<CardCollectionMenu>();
            CardStatsMenuPanel = GUIManager.instance.cardStatsPanel == null ? null : GUIManager.instance.cardStatsPanel.GetComponent<CardStatsPanel>();
        }

        // Players with no gold, or with any non-null unit above level 1, skip the earlier prompts
        // and start at step 6. Example: with unit levels 1, 1, 2 the loop reaches the third unit,
        // sets step 6 and stops.
        if (ProfileManager.m_PlayerGold == 0)
        {
            CurrentTutorialStep = 6;
        }

        for (int i = 0; i < PlayerUnitsModule.PlayerUnitsManager._playerunits.Count; i++)
        {
            var unit = PlayerUnitsModule.PlayerUnitsManager._playerunits[i];

            if (unit == null)
                continue;

            if (unit.Level > 1)
            {
                CurrentTutorialStep = 6;
                break;
            }
        }


        // Only the helper and the collection panel gate initialization; CardStatsMenuPanel may
        // still be null at this point.
        _hasBeenInitialized = TutorialHelper != null && CardCollectionMenuPanel != null;
    }

    private void PromptThePlayerToCardCollectionMenu()
    {
        // This sits outside the once-per-step guard, so it applies on every call that reaches step
        // 0 while the HQ panel is open, even after the step's setup has run.
        if (GUIManager.CurrentPanel == GUIManager.Panel.HQPanel
            && LobbyMainMenu.instance != null)
        {
            LobbyMainMenu.instance.TutorialSetOverlayVisibility(true);
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            if (ChestMenu.Instance != null)
                ChestMenu.Instance.TutorialSetChestMenuInteractibility(false);

            // Order matters: all sub-menu buttons are switched on first, then the
            // ArmyPanel-specific call is applied on top of that state.
            GUIManager.instance.SetSubMenuButtonsState(true);
            GUIManager.instance.SetSubMenuButtonsState(false, GUIManager.Panel.ArmyPanel);
            CurrentDisplayedStep = CurrentTutorialStep;
            // Step 0 advances within the same call, so step 1's highlight appears on the next Run.
            AdvanceTutorial();
        }
    }


    private void HighlightCardCollectionMenuButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            // Marks the tutorial as waiting for the card collection menu; step 2 clears this once
            // the menu has refreshed.
            TutorialManager.Instance.IsWaitingForCardCollectionMenu = true;

            AnalyticsEventSender.SendTutorialStepEvent("Army menu indicator", (int)TutorialManager.TutorialType.FTUECardCollectionMenu, 1);

            TutorialHelper.ShowBottomMenuButtonIndicator(GUIManager.Panel.ArmyPanel);
        }
    }

    private void WelcomeThePlayerToCardCollectionMenu()
    {
        // Returns before the guard until the collection menu has refreshed, so the fireteam card's
        // RectTransform is looked up only after a refresh; until then the step is retried on every
        // call.
        if (CardCollectionMenuPanel.HasRefreshed == false)
            return;

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            TutorialManager.Instance.IsWaitingForCardCollectionMenu = false;

            var fireteamCardTransform = CardCollectionMenuPanel.GetUnitCardRectTransform(CharacterModule.CharacterManager.SquadTypes.CARD_FIRETEAM);

            TutorialHelper.ShowIndicatorOnRectTransform(fireteamCardTransform, CardCollectionMenuPanel.CardDeckSection.transform as RectTransform);
            CardCollectionMenuPanel.TutorialDisableNonTutorialCards();
            GUIManager.instance.SetSubMenuButtonsState(false);
            // Set just before advancing so AdvanceTutorial leaves the fireteam indicator up into
            // step 3, where nothing new is drawn.
            _ignoreClear = true;

            AdvanceTutorial();
        }
    }
    private void PromptThePlayerToTapBattleDeckFireteam()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            // Step 3 shows no new indicator or dialogue; it only arms the info-upgrade wait flag
            // while the fireteam indicator from step 2 stays visible.
            TutorialManager.Instance.IsWaitingForInfoUpgradePress = true;
        }
    }

    private void PromptThePlayerToTapFireteamUpgradeButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            // The wait flags are swapped: the info-upgrade wait ends and the card stats menu wait
            // begins.
            TutorialManager.Instance.IsWaitingForInfoUpgradePress = false;

            TutorialManager.Instance.IsWaitingForCardStatsMenu = true;

            if (CardCollectionSelectedItem.CurrentActiveSelectItem == null)
            {
                Debug.LogError("*** TutorialFTUECardCollectionMenu.PromptThePlayerToTapFireteamUpgradeButton(): CurrentActiveSelectItem is NULL!");
                return;
            }

            AnalyticsEventSender.SendTutorialStepEvent("Card tapped", (int)TutorialManager.TutorialType.FTUECardCollectionMenu, 2);

            // The indicator targets the upgrade button of whichever card item is currently
            // selected.
            var upgradeButton = CardCollectionSelectedItem.CurrentActiveSelectItem.GetUpgradeButtonRectTransform();

            TutorialHelper.ShowIndicatorOnRectTransform(upgradeButton);
        }
    }

    private void PromptThePlayerToTapInfoMenuUpgradeButton()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            TutorialManager.Instance.IsWaitingForCardStatsMenu = false;

            // The wait moves back to the card collection menu; step 6 clears it again.
            TutorialManager.Instance.IsWaitingForCardCollectionMenu = true;

            AnalyticsEventSender.SendTutorialStepEvent("Upgrade tapped", (int)TutorialManager.TutorialType.FTUECardCollectionMenu, 3);

            // The back button on the card stats panel stays disabled from here until EndTutorial
            // re-enables it.
            CardStatsMenuPanel.TutorialSetBackButtonInteractibilityState(false);

            TutorialHelper.ShowIndicatorOnRectTransform(CardStatsMenuPanel.UpgradeButton == null ? null : CardStatsMenuPanel.UpgradeButton.transform as RectTransform);

            // Set here as well as in EndTutorial, so the session flag is already true once this
            // step has been shown, before step 8 runs.
            TutorialManager.Instance.CompletedCardCollectionFTUEInTheSameSession = true;
        }
    }

    private void WelcomeThePlayerBackToMenuAfterUpgrade()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            TutorialManager.Instance.IsWaitingForCardCollectionMenu = false;

            // Initialize can jump straight to this step, so it clears the collection menu's
            // tutorial items and disables non-tutorial cards itself instead of depending on
            // earlier steps' state.
            CardCollectionMenuPanel.TutorialClearTutorialItems();
            CardCollectionMenuPanel.TutorialDisableNonTutorialCards();

            AnalyticsEventSender.SendTutorialStepEvent("Upgrading explained", (int)TutorialManager.TutorialType.FTUECardCollectionMenu, 6);

            GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUECARDCOLLECTION_UPGRADING"));
        }
    }

    private void InfoThePlayerAboutUpgradingCards()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;

            AnalyticsEventSender.SendTutorialStepEvent("Earning gold explained", (int)TutorialManager.TutorialType.FTUECardCollectionMenu, 7);

            GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUECARDCOLLECTION_UPGRADING_COSTS"));
            // Gold is highlighted only after the dialogue is shown, pairing the upgrade-cost text
            // with the gold currency.
            GUIManager.instance.HighlightNPCDialogueCurrency(InGameCurrency.GOLD);
        }
    }

    private void EndTutorial()
    {
        // Reached from step 8 in Run, or from ForceEndTutorial after it lowers
        // CurrentDisplayedStep.
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            // Re-enables the back, sell and upgrade buttons on the card stats panel; the back
            // button had been disabled in step 5.
            CardStatsMenuPanel.TutorialSetBackButtonInteractibilityState(true);
            CardStatsMenuPanel.TutorialSetSellButtonInteractibilityState(true);
            CardStatsMenuPanel.TutorialSetUpgradeButtonInteractibilityState(true);
            
            _isCompleted = true;
            GUIManager.instance.SetSubMenuButtonsState(true);

            // The profile flag is saved immediately, so completion persists once the tutorial
            // ends.
            ProfileManager.m_TutorialUnitUpgradedCompleted = true;
            ProfileManager.Instance.SavePlayer();

            // The campaign menu tutorial is started only after this one is marked complete and
            // saved.
            if (TutorialManager.Instance != null)
            {
                TutorialManager.Instance.CompletedCardCollectionFTUEInTheSameSession = true;
                TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUECampaignMenu);
            }
        }
    }
}
