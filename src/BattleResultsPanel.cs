/*
 * Shows the end-of-match results screen. Setup records the winner, plays victory or defeat audio,
 * picks the victory, defeat or draw layout, fills in names and officer portraits, and seeds the
 * XP, medal and reward tweens from ProfileManager's pre-match and post-match totals. Animator
 * events then drive the sequence: AnimationEventSetAnimation fires the result trigger, or waits on
 * OnInitialized if Setup has not run yet. AnimationEventRefreshResults runs a two-second coroutine
 * that counts every bar and label up, and AnimationEventAllowContinueTap opens input. Taps or
 * QuitResults advance _currentStep through ContinueAnimation, AnimationEventQuitResults leaves the
 * panel, and OnDisable resets the step and flags so the panel can be shown again.
 */
using System;
using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class BattleResultsPanel : MonoBehaviour, IPointerDownHandler
{
	/// <summary>
	/// Holds callbacks that Setup invokes once the teams are known. AnimationEventSetAnimation
	/// queues itself here when it fires before Setup, and OnDisable clears it.
	/// </summary>
	internal Action OnInitialized;

	[Header("Victory Result Visuals")]
	public Image VictoryPlayerOfficerPortrait;

	public Image VictoryOpponentOfficerPortait;

	public TextMeshProUGUI VictoryPlayerNameLabel;

	public TextMeshProUGUI VictoryOpponentNameLabel;

	[Header("Defeat Result Visuals")]
	public Image DefeatPlayerOfficerPortrait;

	public Image DefeatOpponentOfficerPortait;

	public TextMeshProUGUI DefeatPlayerNameLabel;

	public TextMeshProUGUI DefeatOpponentNameLabel;

	[Header("Draw Result Visuals")]
	public Image DrawPlayerOfficerPortrait;

	public Image DrawOpponentOfficerPortait;

	public TextMeshProUGUI DrawPlayerNameLabel;

	public TextMeshProUGUI DrawOpponentNameLabel;

	[Header("Rewards Header")]
	public TextMeshProUGUI VictoryLabel;

	public TextMeshProUGUI DefeatLabel;

	public TextMeshProUGUI DrawLabel;

	public RectTransform RankProgressBarWidthReference;

	public RectTransform RankProgressBar;

	public Image RankCurrentImage;

	public Image RankNextImage;

	public TextMeshProUGUI RankProgressLabel;

	public TextMeshProUGUI RankCurrentLabel;

	public TextMeshProUGUI RankNextLabel;

	[Header("Level")]
	public RectTransform LevelProgressBarWidthReference;

	public RectTransform LevelProgressBar;

	public TextMeshProUGUI LevelProgressLabel;

	public TextMeshProUGUI CurrentLevelLabel;

	public TextMeshProUGUI NextLevelLabel;

	public AudioClip gainLevel;

	internal AudioSource gainXPAudioSource;

	public TextMeshProUGUI MedalsGainedLabel;

	public TextMeshProUGUI GoldGainedLabel;

	public TextMeshProUGUI SilverKeysGainedLabel;

	public TextMeshProUGUI GoldKeysGainedLabel;

	public AudioSource victoryMusic;

	private int _currentMatchPlayerTeam;

	/// <summary>
	/// Winning team index. -1 marks a draw, which every victory/defeat/draw branch below checks
	/// separately.
	/// </summary>
	private int _currentWinnerTeam = -1;

	/// <summary>
	/// Setup always makes this the other of teams 0 and 1 from the player's team.
	/// </summary>
	private int _currentMatchOpponentTeam = 1;

	/// <summary>
	/// Each _from/_to pair is a tween endpoint set in Setup, and the matching _current value is the
	/// interpolated value for the current frame. _currentLevelXP and _nextLevelXP are the XP bounds
	/// of the level being shown.
	/// </summary>
	private int _currentXP;

	private int _fromXP;

	private int _toXP;

	private int _currentLevelXP;

	private int _nextLevelXP;

	private int _currentLevel;

	private int _fromLevel;

	private int _toLevel;

	private int _nextLevel;

	/// <summary>
	/// Filled on the first Setup and kept afterwards, because InitializePlayerXPAndLevel only
	/// assigns it while it is zero or below.
	/// </summary>
	private int _maxLevel;

	private int _currentMedals;

	private int _fromMedals;

	private int _toMedals;

	private int _currentRankMedals;

	private int _nextRankMedals;

	private int _currentMedalRank;

	private int _nextMedalRank;

	/// <summary>
	/// Both come from GameConfig's last medal rank in Awake and stay 0 if that returns null.
	/// </summary>
	private int _maxMedalRank;

	private int _maxRankMedals;

	private int _currentGainedMedals;

	private int _fromGainedMedals;

	private int _toGainedMedals;

	private int _currentGold;

	private int _fromGold;

	private int _toGold;

	private int _currentSilverKeys;

	private int _fromSilverKeys;

	private int _toSilverKeys;

	private int _currentGoldKeys;

	private int _fromGoldKeys;

	private int _toGoldKeys;

	/// <summary>
	/// Key counts needed for each chest type. They stay 0 when the chest config is not loaded or
	/// either chest entry is missing.
	/// </summary>
	private int _premiumChestCost;

	private int _basicChestCost;

	/// <summary>
	/// Set when the XP tween crosses a level boundary. AnimationEventQuitResults then opens the
	/// level-up panel instead of going back.
	/// </summary>
	private bool _hasLevelled;

	private bool _teamsInitialized;

	[Header("Animator")]
	public Animator PanelAnimator;

	/// <summary>
	/// Counts unscaled seconds while waiting for a tap at step 0, so the results advance by
	/// themselves after _failSafeTime.
	/// </summary>
	private float _failSafeTimeElapsed;

	private float _failSafeTime = 10f;

	/// <summary>
	/// 0 before the first continue and 1 after the rewards are shown. ContinueAnimation increments
	/// it on every advance.
	/// </summary>
	private int _currentStep;

	private bool _canContinue;

	private bool _isQuitting;
	public GameObject MedalRankContent, GainedMedalsContent, GainedGoldContent, GainedSilverKeysContent, GainedGoldKeysContent, OperationsContent, ResultsContinueButton, VictoryResultContent, DefeatResultContent, DrawResultContent;

	private void Awake()
	{
		GetChestCostData();
		GetLastMedalRank();
	}

	private void GetChestCostData()
	{
		ChestConfig chestConfig = ConfigData.GetChestConfig();
		if (chestConfig.IsLoaded)
		{
			ChestData chestData = chestConfig.GetChestData("CHEST_PREMIUM");
			ChestData chestData2 = chestConfig.GetChestData("CHEST_BASIC");
			if (!(chestData == null) && !(chestData2 == null))
			{
				_premiumChestCost = chestData.Cost;
				_basicChestCost = chestData2.Cost;
			}
		}
	}

	private void GetLastMedalRank()
	{
		GameConfig.MedalRank lastMedalRank = GameConfig.GetLastMedalRank();
		if (lastMedalRank != null)
		{
			_maxMedalRank = lastMedalRank.rankLevel;
			_maxRankMedals = lastMedalRank.requirement;
		}
	}

	private void OnDisable()
	{
		if (victoryMusic != null)
		{
			victoryMusic.Stop();
		}
		ClearPreviousData();
		OnInitialized = null;
		_teamsInitialized = false;
	}

	/// <summary>
	/// Uses unscaled time so the auto-advance still runs when Time.timeScale is 0. Only step 0 is
	/// covered; later steps wait for input.
	/// </summary>
	private void Update()
	{
		if (_currentStep == 0 && _canContinue)
		{
			if (_failSafeTimeElapsed < _failSafeTime)
			{
				_failSafeTimeElapsed += Time.unscaledDeltaTime;
			}
			else
			{
				ContinueAnimation();
			}
		}
	}

	/// <summary>
	/// Entry point, called with the winning team (-1 for a draw). The content helpers below read
	/// _currentWinnerTeam and the team fields, so those are assigned first. Returns early if the
	/// Unity object has already been destroyed.
	/// </summary>
	internal void Setup(int winnerTeam, string opponentName, Officer.OfficerType opponentOfficer)
	{
		if (this == null || base.gameObject == null)
		{
			return;
		}
		_currentWinnerTeam = winnerTeam;
		// Falls back to team 0 when no player squad exists, which makes team 1 the opponent.
		_currentMatchPlayerTeam = ((Squad.playerInstance != null) ? Squad.playerInstance.team : 0);
		_currentMatchOpponentTeam = ((_currentMatchPlayerTeam == 0) ? 1 : 0);
		ToolKit.SetActive(MedalRankContent, ProfileManager.m_TutorialCompleted);
		if (AudioManager.instance != null)
		{
			// Only the opponent's team winning plays defeat music; a draw (-1) falls through to the victory
			// music and sound.
			if (winnerTeam == _currentMatchOpponentTeam)
			{
				if (base.gameObject.activeInHierarchy && AudioManager.instance.musicSource != null && AudioManager.instance.defeatMusic != null)
				{
					StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, 1.5f, AudioManager.instance.defeatMusic, playOnce: true));
				}
				AudioManager.instance.PlayOneShot(AudioManager.instance.GetDefeatSoundClip());
			}
			else
			{
				if (base.gameObject.activeInHierarchy && AudioManager.instance.musicSource != null && AudioManager.instance.victoryMusic != null)
				{
					StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, 1.5f, AudioManager.instance.victoryMusic, playOnce: true));
				}
				AudioManager.instance.PlayOneShot(AudioManager.instance.GetVictorySoundClip());
			}
		}
		// Set before invoking OnInitialized so that a deferred AnimationEventSetAnimation, running
		// inside that call, takes a result branch instead of queueing itself again.
		_teamsInitialized = true;
		if (OnInitialized != null)
		{
			OnInitialized();
		}
		// The spoils labels are blanked here and refilled only by the RefreshResults tween, so
		// they stay empty until the animator starts it.
		ClearPreviousData();
		ClearSpoilsOfWarLabels();
		ShowContent(_currentWinnerTeam);
		SetPlayerNameLabel();
		SetOpponentNameLabel(opponentName);
		SetPlayerOfficerRender();
		SetOpponentOfficerRender(opponentOfficer);
		// XP and rank initialization must come before SetPlayerLevel and SetPlayerMedalRank, which
		// draw the labels and bars from the fields these calls fill.
		InitializePlayerXPAndLevel();
		InitializePlayerRank();
		InitializePlayerSpoilsOfWar();
		SetPlayerLevel();
		SetPlayerMedalRank();
		ToolKit.SetActive(VictoryLabel, _currentWinnerTeam == _currentMatchPlayerTeam);
		ToolKit.SetActive(DefeatLabel, _currentWinnerTeam == _currentMatchOpponentTeam);
		ToolKit.SetActive(DrawLabel, _currentWinnerTeam == -1);
		// The medal and gold rows appear only when this match changed those values. The key rows
		// are always shown because they display totals against chest costs.
		ToolKit.SetActive(GainedMedalsContent, ProfileManager.m_LastResultMedals != 0);
		ToolKit.SetActive(GainedGoldContent, ProfileManager.m_LastResultGold != 0);
		ToolKit.SetActive(GainedSilverKeysContent, active: true);
		ToolKit.SetActive(GainedGoldKeysContent, active: true);
		ToolKit.SetActive(OperationsContent, active: false);
	}

	/// <summary>
	/// Stops the looping XP sound first, then acts like a tap. Nothing happens until continue is
	/// allowed, and raid event matches leave straight to the raid progress panel instead of
	/// advancing steps.
	/// </summary>
	public void QuitResults()
	{
		if (gainXPAudioSource != null && gainXPAudioSource.isPlaying)
		{
			AudioManager.instance.StopLooping(gainXPAudioSource);
		}
		if (!(PanelAnimator == null) && _canContinue)
		{
			if (NGNetworkManager.instance != null && NGNetworkManager.instance._matchCategory == MatchCategory.RaidEvent)
			{
				NGNetworkManager.instance.SimpleBackClbk();
				GUIManager.instance.ChangeTo(GUIManager.Panel.RaidProgressPanel);
			}
			else
			{
				ContinueAnimation();
			}
		}
	}

	/// <summary>
	/// Called by an animation event. If Setup has not run yet, it subscribes itself to
	/// OnInitialized and sets the trigger once the teams are known.
	/// </summary>
	public void AnimationEventSetAnimation()
	{
		if (!_teamsInitialized)
		{
			OnInitialized = (Action)Delegate.Combine(OnInitialized, new Action(AnimationEventSetAnimation));
		}
		else if (_currentMatchPlayerTeam == _currentWinnerTeam)
		{
			PanelAnimator.TrySetTrigger("victory");
		}
		else if (_currentMatchPlayerTeam != _currentWinnerTeam && _currentWinnerTeam != -1)
		{
			PanelAnimator.TrySetTrigger("defeat");
		}
		else
		{
			PanelAnimator.TrySetTrigger("draw");
		}
	}

	/// <summary>
	/// The continue button is shown only at step 0. Later steps accept a tap anywhere through
	/// OnPointerDown without it.
	/// </summary>
	public void AnimationEventAllowContinueTap()
	{
		ToolKit.SetActive(ResultsContinueButton, _currentStep == 0);
		_canContinue = true;
	}

	/// <summary>
	/// _isQuitting makes repeated animation events navigate only once. ClearPreviousData resets it
	/// on disable.
	/// </summary>
	public void AnimationEventQuitResults()
	{
		if (!_isQuitting)
		{
			if (_hasLevelled)
			{
				GUIManager.instance.ChangeTo(GUIManager.Panel.LevelUpPanel);
			}
			else
			{
				NGNetworkManager.instance.SimpleBackClbk();
			}
			_isQuitting = true;
		}
	}

	public void AnimationEventRefreshResults()
	{
		StartCoroutine(RefreshResults());
	}

	/// <summary>
	/// Resets the fail-safe timer and blocks input until the animator calls
	/// AnimationEventAllowContinueTap again.
	/// </summary>
	private void ContinueAnimation()
	{
		_failSafeTimeElapsed = 0f;
		_canContinue = false;
		// With _currentStep at 0 or more this is false, so the button is hidden while the next
		// animation plays.
		ToolKit.SetActive(ResultsContinueButton, _currentStep + 1 == 0);
		switch (_currentStep)
		{
		// Step 1 hides the panel. If campaign progress has reached the shown threshold and the
		// campaign is not yet marked completed, it is marked and the story-complete dialog opens.
		// Step 0 and any later step trigger the rewards animation.
		case 1:
			PanelAnimator.TrySetTrigger("hide");
			if (!ProfileManager.IsCampaignCompleted && ProfileManager.m_CampaignProgress >= 1320)
			{
				ProfileManager.IsCampaignCompleted = true;
				GUIManager.instance.ShowDialog(GUIManager.Dialog.StoryCompleteDialog);
			}
			break;
		case 0:
		default:
			PanelAnimator.TrySetTrigger("rewards");
			break;
		}
		_currentStep++;
	}

	/// <summary>
	/// Same handling as QuitResults, without stopping the XP sound.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if (!(PanelAnimator == null) && _canContinue)
		{
			if (NGNetworkManager.instance != null && NGNetworkManager.instance._matchCategory == MatchCategory.RaidEvent)
			{
				NGNetworkManager.instance.SimpleBackClbk();
				GUIManager.instance.ChangeTo(GUIManager.Panel.RaidProgressPanel);
			}
			else
			{
				ContinueAnimation();
			}
		}
	}

	/// <summary>
	/// Each of these four setters picks the victory, defeat or draw widget from the winner. Each
	/// does nothing unless all three of its widgets are assigned.
	/// </summary>
	private void SetPlayerNameLabel()
	{
		if (VictoryPlayerNameLabel == null || DefeatPlayerNameLabel == null || DrawPlayerNameLabel == null)
		{
			return;
		}
		TextMeshProUGUI textMeshProUGUI = null;
		if (_currentWinnerTeam == _currentMatchPlayerTeam)
		{
			textMeshProUGUI = VictoryPlayerNameLabel;
		}
		else if (_currentWinnerTeam != _currentMatchPlayerTeam && _currentWinnerTeam != -1)
		{
			textMeshProUGUI = DefeatPlayerNameLabel;
		}
		else if (_currentWinnerTeam == -1)
		{
			textMeshProUGUI = DrawPlayerNameLabel;
		}
		// During the tutorial, a name that still equals the device name or the placeholder is
		// replaced by the localized "you" text.
		if (!ProfileManager.m_TutorialCompleted && (ProfileManager.m_PlayerName == SystemInfo.deviceName || ProfileManager.m_PlayerName == "<unknown>"))
		{
			textMeshProUGUI.text = ScriptLocalization.Get("MoW/YOU");
		}
		else
		{
			textMeshProUGUI.text = LocalizationManager.TreatAsName(ProfileManager.m_PlayerName);
		}
	}

	private void SetOpponentNameLabel(string opponentName)
	{
		if (VictoryOpponentNameLabel == null || DefeatOpponentNameLabel == null || DrawOpponentNameLabel == null)
		{
			return;
		}
		TextMeshProUGUI textMeshProUGUI = null;
		if (_currentWinnerTeam == _currentMatchPlayerTeam)
		{
			textMeshProUGUI = VictoryOpponentNameLabel;
		}
		else if (_currentWinnerTeam != _currentMatchPlayerTeam && _currentWinnerTeam != -1)
		{
			textMeshProUGUI = DefeatOpponentNameLabel;
		}
		else if (_currentWinnerTeam == -1)
		{
			textMeshProUGUI = DrawOpponentNameLabel;
		}
		textMeshProUGUI.text = opponentName;
	}

	private void SetPlayerOfficerRender()
	{
		if (VictoryPlayerOfficerPortrait == null || DefeatPlayerOfficerPortrait == null || DrawPlayerOfficerPortrait == null)
		{
			return;
		}
		Image image = null;
		if (_currentWinnerTeam == _currentMatchPlayerTeam)
		{
			image = VictoryPlayerOfficerPortrait;
		}
		else if (_currentWinnerTeam != _currentMatchPlayerTeam && _currentWinnerTeam != -1)
		{
			image = DefeatPlayerOfficerPortrait;
		}
		else if (_currentWinnerTeam == -1)
		{
			image = DrawPlayerOfficerPortrait;
		}
		image.sprite = Officer.OfficerManager.GetOfficerRenderSprite(ProfileManager.PlayersActiveOfficer);
	}

	private void SetOpponentOfficerRender(Officer.OfficerType officer)
	{
		if (VictoryOpponentOfficerPortait == null || DefeatOpponentOfficerPortait == null || DrawOpponentOfficerPortait == null)
		{
			return;
		}
		Image image = null;
		if (_currentWinnerTeam == _currentMatchPlayerTeam)
		{
			image = VictoryOpponentOfficerPortait;
		}
		else if (_currentWinnerTeam != _currentMatchPlayerTeam && _currentWinnerTeam != -1)
		{
			image = DefeatOpponentOfficerPortait;
		}
		else if (_currentWinnerTeam == -1)
		{
			image = DrawOpponentOfficerPortait;
		}
		image.sprite = Officer.OfficerManager.GetOfficerRenderSprite(officer);
	}

	/// <summary>
	/// Compares against the squad's own team rather than _currentMatchPlayerTeam. All three layouts
	/// are left unchanged when there is no player squad.
	/// </summary>
	private void ShowContent(int winnerTeam)
	{
		if (!(Squad.playerInstance == null))
		{
			ToolKit.SetActive(VictoryResultContent, Squad.playerInstance.team == winnerTeam);
			ToolKit.SetActive(DefeatResultContent, Squad.playerInstance.team != winnerTeam && _currentWinnerTeam != -1);
			ToolKit.SetActive(DrawResultContent, winnerTeam == -1);
		}
	}

	/// <summary>
	/// Advances step from 0 to 1 over about two seconds of scaled time, so the tween stalls while
	/// Time.timeScale is 0. The last step can exceed 1, which Mathf.Lerp clamps to the end value.
	/// Each setter interpolates its own from/to pair; for example, XP going from 900 to 1100 reads
	/// 1000 at step 0.5.
	/// </summary>
	private IEnumerator RefreshResults()
	{
		gainXPAudioSource = AudioManager.instance.PlayLooping(AudioManager.instance.gainXPSound, AudioManager.instance.audioListener);
		float tweenTime = 2f;
		float step = 0f;
		while (step < 1f)
		{
			step += Time.deltaTime / tweenTime;
			SetLevelProgressValues(step);
			SetRankProgressValues(step);
			SetMedalGainedValue(step);
			SetGoldGainedValue(step);
			SetSilverKeysGainedValue(step);
			SetGoldKeysGainedValue(step);
			yield return null;
		}
		if (gainXPAudioSource != null && gainXPAudioSource.isPlaying)
		{
			AudioManager.instance.StopLooping(gainXPAudioSource);
		}
	}

	/// <summary>
	/// At most one level is gained per frame, so a larger XP gain crosses further boundaries on
	/// later frames. Example: with bounds 800 and 1000 and XP reaching 1000, the level moves up,
	/// 1000 becomes the lower bound, and the next level's XP is fetched as the new upper bound.
	/// </summary>
	private void SetLevelProgressValues(float step)
	{
		_currentXP = Mathf.FloorToInt(Mathf.Lerp(_fromXP, _toXP, step));
		RefreshLevelProgressBar();
		if (_currentXP >= _nextLevelXP && _currentLevel != _maxLevel)
		{
			AudioManager.instance.PlayOneShot(gainLevel, AudioManager.instance.audioListener);
			_hasLevelled = true;
			_currentLevelXP = _nextLevelXP;
			_currentLevel = _nextLevel;
			_nextLevel++;
			_nextLevelXP = ProfileManager.GetXPForRank(_nextLevel);
			SetPlayerLevel();
		}
	}

	/// <summary>
	/// Bar width is the reference width times the progress within the current level, never below
	/// 30. With width 300, bounds 800 and 1000 and XP 900, the width is 150. At max level the bar
	/// is full and the label empty.
	/// </summary>
	private void RefreshLevelProgressBar()
	{
		if (LevelProgressBar == null || LevelProgressBarWidthReference == null || LevelProgressLabel == null)
		{
			return;
		}
		float fullWidth = LevelProgressBarWidthReference.sizeDelta.x;
		float minWidth = 30f;
		float progress = 0f;
		progress = ((_currentLevel == _maxLevel) ? 1 : Mathf.Min(1f, (float)(_currentXP - _currentLevelXP) / (float)(_nextLevelXP - _currentLevelXP)));
		Vector2 sizeDelta = LevelProgressBar.sizeDelta;
		sizeDelta.x = Mathf.Max(minWidth, fullWidth * progress);
		LevelProgressBar.sizeDelta = sizeDelta;
		if (_currentLevel < _maxLevel)
		{
			LevelProgressLabel.text = $"{_currentXP - _currentLevelXP}/{_nextLevelXP - _currentLevelXP}";
		}
		else
		{
			LevelProgressLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Medals can fall as well as rise, so both directions are handled. The first block moves up a
	/// rank when the total reaches the next requirement; the second moves down when it drops below
	/// the current one. Example: with requirements 100 and 200 and the current rank starting at
	/// 200, reaching 190 makes 200 the next requirement and the lower rank current.
	/// </summary>
	private void SetRankProgressValues(float step)
	{
		_currentMedals = Mathf.FloorToInt(Mathf.Lerp(_fromMedals, _toMedals, step));
		RefreshRankProgressBar();
		if (_currentMedals >= _nextRankMedals && _currentMedalRank != _maxMedalRank)
		{
			_currentRankMedals = _nextRankMedals;
			_currentMedalRank = _nextMedalRank;
			_nextMedalRank++;
			_nextRankMedals = GameConfig.GetMedalRank(_nextMedalRank).Second.requirement;
			SetPlayerMedalRank();
		}
		// InitializePlayerRank starts from the rank of the post-match total. After a gain, the
		// pre-match start value can therefore be below _currentRankMedals, so the first frames
		// step back a rank before climbing again.
		if (_currentMedals < _currentRankMedals)
		{
			_nextRankMedals = _currentRankMedals;
			_nextMedalRank = _currentMedalRank;
			_currentMedalRank--;
			_currentRankMedals = GameConfig.GetMedalRank(_currentMedalRank).Second.requirement;
			SetPlayerMedalRank();
		}
	}

	private void SetMedalGainedValue(float step)
	{
		_currentGainedMedals = Mathf.FloorToInt(Mathf.Lerp(_fromGainedMedals, _toGainedMedals, step));
		if (MedalsGainedLabel != null)
		{
			MedalsGainedLabel.text = _currentGainedMedals.ToString();
		}
	}

	private void SetGoldGainedValue(float step)
	{
		_currentGold = Mathf.FloorToInt(Mathf.Lerp(_fromGold, _toGold, step));
		if (GoldGainedLabel != null)
		{
			GoldGainedLabel.text = _currentGold.ToString();
		}
	}

	/// <summary>
	/// Keys count from the pre-match total to the current total and switch to the success colour
	/// once the count reaches the chest cost. For example, 3 keys with a cost of 5 reads as the
	/// sprite tag followed by 3/5. With a cost of 0, the label is always in the success colour.
	/// </summary>
	private void SetSilverKeysGainedValue(float step)
	{
		if (!(SilverKeysGainedLabel == null))
		{
			_currentSilverKeys = Mathf.FloorToInt(Mathf.Lerp(_fromSilverKeys, _toSilverKeys, step));
			SilverKeysGainedLabel.text = string.Format("{0}{1}/{2}", "<sprite index=\"1\">", _currentSilverKeys, _basicChestCost);
			if (_currentSilverKeys >= _basicChestCost)
			{
				SilverKeysGainedLabel.color = ColorManager.Instance.SuccessfulColor;
			}
			else
			{
				SilverKeysGainedLabel.color = ColorManager.Instance.DefaultColor;
			}
		}
	}

	private void SetGoldKeysGainedValue(float step)
	{
		if (!(GoldKeysGainedLabel == null))
		{
			_currentGoldKeys = Mathf.FloorToInt(Mathf.Lerp(_fromGoldKeys, _toGoldKeys, step));
			GoldKeysGainedLabel.text = string.Format("{0}{1}/{2}", "<sprite index=\"2\">", _currentGoldKeys, _premiumChestCost);
			if (_currentGoldKeys >= _premiumChestCost)
			{
				GoldKeysGainedLabel.color = ColorManager.Instance.SuccessfulColor;
			}
			else
			{
				GoldKeysGainedLabel.color = ColorManager.Instance.DefaultColor;
			}
		}
	}

	/// <summary>
	/// Uses the same width rule as the level bar. The label shows only the medal count at max rank,
	/// and count/next requirement otherwise.
	/// </summary>
	private void RefreshRankProgressBar()
	{
		if (RankProgressBar == null || RankProgressBarWidthReference == null || RankProgressLabel == null)
		{
			return;
		}
		float fullWidth = RankProgressBarWidthReference.sizeDelta.x;
		float minWidth = 30f;
		float progress = 0f;
		progress = ((_currentMedalRank == _maxMedalRank) ? 1 : Mathf.Min(1f, (float)(_currentMedals - _currentRankMedals) / (float)(_nextRankMedals - _currentRankMedals)));
		Vector2 sizeDelta = RankProgressBar.sizeDelta;
		sizeDelta.x = Mathf.Max(minWidth, fullWidth * progress);
		RankProgressBar.sizeDelta = sizeDelta;
		RankProgressLabel.text = string.Format("{0}{1}", _currentMedals, (_currentMedalRank == _maxMedalRank) ? string.Empty : ("/" + _nextRankMedals));
	}

	/// <summary>
	/// Sets up the rank from the post-match medal total. When no next rank exists, the next values
	/// repeat the current ones, and at max rank the next requirement is pinned to the last rank's
	/// requirement.
	/// </summary>
	private void InitializePlayerRank()
	{
		GameConfig.MedalRank rankFromMedals = GameConfig.GetRankFromMedals(ProfileManager.m_PlayerMedals);
		GameConfig.MedalRank nextMedalRank = GameConfig.GetNextMedalRank(rankFromMedals.rankLevel);
		_currentRankMedals = rankFromMedals.requirement;
		_nextRankMedals = ((nextMedalRank != null) ? nextMedalRank.requirement : _currentRankMedals);
		_currentMedalRank = rankFromMedals.rankLevel;
		_nextMedalRank = ((nextMedalRank != null) ? nextMedalRank.rankLevel : _currentMedalRank);
		_toMedals = ProfileManager.m_PlayerMedals;
		_currentMedals = (_fromMedals = ProfileManager.m_PlayerMedals - ProfileManager.m_LastResultMedals);
		if (_currentMedalRank == _maxMedalRank)
		{
			_currentMedalRank = (_nextMedalRank = _maxMedalRank);
			_nextRankMedals = _maxRankMedals;
		}
	}

	/// <summary>
	/// The level starts from the pre-match XP so the tween can show level-ups. A player already at
	/// max level gets every XP value pinned to that level's XP, so the bar stays full and no
	/// level-up fires.
	/// </summary>
	private void InitializePlayerXPAndLevel()
	{
		_currentXP = (_fromXP = ProfileManager.m_PlayerXP - ProfileManager.m_LastResultXP);
		_toXP = ProfileManager.m_PlayerXP;
		_currentLevel = (_fromLevel = ProfileManager.GetRankForXP(_currentXP));
		_currentLevelXP = ProfileManager.GetXPForRank(_currentLevel);
		_toLevel = ProfileManager.GetRankForXP(_toXP);
		if (_maxLevel <= 0)
		{
			// 64 is the fallback when no rank config exists.
			_maxLevel = (ConfigData.GetRankConfig().HasConfig() ? ConfigData.GetRankConfig().MaxRank : 64);
		}
		// The next level is capped at _maxLevel.
		_nextLevel = ((_currentLevel + 1 < _maxLevel) ? (_currentLevel + 1) : _maxLevel);
		if (_currentLevel == _maxLevel)
		{
			_currentLevelXP = (_fromXP = (_toXP = ProfileManager.GetXPForRank(_maxLevel)));
			_toLevel = (_currentLevel = _maxLevel);
		}
		_nextLevelXP = ProfileManager.GetXPForRank(_nextLevel);
	}

	/// <summary>
	/// Medals and gold count up from 0 to this match's gain. Keys tween between totals so they can
	/// be compared against chest costs.
	/// </summary>
	private void InitializePlayerSpoilsOfWar()
	{
		_currentGainedMedals = (_fromGainedMedals = 0);
		_currentGold = (_fromGold = 0);
		_currentSilverKeys = (_fromSilverKeys = ProfileManager.m_PlayerSilverKeys - ProfileManager.m_LastResultSilverKeys);
		_currentGoldKeys = (_fromGoldKeys = ProfileManager.m_PlayerGoldenKeys - ProfileManager.m_LastResultGoldenKeys);
		_toGainedMedals = ProfileManager.m_LastResultMedals;
		_toGold = ProfileManager.m_LastResultGold;
		_toSilverKeys = ProfileManager.m_PlayerSilverKeys;
		_toGoldKeys = ProfileManager.m_PlayerGoldenKeys;
	}

	private void SetPlayerLevel()
	{
		if (CurrentLevelLabel != null)
		{
			CurrentLevelLabel.text = _currentLevel.ToString();
		}
		if (NextLevelLabel != null)
		{
			NextLevelLabel.text = ((_currentLevel >= _maxLevel) ? string.Empty : _nextLevel.ToString());
		}
		RefreshLevelProgressBar();
	}

	/// <summary>
	/// Rank levels are zero-based, so the labels show them plus one. The next-rank label and
	/// insignia are hidden at max rank.
	/// </summary>
	private void SetPlayerMedalRank()
	{
		if (RankCurrentLabel != null)
		{
			RankCurrentLabel.text = (_currentMedalRank + 1).ToString();
		}
		if (RankNextLabel != null)
		{
			RankNextLabel.text = ((_currentMedalRank >= _maxMedalRank) ? string.Empty : (_nextMedalRank + 1).ToString());
		}
		if (RankCurrentImage != null)
		{
			RankCurrentImage.sprite = SpriteManager.Instance.GetRankInsignia(_currentMedalRank);
		}
		if (RankNextImage != null)
		{
			ToolKit.SetActive(RankNextImage, _currentMedalRank < _maxMedalRank);
			RankNextImage.sprite = SpriteManager.Instance.GetRankInsignia(_nextMedalRank);
		}
		RefreshRankProgressBar();
	}

	/// <summary>
	/// Resets only the per-showing flags, since Setup rebuilds all the tween fields.
	/// </summary>
	private void ClearPreviousData()
	{
		_hasLevelled = false;
		_currentStep = 0;
		_isQuitting = false;
	}

	private void ClearSpoilsOfWarLabels()
	{
		if (MedalsGainedLabel != null)
		{
			MedalsGainedLabel.text = string.Empty;
		}
		if (GoldGainedLabel != null)
		{
			GoldGainedLabel.text = string.Empty;
		}
		if (SilverKeysGainedLabel != null)
		{
			SilverKeysGainedLabel.text = string.Empty;
		}
		if (GoldKeysGainedLabel != null)
		{
			GoldKeysGainedLabel.text = string.Empty;
		}
	}
}
