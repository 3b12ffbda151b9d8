/*
 * Drives the first in-battle tutorial as a state machine that Run steps once per call, switching
 * on CurrentTutorialStep. Each step method runs its one-time setup only when CurrentDisplayedStep
 * is below CurrentTutorialStep, then records the step as displayed. It then waits on a per-frame
 * countdown or a game condition before calling AdvanceTutorial, which hides dialogue, bubbles,
 * indicators and helpers. Progress is shared with TutorialManager.Instance through flags such as
 * TutorialPaused, generateResources, WantedCommandTypeSpawn and DisableUnitSpawn. Once the final
 * step is reached, or the team1 HQ's health drops to zero, the tutorial is marked completed.
 */
using CommandModule;
using CharacterModule;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
public class TutorialFTUE : BaseTutorial
{
	private readonly BattleHUD _battleHUDReference;
	private Squad _firstSquad;

	private bool _completed;
	private int numberOfCapturedPoint;
	private bool _spawnEnemies;
	private float _spawnTimer;
	/// <summary>
	/// Seconds between periodic enemy spawns once _spawnEnemies is turned on in the victory-wait
	/// step.
	/// </summary>
	private float _spawnTime = 15.0f;
	public static bool victoryPointCaptured = false;
	private TutorialUI _tutorialUI;
	private int _previousOwnedSquadAmount;
	private float _timeWithoutSpawnedSquads;

	private int _conditionalTutorialStep;

	/// <summary>
	/// Each of these countdowns is decremented in place and never reset, so its step advances only
	/// once.
	/// </summary>
	private float _enemyHQShownTime = 3f;
	private bool _hasShownEnemyHQTutorialEvent = false;

	private float _waitTimeAfterBattleHUDReveal = 0.5f;
	private bool _hasRevealedBattleHUD = false;

	private float _waitTimeAfterSpawningEnemySquad = 1f;
	private bool _hasSpawnedEnemySquad = false;

	private float _waitAfterAnnounce = 1f;
	private bool _hasSpawnedFirstCommand = false;

	private float _timeToWaitAfterSpawningSquad = 3f;
	private bool _hasSpawnedSquad = false;

	private float _timeToWaitBeforeDismissingSpeechBubble = 3f;
	private bool _hasDismissedSpeechBubble = false;

	public TutorialFTUE() : base()
	{
		if( GUIManager.instance == null || GUIManager.instance.ingamePanel == null )
		{
			return;
		}

		_battleHUDReference = GUIManager.instance.ingamePanel.GetComponent<BattleHUD>();
	}

	public override bool IsCompleted()
    {
		return _completed;
    }

	private void Start()
	{
		AnalyticsEventSender.SendTutorialStepEvent( "Tutorial loading ends", 2, 0 );
		_spawnEnemies = false;
		CurrentTutorialStep = 0;
		_conditionalTutorialStep = 0;
	}

	public override void Run()
	{
		if( GUIManager.instance == null )
		{
			return;
		}

		if( _tutorialUI == null && TutorialManager.Instance.TutorialUI != null )
		{
			_tutorialUI = TutorialManager.Instance.TutorialUI;
		}

		// Subtracting _spawnTime keeps the overshoot, e.g. a timer of 15.02 spawns and carries
		// 0.02 into the next interval. The timer stops while the tutorial is paused.
		if( _spawnEnemies && !TutorialManager.Instance.TutorialPaused )
		{
			_spawnTimer += Time.deltaTime;
			if( _spawnTimer >= _spawnTime )
			{
				SpawnEnemy();
				_spawnTimer -= _spawnTime;
			}
		}

		#region Track the amount of player squads
		// Squad tracking starts only after the command-drag step. A rise in the player's squad
		// count clears the current indicator, but only when _conditionalTutorialStep is above
		// zero. Any change in the count resets the idle timer.
		if( CurrentTutorialStep > (int)TutorialSteps.FTUE_COMMANDS_EXPLAINED_DURING_DRAG )
		{
			int amountOfPlayerSquads = GetAmountOfPlayerSquads();
			if( amountOfPlayerSquads != _previousOwnedSquadAmount )
			{
				if( amountOfPlayerSquads > _previousOwnedSquadAmount && _conditionalTutorialStep > 0 )
				{
					_tutorialUI.ClearCurrentTutorialIndicator();
				}

				_previousOwnedSquadAmount = amountOfPlayerSquads;
				_timeWithoutSpawnedSquads = 0.0f;
			}
			else
			{
				// Idle time accumulates only while no tutorial indicator is on screen.
				if( !_tutorialUI.HasActiveTutorialIndicator )
				{
					_timeWithoutSpawnedSquads += Time.deltaTime;
				}
			}
		}
		#endregion

		// This check runs every call, but EndTutorial acts only once because of its displayed-step
		// guard.
		if( Building_HQ.team1 != null && Building_HQ.team1.health <= 0.0f )
		{
			EndTutorial();
		}

		switch( CurrentTutorialStep )
		{
			case (int)TutorialSteps.FTUE_NONE:
			{
				// Resources stay off until the match starts; ShowHowToSpawnUnits turns them on
				// later.
				TutorialManager.Instance.generateResources = false;
				if( MatchManager.instance != null && MatchManager.instance.matchStarted )
				{
					AnalyticsEventSender.SendTutorialStepEvent( "Tutorial starts", 3, 0 );
					TutorialManager.Instance.EnableElement( TutorialUI.TutorialUIElement.ManPower );
					AdvanceStep( 1 );
				}
				else
				{
					TutorialManager.Instance.HideElement(TutorialUI.TutorialUIElement.ManPower);
				}
				break;
			}
			case (int)TutorialSteps.FTUE_INTRO:
			{
				Intro();
				break;
			}
			case (int)TutorialSteps.FTUE_ENEMY_HQ_TUTORIAL_EVENT:
			{
				EnemyHQ();
				break;
			}
			case (int)TutorialSteps.FTUE_REVEAL_BATTLE_HUD:
			{
				RevealBattleHUD();
				break;
			}
			case (int)TutorialSteps.FTUE_SHOW_HOW_TO_SPAWN_UNITS:
			{
				ShowHowToSpawnUnits();
				break;
			}
			case (int)TutorialSteps.FTUE_SPAWN_ENEMY_SQUAD:
			{
				SpawnEnemySquad();
				break;
			}
			case (int)TutorialSteps.FTUE_FIRST_SQUAD_BUTTON:
			{
				SetWantedCommand();
				break;
			}
			case (int)TutorialSteps.FTUE_COMMANDS_EXPLAINED_DURING_DRAG:
			{
				ShowHowToSpawnCommand();
				break;
			}
			case (int)TutorialSteps.FTUE_EXPLAIN_COMMANDS:
			{
				ExplainCommandPoints();
				break;
			}
			case (int)TutorialSteps.FTUE_WAITING_FOR_BATTLE_END:
			{
				WaitForClientVictory();
				break;
			}
			case (int)TutorialSteps.FTUE_END_TUTORIAL:
			{
				EndTutorial();
				break;
			}
			default:
			{
				break;
			}
		}
	}

	public override void AdvanceTutorial()
	{
		base.AdvanceTutorial();

		GUIManager.instance.ShowNPCDialogueThoughBubble( false );
		GUIManager.instance.ShowNPCDialogue( false, string.Empty );
		_tutorialUI.ShowTutorialEvent( false, string.Empty );
		_tutorialUI.ShowSpeechBubble( false, string.Empty );
		_tutorialUI.ClearCurrentTutorialIndicator();
		_tutorialUI.ClearCurrentTutorialHelper();

		// The value passed is the current step minus one, so the Intro analytics event fires when
		// the current step is one past FTUE_INTRO.
		SendAnalyticsEvent( CurrentTutorialStep - 1 );
	}

	private void SendAnalyticsEvent( int tutorialStep )
	{
		if(tutorialStep == (int)TutorialSteps.FTUE_INTRO )
		{
			AnalyticsEventSender.SendTutorialStepEvent( "Sun Tzu", 4, 0 );
		}
	}

	private void Intro()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			PauseGame( true );
			GUIManager.instance.ShowNPCDialogue( true, I2.Loc.ScriptLocalization.Get( "Tutorial/FTUE_WELCOME" ) );
		}
	}

	private void EnemyHQ()
	{
		if( _hasShownEnemyHQTutorialEvent == false )
		{
			PauseGame( true );
			_tutorialUI.ShowTargetHQIndicator( true );
			_tutorialUI.ShowTutorialEvent( true, I2.Loc.ScriptLocalization.Get("MoW/DESTROY_ENEMY_HQ") );
            AnalyticsEventSender.SendTutorialStepEvent("Destroy HQ Tip", 5, 0);
            _hasShownEnemyHQTutorialEvent = true;
		}

		// The hint stays for 3 seconds of scaled frame time, then the HQ indicator is hidden and
		// the tutorial moves on.
		_enemyHQShownTime -= Time.deltaTime;
		if( _enemyHQShownTime < 0f )
		{
			_tutorialUI.ShowTargetHQIndicator( false );
			AdvanceTutorial();
		}
	}

	private void RevealBattleHUD()
	{
		if( _hasRevealedBattleHUD == false )
		{
			_tutorialUI.ShowBattleHUD( true );
			_tutorialUI.ShowNMLIndicators( false );
			_hasRevealedBattleHUD = true;
		}

		_waitTimeAfterBattleHUDReveal -= Time.deltaTime;
		if( _waitTimeAfterBattleHUDReveal < 0f )
		{
			// The game is unpaused half a second after the HUD appears; EnemyHQ paused it before.
			PauseGame( false );
			AdvanceTutorial();
		}
	}

	private void SpawnEnemySquad()
	{
		if( _hasSpawnedEnemySquad == false )
		{
			SpawnEnemyAtUpperLeftCorner();
			_hasSpawnedEnemySquad = true;
		}

		if( _hasSpawnedEnemySquad == true )
		{
			_waitTimeAfterSpawningEnemySquad -= Time.deltaTime;
			if( _waitTimeAfterSpawningEnemySquad < 0f )
			{
				PauseGame( true );
				AdvanceTutorial();
			}
		}
	}

	/// <summary>
	/// Skips spawning while more than 2 live enemy squads exist, so these periodic spawns stop
	/// adding once 3 are alive.
	/// </summary>
	private void SpawnEnemy()
	{
		if( GetAmountOfEnemySquads() > 2 )
		{
			return;
		}
		Vector3 position = BotAI.GetSpawnPosition();
		MatchManager.instance.SpawnBotAt( 1, CharacterManager.SquadTypes.CARD_FIRETEAM, 1, 1, position );
	}

	private void SpawnEnemyAtUpperLeftCorner()
	{
		if( Building_HQ.team1 == null )
		{
			return;
		}

		// Spawn enemy in the upper left corner
		Vector3 position = Building_HQ.team1.cachedTransform.position;
		// Mirrors the team1 HQ across the z axis, e.g. (10, 0, 40) becomes (10, 0, -40). The point
		// is then snapped to the nearest NavMesh spot within 50 units, or used as is if sampling
		// fails.
		position.z = -position.z;
		NavMeshHit hit;
		if( NavMesh.SamplePosition( position, out hit, 50f, NavMesh.AllAreas ) )
		{
			position = hit.position;
		}
		MatchManager.instance.SpawnBotAt( 1, CharacterManager.SquadTypes.CARD_SQUAD, 1, 1, position );
	}

	private void SetWantedCommand()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			CurrentDisplayedStep = CurrentTutorialStep;

			// During the 1-second announce, the wanted command type is LAST_ITEM; afterwards it
			// becomes COMMAND_BOMB_DROP as the step advances.
			TutorialManager.Instance.WantedCommandTypeSpawn = CommandManager.CommandTypes.LAST_ITEM;
			_tutorialUI.EnableCommandPointsAnimation( true );
			_tutorialUI.ShowCommandUI();
		}

		if( _waitAfterAnnounce > 0f )
		{
			_waitAfterAnnounce -= Time.deltaTime;
		}
		else
		{
			TutorialManager.Instance.WantedCommandTypeSpawn = CommandManager.CommandTypes.COMMAND_BOMB_DROP;
			AdvanceTutorial();
		}
	}

	private void ShowHowToSpawnCommand()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			PauseGame( true );

			// The helper object is placed over the first enemy character's screen position,
			// keeping the tutorial UI's own z so it stays on that canvas plane.
			Vector3 position = GetEnemyCharacterPositionOnScreen();
			position.z = _tutorialUI.transform.position.z;
			_tutorialUI.InstantiateTutorialHelperObjectToPosition( position );
			_tutorialUI.ShowHowToSpawnCommandsToRectTransform( _tutorialUI.CurrentTutorialHelperObject == null ? null : _tutorialUI.CurrentTutorialHelperObject.transform as RectTransform );

			AnalyticsEventSender.SendTutorialStepEvent( "First command drag", 7, 1 );

			CurrentDisplayedStep = CurrentTutorialStep;
		}

		if( TutorialManager.Instance.FirstCommandSpawned )
		{
			if( !_hasSpawnedFirstCommand )
			{
				_tutorialUI.ClearCurrentTutorialIndicator();
				AnalyticsEventSender.SendTutorialStepEvent( "First command drag finished", 7, 2 );
				TutorialManager.Instance.WantedCommandTypeSpawn = CommandManager.CommandTypes.LAST_ITEM;
				_hasSpawnedFirstCommand = true;
			}

			// Counts down with unscaled time, so the delay passes in real seconds whatever
			// Time.timeScale is.
			TutorialManager.Instance.TimeBeforeExplainingCommands -= Time.unscaledDeltaTime;
			if (TutorialManager.Instance.TimeBeforeExplainingCommands > 0f)
			{
				return;
			}

			CompleteCommandExplanation();

			TutorialManager.Instance.DisableUnitSpawn = false;
			AdvanceTutorial();
			// The wanted command type is cleared only after AdvanceTutorial has run.
			TutorialManager.Instance.WantedCommandTypeSpawn = CommandManager.CommandTypes.NONE;
		}
	}

	private void ExplainCommandPoints()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			AnalyticsEventSender.SendTutorialStepEvent( "Announce commands", 9, 0 );
			GUIManager.instance.ShowNPCDialogue( true, I2.Loc.ScriptLocalization.Get( "Tutorial/FTUE_COMMAND" ) );
			GUIManager.instance.ShowNPCDialogueThoughBubble( true );

			TutorialManager.Instance.ExplainingCommands = true;
			CurrentDisplayedStep = CurrentTutorialStep;
		}
	}

	private void ShowHowToSpawnUnits()
	{
		// Nothing happens in this step until the battle HUD exists and reports Deployed.
		if( BattleHUD.Instance == null || BattleHUD.Instance.Deployed == false )
		{
			return;
		}

		// The first frame at least one player squad exists, the deploy indicator is cleared and
		// the first entry of Squad.allInstances is stored. After that, a 3-second countdown runs
		// before the step advances.
		if( GetAmountOfPlayerSquads() >= 1 && _hasSpawnedSquad == false )
		{
			_tutorialUI.ClearCurrentTutorialIndicator();
			_firstSquad = Squad.allInstances[0];
			_hasSpawnedSquad = true;
			AnalyticsEventSender.SendTutorialStepEvent( "First unit *drag finished*", 7, 0 );
		}

		if( _hasSpawnedSquad == true )
		{
			_tutorialUI.ShowSpeechBubble( false, string.Empty );
			_timeToWaitAfterSpawningSquad -= Time.deltaTime;
			if( _timeToWaitAfterSpawningSquad < 0f )
			{
				AdvanceTutorial();
				return;
			}
		}

		// This setup runs after the advance check, so the deploy hint and resource generation
		// start on the first deployed frame.
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			TutorialManager.Instance.generateResources = true;
			_tutorialUI.ShowHowToDeploy();
			_tutorialUI.ShowSpeechBubble( true, I2.Loc.ScriptLocalization.Get( "Tutorial/DEPLOY_UNITS" ) );
			CurrentDisplayedStep = CurrentTutorialStep;

			AnalyticsEventSender.SendTutorialStepEvent( "First unit drag", 6, 0 );
		}
	}

	private void WaitForClientVictory()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			CurrentDisplayedStep = CurrentTutorialStep;

			PauseGame( false );
			CompleteCommandExplanation();
			TutorialManager.Instance.ExplainingCommands = false;

			// Send user to finish the battle
			_tutorialUI.ShowSpeechBubble( true, I2.Loc.ScriptLocalization.Get( "Tutorial/FINISH_THE_ENEMY" ) );
			TutorialManager.Instance.AllowHQArtilleryFire = true;

			// Enables the periodic SpawnEnemy calls handled at the top of Run.
			_spawnEnemies = true;
		}

		#region Time before dismissing speech bubble
		if( _timeToWaitBeforeDismissingSpeechBubble > 0f )
		{
			_timeToWaitBeforeDismissingSpeechBubble -= Time.deltaTime;
			// The bubble is hidden on the frame the 3-second countdown first goes below zero.
			if( _timeToWaitBeforeDismissingSpeechBubble < 0f
				&& _hasDismissedSpeechBubble == false )
			{
				_tutorialUI.ShowSpeechBubble( false, string.Empty );
				_hasDismissedSpeechBubble = true;
			}
		}
		#endregion
		
		// Check if the enemy HQ is destroyed
		if( !Building_HQ.team1.isAlive )
		{
			AnalyticsEventSender.SendTutorialStepEvent( "Victory", 12, 0 );
			AdvanceTutorial();
		}
    }

	private void EndTutorial()
	{
		if( CurrentDisplayedStep < CurrentTutorialStep )
		{
			_tutorialUI.ClearCurrentTutorialIndicator();

			PauseGame( false );
			CurrentDisplayedStep = CurrentTutorialStep;
			_completed = true;

			AnalyticsEventSender.SendTutorialStepEvent( "Battle tutorial end", 13, 0 );

			TutorialManager.Instance.DisableUnitSpawn = false;
		}
	}

	private void PauseGame( bool state )
	{
		// Besides setting the manager's pause flag, any card drag in progress is cancelled, in
		// both directions.
		TutorialManager.Instance.TutorialPaused = state;
		ClearDraggedCard();
	}

	private void ClearDraggedCard()
	{
		if( !CardSelectionDragDrop.isDragging )
		{
			return;
		}

		CardSelectionDragDrop.ResetDrag();
	}

	private void CompleteCommandExplanation()
	{
		TutorialManager.Instance.ExplainingCommands = false;
		TutorialManager.Instance.HasExplainedCommands = true;
		TutorialManager.Instance.WaitingForCommandSpawn = false;
	}

	public override void ForceEndTutorial()
	{
		// EndTutorial only acts when CurrentDisplayedStep is below CurrentTutorialStep, so the
		// forced step value has to be above the displayed one.
		CurrentTutorialStep = 18;
		EndTutorial();
	}

	/// <summary>
	/// Returns the screen position of the first character not on the player's team, or zero when
	/// there is no player squad, no player camera or no such character.
	/// </summary>
	private Vector3 GetEnemyCharacterPositionOnScreen()
	{
		if( Squad.playerInstance == null || Squad.PlayerCamera == null )
		{
			return Vector2.zero;
		}

		foreach( Character c in Character.allInstances )
		{
			if( c.team == Squad.playerInstance.team )
			{
				continue;
			}

			Vector3 position = ToolKit.GetPositionOnScreenWithWantedCamera( c.cachedTransform.position, Squad.PlayerCamera );
			return position;
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Counts non-author squads on the player's team, including squads that are no longer alive,
	/// and returns 0 when there is no player squad.
	/// </summary>
	private int GetAmountOfPlayerSquads()
	{
		if( Squad.playerInstance == null )
		{
			return 0;
		}

		int amount = 0;
		for( int i = 0; i < Squad.allInstances.Count; i++ )
		{
			Squad squad = Squad.allInstances[i];
			if( squad == null || squad.isAuthorSquad )
			{
				continue;
			}

			if( squad.team == Squad.playerInstance.team )
			{
				++amount;
			}
		}

		return amount;
	}

	/// <summary>
	/// Unlike the player count, this skips squads that are not alive, so only living enemy squads
	/// limit SpawnEnemy.
	/// </summary>
	private int GetAmountOfEnemySquads()
	{
		int amount = 0;
		for( int i = 0; i < Squad.allInstances.Count; i++ )
		{
			Squad squad = Squad.allInstances[i];
			if( squad == null || squad.isAuthorSquad || !squad.isAlive )
			{
				continue;
			}

			if( squad.team != Squad.playerInstance.team )
			{
				++amount;
			}
		}

		return amount;
	}
}
