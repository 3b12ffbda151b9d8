/*
 * Leads the player from the main menu to unlocking a basic chest, as a step machine polled through
 * Run. Nothing proceeds until the lobby menu, the GUI, the tutorial helper and a loaded chest
 * config all exist. At step 0, a player with fewer silver keys than the basic chest costs skips
 * straight to the end step. The steps welcome the player, point at the chest menu button until
 * TutorialManager.ChestMenuOpened is set, lock the chest menu's input, then show the unlock
 * indicator until ChestUnlocked is set. Ending marks the main menu tutorial complete, saves, and
 * starts the card collection tutorial.
 */
using UnityEngine.SceneManagement;

public class TutorialFTUEMainMenu : BaseTutorial
{
	private bool _isCompleted;

	private ChestMenu _chestMenu;

	private bool _initialized;

	private bool _hasWelcomeTheClientToChestMenu;

	private UITutorialHelper _tutorialHelper { get; set; }

	/// <summary>
	/// The chest menu and helper are captured once, at construction. If TutorialManager has no
	/// instance then, _tutorialHelper stays null and Run never gets past its first check, because
	/// nothing assigns the helper later.
	/// </summary>
	public TutorialFTUEMainMenu()
	{
		CurrentTutorialStep = 0;

		_chestMenu = (!(GUIManager.instance != null) || !(GUIManager.instance.chestPanel != null)) ? null : GUIManager.instance.chestPanel.GetComponent<ChestMenu>();
		_tutorialHelper = (!(TutorialManager.Instance != null)) ? null : TutorialManager.Instance.TutorialHelper;
	}

	public override bool IsCompleted()
	{
		return _isCompleted;
	}

	public override void Run()
	{
		if (LobbyMainMenu.instance == null || GUIManager.instance == null || _tutorialHelper == null)
		{
			return;
		}

		// try initialize
		if (!TryInitialize())
		{
			return;
		}

		// if initialized
		if (!_initialized)
		{
			return;
		}

		switch (CurrentTutorialStep)
		{
			case 0:
				WelcomeTheClientToMainMenu();
				break;
			case 1:
				HighlightChestMenu();
				break;
			case 2:
				ShowChestToOpen();
				break;
			case 3:
				WaitForChestUnlock();
				break;
			case 4:
				EndTutorial();
				break;
		}
	}

	public override void ForceEndTutorial()
	{
		CurrentDisplayedStep = CurrentTutorialStep - 1;
		EndTutorial();
	}

	/// <summary>
	/// This is called on every Run before the step switch and returns false until the chest config
	/// has loaded. For example, with 0 silver keys and a basic chest costing more, step 0 jumps to
	/// step 4 and EndTutorial runs on the same frame.
	/// </summary>
	private bool TryInitialize()
	{
		ChestConfig chestConfig = ConfigData.GetChestConfig();
		if (chestConfig == null || !chestConfig.IsLoaded)
		{
			return false;
		}

		// The key check applies only at step 0, so spending keys on the unlock later in the
		// tutorial does not trigger the skip.
		if (CurrentTutorialStep == 0)
		{
			if (ProfileManager.m_PlayerSilverKeys < chestConfig.GetChestData("CHEST_BASIC").Cost)
			{
				AnalyticsEventSender.SendTutorialStepEvent("Chest unlocked", AnalyticsEventSender.AnalyticsGroup.MainMenu, 0);
				CurrentTutorialStep = 4;
			}
		}

		_initialized = true;
		return true;
	}

	private void EndTutorial()
	{
		// The guard keeps completion, saving and the start of the next tutorial to a single pass.
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			_isCompleted = true;
			ProfileManager.m_TutorialMainMenuCompleted = true;
			ProfileManager.Instance.SavePlayer();

			if (TutorialManager.Instance != null)
			{
				TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUECardCollectionMenu);
			}
		}
	}

	public override void AdvanceTutorial()
	{
		base.AdvanceTutorial();

		// clear current npc text
		GUIManager.instance.ShowNPCDialogue(false, string.Empty);

		// clear current tutorial indicators
		_tutorialHelper.ClearTutorialIndicators();
	}

	private void WelcomeTheClientToMainMenu()
	{
		if (LobbyMainMenu.instance != null)
		{
			if (CurrentDisplayedStep < CurrentTutorialStep)
			{
				// The welcome waits until the active scene's build index is 2. Until then
				// CurrentDisplayedStep stays behind and the check repeats each frame.
				if (SceneManager.GetActiveScene().buildIndex == 2)
				{
					CurrentDisplayedStep = CurrentTutorialStep;

					GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUEMAINMENU_SILVER_KEYS_REWARD"));
					GUIManager.instance.HighlightNPCDialogueCurrency(InGameCurrency.SILVER_KEYS);

					GUIManager.instance.SetSubMenuButtonsState(false, GUIManager.Panel.ChestMenu);

					LobbyMainMenu.instance.TutorialSetOverlayVisibility(true);
				}
			}
		}
	}

	/// <summary>
	/// While the chest menu stays unopened, the bottom-button indicator is shown once. When it
	/// opens, the step moves on and the indicator is cleared.
	/// </summary>
	private void HighlightChestMenu()
	{
		if (TutorialManager.Instance.ChestMenuOpened)
		{
			AdvanceStep(1);
			_tutorialHelper.ClearTutorialIndicators();
		}
		else if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			_tutorialHelper.ShowBottomMenuButtonIndicator(GUIManager.Panel.ChestMenu);
			AnalyticsEventSender.SendTutorialStepEvent("Chest menu indicator", AnalyticsEventSender.AnalyticsGroup.MainMenuChestIndicator, 0);
		}
	}

	private void WelcomeTheClientToChestMenu()
	{
		// The flag limits this dialogue to one showing per tutorial instance.
		if (!_hasWelcomeTheClientToChestMenu)
		{
			GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUEMAINMENU_CHEST"));
			_hasWelcomeTheClientToChestMenu = true;
		}
	}

	/// <summary>
	/// This locks chest menu input, sends two analytics events, and advances to step 3 on the same
	/// frame, so it never waits on the player.
	/// </summary>
	private void ShowChestToOpen()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			_chestMenu.TutorialEnableInput(false);
			AnalyticsEventSender.SendTutorialStepEvent("Show chest to player", AnalyticsEventSender.AnalyticsGroup.MainMenuShowChest, 0);
			AnalyticsEventSender.SendTutorialStepEvent("Highlight chest unlock", AnalyticsEventSender.AnalyticsGroup.MainMenuHighlightChestUnlock, 0);
			AdvanceTutorial();
		}
	}

	private void WaitForChestUnlock()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			_chestMenu.TutorialInstance.ShowChestMenuIndicator();
			_chestMenu.SetUnlockButtonInteractableState(true);
			CurrentDisplayedStep = CurrentTutorialStep;
		}

		// The button-press flag is consumed here, so each press clears the indicator once.
		if (TutorialManager.Instance.ChestButtonPressed)
		{
			_chestMenu.TutorialInstance.ClearCurrentIndicator();
			TutorialManager.Instance.ChestButtonPressed = false;
		}

		// Unlocking hides the overlay, restores chest input, clears the indicator, and moves to step
		// 4.
		if (TutorialManager.Instance.ChestUnlocked)
		{
			LobbyMainMenu.instance.TutorialSetOverlayVisibility(false);
			_chestMenu.TutorialEnableInput(true);
			_chestMenu.TutorialInstance.ClearCurrentIndicator();

			AnalyticsEventSender.SendTutorialStepEvent("Chest unlocked", AnalyticsEventSender.AnalyticsGroup.MainMenu, 0);
			AdvanceStep(1);
		}
	}
}
