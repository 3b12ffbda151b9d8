/*
 * Guides the player through the lobby after the first battle. It highlights the bottom-menu home
 * button, then the campaign play button, then the campaign battle button, and finally ends by
 * starting the FTUEFirstCampaignBattle tutorial. Run initializes lazily on its first call and then
 * dispatches on CurrentTutorialStep. Each highlight step runs its setup once, guarded by
 * CurrentDisplayedStep being below CurrentTutorialStep. The steps set TutorialManager flags such
 * as IsWaitingForMainMenu, IsWaitingForCampaignMenu and IsWaitingForCampaignBattleButtonPress.
 * They also disable the sub-menu buttons, which EndTutorial turns back on.
 */
using I2.Loc;
using MatchController;
using UnityEngine;
using UnityEngine.UI;
public class TutorialFTUECampaignMenu : BaseTutorial
{
	private UITutorialHelper TutorialHelper { get; set; }
	private CardCollectionMenu CardCollectionMenuPanel { get; set; }
	private CardStatsPanel CardStatsMenuPanel { get; set; }
	private bool _isCompleted;
	private bool _hasBeenInitialized;

	public TutorialFTUECampaignMenu() : base()
	{
	}

	public override bool IsCompleted()
	{
		return _isCompleted;
	}

	public override void Run()
	{
		if( _hasBeenInitialized == false )
		{
			Initialize();
		}

		// Initialize runs only once, even if lookups fail, so a missing helper or army panel
		// leaves Run returning here on every later call.
		if( GUIManager.instance == null || TutorialHelper == null || CardCollectionMenuPanel == null)
		{
			return;
		}
		

		switch( CurrentTutorialStep )
		{
			case (int)TutorialStepsCampaignMenu.FTUECAMPAIGN_NONE:
			{
				HighlightHomeMenuButton();
				break;
			}
			case (int)TutorialStepsCampaignMenu.FTUECAMPAIGN_GO_TO_HOME_BUTTON:
			{
				HighlightCampaignButton();
				break;
			}
			case (int)TutorialStepsCampaignMenu.FTUECAMPAIGN_GO_TO_CAMPAIGN_BUTTON:
			{
				HighlightBattleButton();
				break;
			}
			case (int)TutorialStepsCampaignMenu.FTUECAMPAIGN_END_TUTORIAL:
			{
				EndTutorial();
				break;
			}
		}
	}

	public override void ForceEndTutorial()
	{
		// Dropping the displayed step one below the current step makes EndTutorial's guard pass,
		// so it completes whatever step is active.
		CurrentDisplayedStep = CurrentTutorialStep - 1;
		EndTutorial();
	}
       
	public override void AdvanceTutorial()
	{
		base.AdvanceTutorial();
		GUIManager.instance.ShowNPCDialogueMemo( false );
		GUIManager.instance.ShowNPCDialogue( false, string.Empty );
		// Clears whatever indicator the step that just finished placed through the tutorial
		// helper.
		TutorialHelper.ClearTutorialIndicators();
	}
 
	private void CongratulateThePlayer()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			if(GUIManager.CurrentPanel == GUIManager.Panel.ArmyPanel)
			{
				CardCollectionMenuPanel.TutorialDisableNonTutorialCards();
			}

			CurrentDisplayedStep = CurrentTutorialStep;
			AdvanceTutorial();
		}
	} 

	private void ShowWarlandHQMemo()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			CurrentDisplayedStep = CurrentTutorialStep;

			GUIManager.instance.ShowNPCDialogue( true, string.Empty );
			GUIManager.instance.ShowNPCDialogueMemo( true );
		}
	}
 
	private void YellAtThePlayer()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			if(GUIManager.CurrentPanel == GUIManager.Panel.ArmyPanel)
			{
				CardCollectionMenuPanel.TutorialDisableNonTutorialCards();
			}
			
			CurrentDisplayedStep = CurrentTutorialStep;
			GUIManager.instance.ShowNPCDialogue( true, I2.Loc.ScriptLocalization.Get( "Tutorial/FTUECAMPAIGN_ADVANCING_RENEGADES" ) );
		}
	}

    private void HighlightHomeMenuButton()
	{
		// This check comes before the one-time setup, so a player already on the main menu
		// advances at once without seeing the indicator.
		if(GUIManager.CurrentPanel == GUIManager.Panel.MainMenu)
		{
			AdvanceTutorial();
			return;
		}
		
		if(CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			TutorialManager.Instance.IsWaitingForMainMenu = true;
			AnalyticsEventSender.SendTutorialStepEvent( "Home menu indicator", 17, 8 );

			TutorialHelper.ShowBottomMenuButtonIndicator(GUIManager.Panel.MainMenu);
			
			// The other sub-menu buttons are disabled, leaving the main menu as the only
			// destination.
			GUIManager.instance.SetSubMenuButtonsState(false, GUIManager.Panel.MainMenu);
		}
	} 

	private void HighlightCampaignButton()
	{
		if(CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			TutorialManager.Instance.IsWaitingForMainMenu = false;
			TutorialManager.Instance.IsWaitingForCampaignMenu = true;
			// Only the campaign button stays interactable, and the indicator is placed on the
			// campaign play button within the helper's own RectTransform.
			LobbyMainMenu.instance.TutorialSetCampaignMenuButtonInteractableOnly(true);
			TutorialHelper.ShowIndicatorOnRectTransform(LobbyMainMenu.instance.CampaignPlayButton.transform as RectTransform, TutorialHelper.transform as RectTransform);

			GUIManager.instance.SetSubMenuButtonsState(false);
		}
	} 

	private void WelcomeThePlayerToCampaignMenu()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			TutorialManager.Instance.IsWaitingForCampaignMenu = false;

			GUIManager.instance.ShowNPCDialogue( true, I2.Loc.ScriptLocalization.Get( "Tutorial/FTUECAMPAIGN_LIEUTENANT_JENKINS" ) );

			GUIManager.instance.SetSubMenuButtonsState(false);
		}
	}

	private void WishThePlayerGoodLuck()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			CurrentDisplayedStep = CurrentTutorialStep;

			GUIManager.instance.ShowNPCDialogue( true, I2.Loc.ScriptLocalization.Get( "Tutorial/FTUECAMPAIGN_LETSGO" ) );
			GUIManager.instance.SetSubMenuButtonsState(false);
		}
	}

	private void HighlightBattleButton()
	{
		if(CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			TutorialManager.Instance.IsWaitingForCampaignBattleButtonPress = true;

			// Dereference
			CampaignMenu campaignMenu = GUIManager.instance.campaignMenuPanel == null ? null : GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>();
			if(campaignMenu != null)
			{
				AnalyticsEventSender.SendTutorialStepEvent( "Campaign tapped", 17, 9 );
				campaignMenu.TutorialSetCampaignMenuInteractiblityState(false);
				TutorialHelper.ShowIndicatorOnRectTransform(campaignMenu.m_BattleButton == null ? null: campaignMenu.m_BattleButton.transform as RectTransform);
			}

			GUIManager.instance.SetSubMenuButtonsState(false);
		}
	}

	private void Initialize()
	{
		// Caches the helper and the army panel's CardCollectionMenu; Run needs both before any
		// step can execute.
		TutorialHelper = TutorialManager.Instance.TutorialHelper;
		if(GUIManager.instance != null)
		{
			// Get dereferences
			CardCollectionMenuPanel = GUIManager.instance.armyPanel == null ? null : GUIManager.instance.armyPanel.GetComponent<CardCollectionMenu>();
			CardStatsMenuPanel = GUIManager.instance.cardStatsPanel == null ? null : GUIManager.instance.cardStatsPanel.GetComponent<CardStatsPanel>();
		}
		_hasBeenInitialized = true;
    }

    private void EndTutorial()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			TutorialManager.Instance.IsWaitingForCampaignBattleButtonPress = false;
			_isCompleted = true;
            AnalyticsEventSender.SendTutorialStepEvent("Menu tutorial completed", 18, 0);
			// Turns the sub-menu buttons back on after the earlier steps disabled them, then hands
			// over to the first campaign battle tutorial.
			GUIManager.instance.SetSubMenuButtonsState(true);

			// Start 1st battle
			TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUEFirstCampaignBattle);
		}
	}
}
