/*
 * Runs the first campaign battle tutorial as a step machine. TutorialManager's Update polls it
 * every frame through Run. Steps 0 to 7 pause the match to show NPC dialogue, draw a drag arrow
 * from a unit card to each NML section, and wait on the Squad.OnSpawn,
 * MatchManager.OnNMLOwnershipChanged and OnMissileHitOnHQ events. Play is then released until one
 * HQ falls. Each step does its one-time setup only while CurrentDisplayedStep is behind
 * CurrentTutorialStep, and each event handler unsubscribes itself before calling AdvanceTutorial.
 * A loss hands over to the campaign menu tutorial and flags a restart, while a win writes the
 * completion flags to the profile, starts the first act tutorial and saves.
 */
using CharacterModule;
using CommandModule;
using UnityEngine;

public class TutorialFTUEFirstCampaignBattle : BaseTutorial
{
	private bool _isCompleted;

	private bool _isInitialized;

	/// <summary>
	/// Seconds that GiveInfoAboutNMLFunctionality counts down before its dialogue appears.
	/// OnMissileHit sets it back to 1 so the missile impact stays visible for about a second.
	/// </summary>
	private float _waitTime = 1f;

	private UITutorialHelper TutorialHelper { get; set; }

	private TutorialUI TutorialUIHUD { get; set; }

	/// <summary>
	/// Runs lazily on the first Run after the match has started. The step methods dereference the
	/// cached helper and HUD without null checks, so they must be set before any step runs.
	/// </summary>
	private void Initialize()
	{
		TutorialHelper = TutorialManager.Instance.TutorialHelper;
		TutorialUIHUD = TutorialManager.Instance.TutorialUI;
		_isInitialized = true;
	}

	public override bool IsCompleted()
	{
		return _isCompleted;
	}

	public override void Run()
	{
		// Nothing runs while the manager waits for the campaign battle to be restarted. This flag
		// is raised below whenever the battle ends without the scripted win.
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsWaitingForFirstCampaignBattleRestart)
		{
			return;
		}

		// Both HQs are still alive but the result sequence has begun before step 6, so the match
		// ended without an HQ falling. This gets the same handling as the loss branch in
		// WaitForClientVictory.
		if (Building_HQ.team0 != null && Building_HQ.team1 != null && Building_HQ.team0.isAlive && Building_HQ.team1.isAlive
			&& MatchManager.instance.resultSequence && CurrentTutorialStep < 6 && !_isCompleted)
		{
			_isCompleted = true;
			UnsubscribeEvents();
			TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUECampaignMenu);
			TutorialManager.Instance.IsWaitingForFirstCampaignBattleRestart = true;
			return;
		}

		// If team1's HQ is already destroyed before step 6, the remaining scripted steps are
		// skipped and the switch goes straight to the victory check.
		if (Building_HQ.team1 != null && !Building_HQ.team1.isAlive && CurrentTutorialStep < 6 && !_isCompleted)
		{
			CurrentTutorialStep = 6;
		}

		// Before the match starts, the battle HUD content is kept hidden and no step runs.
		// PromptToCaptureFirstNMLSection shows the HUD again later.
		if (MatchManager.instance == null || !MatchManager.instance.matchStarted)
		{
			if (BattleHUD.Instance != null)
			{
				ToolKit.SetActive(BattleHUD.Instance.BattleHUDContent, false);
			}
			return;
		}

		if (!_isInitialized)
		{
			Initialize();
		}

		if (GUIManager.instance == null || TutorialHelper == null)
		{
			return;
		}

		// Steps 0, 4 and 5 only show dialogue, and nothing in this class advances them.
		// TutorialManager.AdvanceCurrentTutorial is the shown path that can move them on.
		switch (CurrentTutorialStep)
		{
			case 0:
				IntroduceNMLArea();
				break;
			case 1:
				PromptToCaptureFirstNMLSection();
				break;
			case 2:
				PromptToCaptureSecondNMLSection();
				break;
			case 3:
				WaitForNMLCapture();
				break;
			case 4:
				GiveInfoAboutNMLFunctionality();
				break;
			case 5:
				GiveInfoAboutVictoryConditions();
				break;
			case 6:
				WaitForClientVictory();				
				break;
			case 7:
				EndTutorial();
				break;
		}
	}

	public override void ForceEndTutorial()
	{
		CurrentDisplayedStep = CurrentTutorialStep - 1;
		EndTutorial();
	}

	private void UnsubscribeEvents()
	{
		Squad.OnSpawn -= OnFirstUnitSpawn;
		Squad.OnSpawn -= OnSecondUnitSpawn;
		MatchManager.OnNMLOwnershipChanged -= OnNMLCapture;
		MatchManager.OnMissileHitOnHQ -= OnMissileHit;
	}

	/// <summary>
	/// After the base call, this removes the dialogue, memo, indicators and helper arrow left by
	/// the previous step, so the next step's setup starts from an empty overlay.
	/// </summary>
	public override void AdvanceTutorial()
	{
		base.AdvanceTutorial();

		// clear current npc text
		GUIManager.instance.ShowNPCDialogueMemo(false);
		GUIManager.instance.ShowNPCDialogue(false, string.Empty);
		TutorialHelper.ClearTutorialIndicators();
		TutorialUIHUD.ClearCurrentTutorialHelper();
		TutorialUIHUD.ClearCurrentTutorialIndicator();
	}

	private void PauseGame(bool state)
	{
		// Every pause or unpause goes through here, so a card that is being dragged at that moment
		// is released along with the change.
		TutorialManager.Instance.TutorialPaused = state;
		ClearDraggedCard();
	}

	private void ClearDraggedCard()
	{
		// Deal with drag indicators sticking after card is returned
		if (CardSelectionDragDrop.isDragging)
		{
			CardSelectionDragDrop.ResetDrag();
		}
	}

	/// <summary>
	/// Step 0 pauses the match, blocks unit spawning until step 6 lifts the block, sends analytics
	/// steps 1 and 2, and shows the NML dialogue once.
	/// </summary>
	private void IntroduceNMLArea()
	{
		if (MatchManager.instance != null && MatchManager.instance.matchStarted)
		{
			if (CurrentDisplayedStep < CurrentTutorialStep)
			{
				CurrentDisplayedStep = CurrentTutorialStep;
				PauseGame(true);
				TutorialManager.Instance.DisableUnitSpawn = true;
				AnalyticsEventSender.SendTutorialStepEvent("Second tutorial battle start", AnalyticsEventSender.AnalyticsGroup.FirstCampaignBattle, 1);
				AnalyticsEventSender.SendTutorialStepEvent("Flower Adams", AnalyticsEventSender.AnalyticsGroup.FirstCampaignBattle, 2);

				GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUE_NML"));
			}
		}
	}

	private void PromptToCaptureFirstNMLSection()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			TutorialUIHUD.ShowBattleHUD(true);

			// The arrow waits until the battle HUD reports Deployed. Returning early leaves
			// CurrentDisplayedStep behind, so ShowBattleHUD and this check repeat on every frame
			// until then.
			if (BattleHUD.Instance != null)
			{
				if (!BattleHUD.Instance.Deployed)
				{
					return;
				}
			}

			// The section's world position is projected through the player camera, or becomes
			// Vector3.zero when there is no player squad or camera. Its z is then replaced with
			// the tutorial HUD's depth so the helper sits on the HUD plane.
			Vector3 pointWorldPosition = GetWorldPositionOnScreen(MatchManager.instance.FirstNMLSectionPosition);
			pointWorldPosition.z = TutorialUIHUD.transform.position.z;

			// WantedSquadTypeSpawn names the card the tutorial expects, here the fire team. The
			// drag arrow runs from that card's button to the helper placed over the first section.
			TutorialManager.Instance.WantedSquadTypeSpawn = CharacterManager.SquadTypes.CARD_FIRETEAM;
			TutorialUIHUD.InstantiateTutorialHelperObjectToPosition(pointWorldPosition);

			RectTransform highlightTransform = !TutorialUIHUD.CurrentTutorialHelperObject ? null : TutorialUIHUD.CurrentTutorialHelperObject.transform as RectTransform;
			RectTransform unitButton = TutorialUIHUD.CardSelectionReference.GetUnitButtonTransform(CharacterManager.SquadTypes.CARD_FIRETEAM);
			TutorialUIHUD.ShowDragIndicatorToRectTransformFromSource(highlightTransform, unitButton);

			// This subscription happens once because the block runs only on the first displayed
			// frame. The handler does not check which squad spawned.
			Squad.OnSpawn += OnFirstUnitSpawn;

			CurrentDisplayedStep = CurrentTutorialStep;
		}
	}

	private void OnFirstUnitSpawn()
	{
		Squad.OnSpawn -= OnFirstUnitSpawn;
		AnalyticsEventSender.SendTutorialStepEvent("First unit spawned on NML", AnalyticsEventSender.AnalyticsGroup.FirstCampaignBattle, 3);

		AdvanceTutorial();
	}

	private void PromptToCaptureSecondNMLSection()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			// This mirrors the first prompt but uses the RPG card and the second section. There is
			// no Deployed wait because the HUD was already shown in step 1.
			Vector3 pointWorldPosition = GetWorldPositionOnScreen(MatchManager.instance.SecondNMLSectionPosition);
			pointWorldPosition.z = TutorialUIHUD.transform.position.z;

			TutorialManager.Instance.WantedSquadTypeSpawn = CharacterManager.SquadTypes.CARD_RPG;
			TutorialUIHUD.InstantiateTutorialHelperObjectToPosition(pointWorldPosition);

			RectTransform highlightTransform = !TutorialUIHUD.CurrentTutorialHelperObject ? null : TutorialUIHUD.CurrentTutorialHelperObject.transform as RectTransform;
			RectTransform unitButton = TutorialUIHUD.CardSelectionReference.GetUnitButtonTransform(CharacterManager.SquadTypes.CARD_RPG);
			TutorialUIHUD.ShowDragIndicatorToRectTransformFromSource(highlightTransform, unitButton);

			Squad.OnSpawn += OnSecondUnitSpawn;

			CurrentDisplayedStep = CurrentTutorialStep;
		}
	}

	private void OnSecondUnitSpawn()
	{
		Squad.OnSpawn -= OnSecondUnitSpawn;
		AnalyticsEventSender.SendTutorialStepEvent("Second unit spawned on NML", AnalyticsEventSender.AnalyticsGroup.FirstCampaignBattle, 4);

		AdvanceTutorial();
	}


	/// <summary>
	/// Step 3 resumes play, clears the requested card so any unit may be placed, and starts
	/// listening for NML ownership changes.
	/// </summary>
	private void WaitForNMLCapture()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			PauseGame(false);
			TutorialManager.Instance.WantedSquadTypeSpawn = CharacterManager.SquadTypes.NONE;
			MatchManager.OnNMLOwnershipChanged += OnNMLCapture;

			CurrentDisplayedStep = CurrentTutorialStep;
		}
	}

	private void OnNMLCapture()
	{
		// Ownership can change to either team, and only a change to the player's team ends the
		// wait. A tutorial missile is then fired, and its hit on an HQ advances to step 4.
		if (MatchManager.instance.NMLOwnerTeam == Squad.playerInstance.team)
		{
			MatchManager.OnNMLOwnershipChanged -= OnNMLCapture;
			MatchManager.OnMissileHitOnHQ += OnMissileHit;
			MatchManager.instance.TutorialLaunchMissile();
		}
	}

	private void OnMissileHit()
	{
		MatchManager.OnMissileHitOnHQ -= OnMissileHit;
		_waitTime = 1f;

		AdvanceTutorial();
	}

	private void GiveInfoAboutNMLFunctionality()
	{
		// Counting down with Time.deltaTime holds the dialogue back about one second after the
		// hit. At 60 frames per second, a value of 1 reaches zero after about 60 Run calls.
		if (_waitTime > 0f)
		{
			_waitTime -= Time.deltaTime;
			return;
		}

		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			PauseGame(true);
			AnalyticsEventSender.SendTutorialStepEvent("NML explained", AnalyticsEventSender.AnalyticsGroup.FirstCampaignBattle, 5);

			GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUEFIRSTBATTLE_HOLDING_NML"));
			CurrentDisplayedStep = CurrentTutorialStep;
		}
	}

	private void GiveInfoAboutVictoryConditions()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			PauseGame(true);
			AnalyticsEventSender.SendTutorialStepEvent("Victory conditions explained", AnalyticsEventSender.AnalyticsGroup.FirstCampaignBattle, 6);

			GUIManager.instance.ShowNPCDialogue(true, I2.Loc.ScriptLocalization.Get("Tutorial/FTUEFIRSTBATTLE_WINNING"));
			CurrentDisplayedStep = CurrentTutorialStep;
		}
	}


	/// <summary>
	/// Step 6 first lifts the pause and the spawn block once, then checks HQ health every frame.
	/// The loss check comes before the win check, so a destroyed team0 HQ wins out over a running
	/// result sequence.
	/// </summary>
	private void WaitForClientVictory()
	{
		// Stop waiting for spawns
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			GUIManager.instance.ShowNPCDialogue(false, string.Empty);
			PauseGame(false);
			TutorialManager.Instance.DisableUnitSpawn = false;
		}

		// Lose
		if (!Building_HQ.team0.isAlive)
		{
			_isCompleted = true;
			UnsubscribeEvents();
			TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUECampaignMenu);
			TutorialManager.Instance.IsWaitingForFirstCampaignBattleRestart = true;
			return;
		}

		// Win
		if (!Building_HQ.team1.isAlive || (MatchManager.instance != null && MatchManager.instance.resultSequence))
		{
			// Either team1's HQ dying or the match result sequence starting counts as a win here.
			// Advancing moves to step 7, which ends the tutorial.
			AnalyticsEventSender.SendTutorialStepEvent("Second battle victory", AnalyticsEventSender.AnalyticsGroup.FirstCampaignBattle, 7);
			AdvanceTutorial();
		}
	}

	/// <summary>
	/// This also runs through ForceEndTutorial. It marks the first battle, campaign battle and
	/// campaign menu tutorials as complete, starts the first act tutorial, then saves the profile
	/// so the flags persist.
	/// </summary>
	private void EndTutorial()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			_isCompleted = true;
			UnsubscribeEvents();
			GUIManager.instance.ShowNPCDialogue(false, string.Empty);
			PauseGame(false);
			TutorialManager.Instance.DisableUnitSpawn = false;

			ProfileManager.m_TutorialFirstBattleCompleted = true;
			ProfileManager.m_TutorialCampaignBattleCompleted = true;
			ProfileManager.m_TutorialCampaignMenuCompleted = true;

			// StartTutorial replaces the manager's current tutorial, so after this call the
			// manager runs the first act tutorial instead of this one.
			TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUEFirstAct);

			// Save profile
			ProfileManager.Instance.SavePlayer();
		}
	}

	private Vector3 GetWorldPositionOnScreen(Vector3 worldPosition)
	{
		if (Squad.playerInstance == null || Squad.PlayerCamera == null)
		{
			return Vector3.zero;
		}

		Vector3 positionOnScreen = ToolKit.GetPositionOnScreenWithWantedCamera(worldPosition, Squad.PlayerCamera);
		return positionOnScreen;
	}

	private void GiveThePlayerNMLAreaInfoPartOne()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			GUIManager.instance.ShowNPCDialogue(true, "The middle of the battlefield is known as a No Man's Land.");
		}
	}

	private void GiveThePlayerNMLAreaInfoPartTwo()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			GUIManager.instance.ShowNPCDialogue(true, "Control both sides of the Forest to guide our Artillery to attack the enemy HQ.");
		}
	}
}
