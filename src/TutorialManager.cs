/*
 * Keeps one persistent TutorialManager that owns the running tutorial and ticks it from Update
 * until the tutorial reports completion. StartTutorial builds a fresh ITutorial for the requested
 * type and replaces the current one. Tutorials, menus and battle code share progress through the
 * many internal flags held here. The manager also keeps lists of highlight pairs (a target with an
 * optional source) and of clicked elements. It notifies listeners through static callbacks when
 * highlights are added or cleared, and forwards arrow and tween requests to whichever TutorialUI
 * was registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CharacterModule;
using CommandModule;

/// <summary>
/// Handles Tutorial sequences
/// Although on surface it has only an api for tutorialmanager, in order to get the highlight render to work,
/// the elements that are to be highlighted have to expose the fields toHighlight, toFrom, isTargetGUIElement.
/// <seealso cref="TutorialFTUEFirstActCompletion"/>
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public enum TutorialType
	{
		NONE,
		FTUE,
		FTUEMainMenu,
		FTUECardCollectionMenu,
		FTUECampaignMenu,
		FTUEFirstCampaignBattle,
		FTUEFirstAct
	}

	private static TutorialManager _instance;
	internal float TimeBeforeExplainingCommands = 5f;

	/// <summary>
	/// Whether to generate automatically resources for the player, used in tutorial ftue so tha tthe player doesn't
	/// get bored in sitting waiting for resources.
	/// </summary>
	internal bool generateResources;

	internal bool CompletedCardCollectionFTUEInTheSameSession;

	// Campaign
	internal bool TutorialPaused;

	internal bool FirstCommandSpawned;

	internal bool WaitingForCommandSpawn;

	internal bool ExplainingCommands;

	internal bool HasExplainedCommands;

	internal bool EnemyHQDamaged;

	internal bool DisableUnitSpawn;

	internal bool AllowHQArtilleryFire;

	// Chest
	internal bool ChestMenuOpened;

	internal bool ChestShownToPlayer;

	internal bool ChestUnlocked;

	internal bool ChestButtonPressed;

	internal bool PremiumChestUnlocked;

	// Card Collection
	internal bool IsWaitingForCardCollectionMenu;

	internal bool IsWaitingForInfoUpgradePress;

	internal bool IsWaitingForCardStatsMenu;

	internal bool IsWaitingForSellButtonPress;

	internal bool IsWaitingForSellConfirmation;

	internal bool IsWaitingForUpgradeButtonPress;

	// Campaign
	internal bool IsWaitingForFirstCampaignBattleRestart;

	internal bool IsWaitingForMainMenu;

	internal bool IsWaitingForCampaignMenu;

	internal bool IsWaitingForCampaignBattleButtonPress;

	internal bool CompletedTutorialBossInThisSession;

	// Storyboard
	internal bool IsWaitingForPlayerName;

	/// <summary>
	/// Listeners receive each new pair along with the blue flag. The pair's Second is null for a
	/// single-element highlight.
	/// </summary>
	public static Action<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>, bool> onElementHighlightAdded;

	public static Action<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>> onElementHighlightRemoved;

	/// <summary>
	/// Each entry pairs a target with an optional source, and the stored descriptors are built from
	/// the ones callers pass in.
	/// </summary>
	private List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>> Highlights = new List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>>();

	private List<TutorialElementDescriptor> ClickedElements = new List<TutorialElementDescriptor>();

	private TutorialUI _ui;

	private ITutorial _currentTutorial;

	/// <summary>
	/// StartTutorial sets this, and it goes back to NONE when a tutorial completes or when every
	/// FTUE tutorial is marked done.
	/// </summary>
	internal TutorialType CurrentTutorialType; //Profile Tutorial type

	internal static TutorialManager Instance
	{
		get
		{
			return _instance;
		}
	}

	internal CharacterManager.SquadTypes WantedSquadTypeSpawn { get; set; }

	internal CommandManager.CommandTypes WantedCommandTypeSpawn { get; set; }

	internal UITutorialHelper TutorialHelper { get; private set; }

	/// <summary>
	/// The first instance becomes the singleton and survives scene loads. Any later instance
	/// destroys its own GameObject, so the original keeps its state.
	/// </summary>
	private void Awake()
	{
		//destroy this duplicate if an instance already exists
		if (_instance)
		{
			Destroy(gameObject);
		}
		else
		{
			//assign singleton
			_instance = this;
			ToolKit.DontDestroyOnLoad(gameObject);
		}
	}

	private void OnDestroy()
	{
		// Only the singleton clears the static reference, so a duplicate destroyed in Awake leaves
		// the live instance registered.
		if (_instance == this)
			_instance = null;
	}

	/// <summary>
	/// Exposes the elements present on the tutorial manager UI
	/// </summary>
	public TutorialUI TutorialUI
	{
		get
		{
			return _ui;
		}
	}

	public ITutorial CurrentTutorial
	{
		get
		{
			return _currentTutorial;
		}
	}

	/// <summary>
	/// Sets every FTUE profile flag, drops the current tutorial and saves. It then logs completion
	/// through Prime31's Facebook wrapper and Tenjin, and reports the achievement when social
	/// sign-in is active.
	/// </summary>
	internal void SetFTUETutorialsCompleted()
	{
		ProfileManager.m_TutorialFirstBattleCompleted = true;
		ProfileManager.m_TutorialMainMenuCompleted = true;
		ProfileManager.m_TutorialUnitSoldCompleted = true;
		ProfileManager.m_TutorialUnitUpgradedCompleted = true;
		ProfileManager.m_TutorialCampaignMenuCompleted = true;
		ProfileManager.m_TutorialCampaignBattleCompleted = true;
		ProfileManager.m_TutorialCompleted = true;
		_currentTutorial = null;
		CurrentTutorialType = TutorialType.NONE;
		ProfileManager.Instance.SavePlayer();

		// Log completion
		Prime31.FacebookCombo.logEvent("fb_mobile_tutorial_completion", (Dictionary<string, object>)null);
		Tenjin.getInstance(Loader._TenjinAPIKey).SendEvent("tutorial_completed");

		// Achievements
		if (SocialManager.Instance.IsSocialAuthenticated)
		{
			// In Unity's Social API, progress of 100 marks the achievement as fully unlocked. The
			// result callback ignores the outcome.
			Social.ReportProgress(ProfileManager.GOOGLEPLAYGAMES_ACHIEVEMENT_IDS["GRADUATION"], 100.0, (bool success) => { });
		}
	}

	internal void RegisterUITutorialHelper(UITutorialHelper tutorialHelper)
	{
		// The first non-null helper is kept, and any later registration is ignored.
		if (TutorialHelper == null && tutorialHelper != null)
		{
			TutorialHelper = tutorialHelper;
		}
	}

	public void SetUI(TutorialUI ui)
	{
		_ui = ui;
	}

	/// <summary>
	/// Register the tween of a highlighted game object
	/// </summary>
	/// <param name="element"></param>
	public void TweenElement(TutorialUI.TutorialUIElement element)
	{
		if (_ui == null)
		{
			return;
		}
		// Each of these UI forwarders silently does nothing until SetUI has supplied a TutorialUI.
		_ui.TweenElement(element);
	}

	/// <summary>
	/// Removes the registered tween of a highlighted game object
	/// </summary>
	/// <param name="element"></param>
	public void RemoveTween(TutorialUI.TutorialUIElement element)
	{
		if (_ui == null)
		{
			return;
		}
		_ui.RemoveTween(element);
	}

	/// <summary>
	/// Activates the Arrows
	/// </summary>
	/// <param name="element"></param>
	public void EnableElement(TutorialUI.TutorialUIElement element)
	{
		if (_ui == null)
		{
			return;
		}
		_ui.EnableElement(element);
	}

	/// <summary>
	/// Deactivates the arrows
	/// </summary>
	/// <param name="element"></param>
	public void HideElement(TutorialUI.TutorialUIElement element)
	{
		if (_ui == null)
		{
			return;
		}
		_ui.HideElement(element);
	}

	public void StartTutorial(TutorialType tutorialType)
	{
		// The requested card and command types are cleared first, so one tutorial's spawn
		// restriction never carries into the next. A type without a case, such as NONE, leaves the
		// current tutorial in place but still updates CurrentTutorialType.
		WantedSquadTypeSpawn = CharacterManager.SquadTypes.NONE;
		WantedCommandTypeSpawn = CommandManager.CommandTypes.NONE;
		
		switch (tutorialType)
		{
			case TutorialType.FTUE:
				AnalyticsEventSender.SendTutorialStepEvent("Tutorial loading starts", AnalyticsEventSender.AnalyticsGroup.FTUE, 0);
				_currentTutorial = new TutorialFTUE();
				break;
			case TutorialType.FTUEMainMenu:
				_currentTutorial = new TutorialFTUEMainMenu();
				break;
			case TutorialType.FTUECardCollectionMenu:
				_currentTutorial = new TutorialFTUECardCollectionMenu();
				break;
			case TutorialType.FTUECampaignMenu:
				_currentTutorial = new TutorialFTUECampaignMenu();
				break;
			case TutorialType.FTUEFirstCampaignBattle:
				_currentTutorial = new TutorialFTUEFirstCampaignBattle();
				break;
			case TutorialType.FTUEFirstAct:
				_currentTutorial = new TutorialFTUEFirstActCompletion();
				break;
		}

		CurrentTutorialType = tutorialType;
	}

	public void EndTutorial()
	{
		_currentTutorial.ForceEndTutorial();
	}

	public void TutorialElementClicked(TutorialElementDescriptor hl)
	{
		// A descriptor that already matches an entry under IsElementClicked's == comparison is not
		// added again.
		if (!IsElementClicked(ref hl))
		{
			ClickedElements.Add(hl);
		}
	}

	public bool IsElementClicked(ref TutorialElementDescriptor element)
	{
		for (int i = 0; i < ClickedElements.Count; ++i)
		{
			TutorialElementDescriptor descriptor = ClickedElements[i];
			if (element == descriptor)
			{
				return true;
			}
		}
		return false;
	}

	public void ClearClickedElements()
	{
		ClickedElements.Clear();
	}

	public void ClearHighlights()
	{
		// Each pair is reported as removed before the list is emptied. With no listener, the list
		// is simply emptied.
		if (onElementHighlightRemoved != null)
		{
			for (int i = 0; i < Highlights.Count; i++)
			{
				onElementHighlightRemoved(Highlights[i]);
			}
		}

		Highlights.Clear();
	}

	public void HighlightElement(ref TutorialElementDescriptor hl, bool blue = true)
	{
		// The single-element form passes a null source, so the pair's Second stays null.
		HighlightElement(hl, null, blue);
	}

	public void HighlightElement(TutorialElementDescriptor hlTo, TutorialElementDescriptor hlFrom, bool blue = true)
	{
		if (Highlights == null)
		{
			return;
		}

		// if already highlighted then do not highlight anew
		for (int i = 0; i < Highlights.Count; ++i)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = Highlights[i];
			if (tuple.First == hlTo && tuple.Second == hlFrom)
			{
				return;
			}
		}

		// build new highlight values
		TutorialElementDescriptor to = new TutorialElementDescriptor(hlTo);
		TutorialElementDescriptor from = hlFrom == null ? null : new TutorialElementDescriptor(hlFrom);

		// add to highlight list
		Tuple<TutorialElementDescriptor, TutorialElementDescriptor> newHighlight = new Tuple<TutorialElementDescriptor, TutorialElementDescriptor>(to, from);
		Highlights.Add(newHighlight);

		// call highlight binder if present
		if (onElementHighlightAdded != null)
		{
			onElementHighlightAdded(newHighlight, blue);
		}
	}

	//given that you know what elements should be highlighted
	//request highlight for any element
	public Tuple<TutorialElementDescriptor, TutorialElementDescriptor> ShouldHighlight(ref TutorialElementDescriptor elementDescriptor)
	{
		for (int i = 0; i < Highlights.Count; ++i)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = Highlights[i];
			if (elementDescriptor == tuple.First)
			{
				//need to highlight at index i
				return tuple;
			}
		}
		return null;
	}

	public bool IsInTutorial()
	{
		return !(_currentTutorial == null);
	}

	public bool IsInFTUETutorial()
	{
		return CurrentTutorialType == TutorialType.FTUE;
	}

	public bool IsCurrentTutorialCompleted()
	{
		if (_currentTutorial == null)
		{
			//true is to be read as 'not currently in tutorial'
			return true;
		}
		return _currentTutorial.IsCompleted();
	}

	public void AdvanceCurrentTutorial()
	{
		if (_currentTutorial == null)
		{
			return;
		}
		_currentTutorial.AdvanceTutorial();
	}

	private void Update()
	{
		if (_currentTutorial == null)
		{
			return;
		}

		// Completion is checked before Run. If a tutorial has already started its successor
		// through StartTutorial, _currentTutorial points at the new one here, so that tutorial
		// keeps running rather than being cleared.
		if (_currentTutorial.IsCompleted())
		{
			_currentTutorial = null;
			CurrentTutorialType = TutorialType.NONE;
		}
		else
		{
			_currentTutorial.Run();
		}
	}
}
