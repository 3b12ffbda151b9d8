/*
 * Drives the campaign selection window. On start it builds one grid item per campaign battle from
 * the campaign config and counts battles per act. On each enable it refreshes the player header,
 * the energy cost and which items are locked, selected or visible. Update watches the statically
 * shared CampaignItem.m_SelectedItem and, when its id changes, rewrites the act, progress and
 * reward panels from the per-act counts in _lengths. Pressing battle spends PvE energy, waits 1.5
 * seconds, shows the connecting screen and polls until player, deck, character, building and
 * config data have loaded before setting up the campaign match. If no next battle can be found,
 * the grid build is retried two seconds later.
 */
using System;
using Crosstales.BWF;
using I2.Loc;
using NG;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CompanyModule;
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class CampaignMenu : BaseWindow
{
	[Header("How many Acts")]
	public int MaxAct = 5;

	public Transform m_CampaignGrid;

	public ScrollRect ScrollView;

	public Button m_BattleButton;

	public Image m_BattleButtonImage;

	public TextMeshProUGUI EnergyCostLabel;

	public TextMeshProUGUI PlayerNameLabel;

	public TextMeshProUGUI PlayerMedalsLabel;

	public TextMeshProUGUI PlayerClanLabel;

	public Image _companyIcon;

	public InputField InputField;

	[Header("Rewards")]
	public TextMeshProUGUI GoldReward;

	public TextMeshProUGUI SilverKeyReward;

	public TextMeshProUGUI GoldKeyReward;

	[Header("Act")]
	public TextMeshProUGUI Act;

	public TextMeshProUGUI Title;

	public TextMeshProUGUI Percent;

	public TextMeshProUGUI XoutY;

	[Header("Day")]
	public TextMeshProUGUI Day;

	public TextMeshProUGUI DayInfo;

	public Image Banner;

	/// <summary>
	/// Id of the battle whose details Update last wrote to the panels; a selected item with a
	/// different id triggers a rewrite.
	/// </summary>
	public int CheckItemId;

    [Header("Misc")]
    public UnityEngine.UI.Button BackButton;

    private const string _spriteResourcePath = "CompanyBadges/";

	private int _counter;

	/// <summary>
	/// Set when no next battle is found; Update then keeps starting TryAgain each frame until one
	/// of them clears it.
	/// </summary>
	private bool failed;

	/// <summary>
	/// Battle count per act, index 0 for act 1 through index 4 for act 5, filled by GetLengths
	/// while the grid is built.
	/// </summary>
	private List<int> _lengths = new List<int>();

	private StringBuilder sb = new StringBuilder();

	/// <summary>
	/// Guards OnBattleClicked against a second press during the 1.5 second delay; cleared in
	/// ContinueOnBattleClicked.
	/// </summary>
	private bool _battleStarting;
	public GameObject CampaignItemPrefab, FuelPromptWindow, Gold, SilverKeys, GoldenKeys, NoReward, InvalidBattleDeckIndicator;

	private void Start()
	{
		FillLengths();
		PopulateGrid();
	}

	private void FillLengths()
	{
		// Resets the per-act counts to five zeros so that rebuilding the grid does not add to old
		// counts.
		_lengths.Clear();
		for (int i = 0; i < 5; i++)
		{
			_lengths.Add(0);
		}
	}

	private void OnEnable()
	{
		if (FuelPromptWindow != null && FuelPromptWindow.activeInHierarchy)
		{
			FuelPromptWindow.SetActive(false);
		}
		if ((bool)InvalidBattleDeckIndicator)
		{
			InvalidBattleDeckIndicator.SetActive(false);
		}
		if (!ClientHasValidBattleDeck() && (bool)InvalidBattleDeckIndicator)
		{
			InvalidBattleDeckIndicator.SetActive(false);
		}
		Refresh();
		// The grid cannot be scrolled until the tutorial is completed.
		ScrollView.enabled = ProfileManager.m_TutorialCompleted;
	}

	private void OnDisable()
	{
		// During the tutorial, leaving this window removes any tutorial highlight shown on it.
		if(!ProfileManager.m_TutorialCompleted && TutorialManager.Instance != null) {
			TutorialManager.Instance.TutorialHelper.ClearTutorialIndicators();
		}
	}

    internal void TutorialSetCampaignMenuInteractiblityState(bool state)
    {
        // Each control is written only when its state differs from the requested one.
        if(this.BackButton != null && (this.BackButton.interactable != state))
        {
            this.BackButton.interactable = state;
        }

        if(ScrollView != null)
        {
            if(ScrollView.horizontal != state)
            {
                ScrollView.horizontal = state;
            }

            if(ScrollView.horizontalScrollbar != null && (ScrollView.horizontalScrollbar.interactable != state))
            {
                ScrollView.horizontalScrollbar.interactable = state;
            }
        }
    }

    public override void SendBackButtonClick()
    {
       BackToMainMenu();
    }

    public void BackToMainMenu()
	{
		GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
	}

	/// <summary>
	/// Collects deck entries whose BattleDeckPosition is at most 3, so the result is true only when
	/// at least three entries sit in those positions; an empty deck returns false.
	/// </summary>
	private bool ClientHasValidBattleDeck()
	{
		List<int> deckPositions = new List<int>();
		for (int i = 0; i < ProfileManager.m_playerBattleDeck.Count; i++)
		{
			if (ProfileManager.m_playerBattleDeck[i].BattleDeckPosition <= 3)
			{
				deckPositions.Add(ProfileManager.m_playerBattleDeck[i].BattleDeckPosition);
			}
		}
		int frontCount = 0;
		int otherCount = 0;
		for (int j = 0; j < deckPositions.Count; j++)
		{
			if (deckPositions[j] <= 3)
			{
				frontCount++;
			}
			else
			{
				otherCount++;
			}
		}
		if (frontCount < 3)
		{
			return false;
		}
		if (deckPositions.Count < 3)
		{
			return false;
		}
		return true;
	}

	private void PopulateGrid()
	{
		if (!m_CampaignGrid)
		{
			return;
		}
		CampaignBattleData nextBattle = ConfigData.GetCampaignConfig().GetNextBattle(ProfileManager.m_CampaignProgress);
		// Without a next battle the grid is left empty and failed is set, so TryAgain rebuilds it
		// later.
		if (nextBattle == null)
		{
			failed = true;
			return;
		}
		FillLengths();
		int itemX = 0;
		foreach (KeyValuePair<int, CampaignBattleData> datum in ConfigData.GetCampaignConfig().GetData())
		{
			// After the tutorial, battles below 1030 get no grid item, but their title and act
			// count are still recorded so act titles and progress figures include them.
			if (ProfileManager.m_TutorialCompleted && datum.Value.BattleIndex < 1030)
			{
				if (!string.IsNullOrEmpty(datum.Value.TitleText) && !CampaignItem.TitleTextList.Contains(datum.Value.TitleText))
				{
					CampaignItem.TitleTextList.Add(datum.Value.TitleText);
				}
				GetLengths(datum.Value);
				continue;
			}
			// Items are spaced 190 units apart, the first at x = 190, the third at x = 570, all at
			// y = -300.
			itemX += 190;
			GameObject itemObject = UnityEngine.Object.Instantiate(CampaignItemPrefab);
			if (!itemObject)
			{
				break;
			}
			CampaignItem campaignItem = itemObject.GetComponent<CampaignItem>();
			if ((bool)campaignItem)
			{
				campaignItem.SetData(datum.Value);
				// A battle is locked when its key lies after the next battle's index; only the
				// next battle itself starts selected.
				campaignItem.SetLocked(nextBattle != null && nextBattle.BattleIndex < datum.Key);
				campaignItem.SetSelected(nextBattle == null || nextBattle.BattleIndex == datum.Key);
				campaignItem.m_BattleButton = m_BattleButton;
				campaignItem.m_BattleButtonImage = m_BattleButtonImage;
				// Each item stores the battle button's colour as it is when the grid is built.
				campaignItem.BattleColor = campaignItem.m_BattleButtonImage.color;
				campaignItem.ScrollView = ScrollView;
				Transform itemTransform = itemObject.transform;
				itemTransform.SetParent(m_CampaignGrid);
				itemTransform.localScale = Vector3.one;
				itemTransform.localPosition = new Vector3(itemX, -300f, 0f);
				GetLengths(datum.Value);
			}
		}
		// Each pass moves whatever child is currently first to sibling index childCount - i; with
		// three children A, B, C the passes give B C A, then C A B, then A C B.
		for (int i = 0; i < m_CampaignGrid.childCount; i++)
		{
			Transform child = m_CampaignGrid.GetChild(0);
			if (!(child == null))
			{
				child.SetSiblingIndex(m_CampaignGrid.childCount - i);
			}
		}
		Refresh();
	}

	private void GetLengths(CampaignBattleData data)
	{
		// Classifies a battle by the first matching substring of its title data, in the same order
		// as GetActFromTitle; battles matching none count for act 5 only when their index is below
		// 1500, so later ones are left out of every act.
		if (data.BattleTitleData.Contains("Boot"))
		{
			_lengths[0]++;
		}
		else if (data.BattleTitleData.Contains("Western"))
		{
			_lengths[1]++;
		}
		else if (data.BattleTitleData.Contains("Far"))
		{
			_lengths[2]++;
		}
		else if (data.BattleTitleData.Contains("Occupied"))
		{
			_lengths[3]++;
		}
		else if (data.BattleIndex < 1500)
		{
			_lengths[4]++;
		}
	}

	private void Update()
	{
		if (failed)
		{
			// While failed stays set, a new TryAgain starts every frame until the first one
			// finishes and clears the flag.
			StartCoroutine(TryAgain());
			return;
		}
		// Panels are rewritten only when the selected battle changes, not every frame.
		if (CampaignItem.m_SelectedItem != null && CheckItemId != CampaignItem.m_SelectedItem.m_BattleId)
		{
			CheckItemId = CampaignItem.m_SelectedItem.m_BattleId;
			int actFromTitle = GetActFromTitle(CampaignItem.m_SelectedItem.m_Data.BattleTitleData);
			int winGold;
			if (Act != null)
			{
				Act.text = string.Format(ScriptLocalization.Get("MoW/ACT_1PARM"), actFromTitle);
			}
			if (Title != null)
			{
				Title.text = GetActTitle(actFromTitle);
			}
			if (Percent != null)
			{
				Percent.text = GetPerfentageFromAct(actFromTitle) + "%";
			}
			if (XoutY != null)
			{
				XoutY.text = SetDivider(CampaignItem.m_SelectedItem.m_BattleId, actFromTitle);
			}
			if (Day != null)
			{
				Day.text = CampaignItem.m_SelectedItem.m_BattleName;
			}
			if (DayInfo != null)
			{
				DayInfo.text = CampaignItem.m_SelectedItem.m_BattleDescription;
			}
			// Battles with an id at or below the stored campaign progress show no reward and clear
			// the reward labels.
			if (CheckItemId <= ProfileManager.m_CampaignProgress)
			{
				ToolKit.SetActive(Gold, false);
				ToolKit.SetActive(SilverKeys, false);
				ToolKit.SetActive(GoldenKeys, false);
				ToolKit.SetActive(NoReward, true);
                if(GoldReward != null) { GoldReward.text = string.Empty; }
                if(SilverKeyReward != null) { SilverKeyReward.text = string.Empty; }
                if(GoldKeyReward != null) { GoldKeyReward.text = string.Empty; }
            }
            else
			{
				winGold = CampaignItem.m_SelectedItem.m_Data.WinGold;
				int winSilverKeys = CampaignItem.m_SelectedItem.m_Data.WinSilverKeys;
				int winGoldenKeys = CampaignItem.m_SelectedItem.m_Data.WinGoldenKeys;
				ToolKit.SetActive(Gold, winGold > 0);
				ToolKit.SetActive(SilverKeys, winSilverKeys > 0);
				ToolKit.SetActive(GoldenKeys, winGoldenKeys > 0);
				// NoReward appears only when all three rewards are zero.
				ToolKit.SetActive(NoReward, winGold + winSilverKeys + winGoldenKeys == 0);
                if(GoldReward != null) { GoldReward.text = winGold.ToString(); }
                if(SilverKeyReward != null) { SilverKeyReward.text = winSilverKeys.ToString(); }
                if(GoldKeyReward != null) { GoldKeyReward.text = winGoldenKeys.ToString(); }
            }
		}
	}

	private IEnumerator TryAgain()
	{
		// After two seconds failed is cleared and the grid rebuilt; StopAllCoroutines then ends
		// every coroutine started on this component, including the other TryAgain copies started
		// meanwhile.
		yield return new WaitForSeconds(2f);
		failed = false;
		PopulateGrid();
		StopAllCoroutines();
	}

	private void Refresh()
	{
		SetPlayerInfoLabels();
		SetEnergyCost();
		if (!m_CampaignGrid)
		{
			return;
		}
		CampaignBattleData nextBattle = ConfigData.GetCampaignConfig().GetNextBattle(ProfileManager.m_CampaignProgress);
		// Like PopulateGrid, a missing next battle sets failed and leaves the items untouched.
		if (nextBattle == null)
		{
			failed = true;
			return;
		}
		foreach (Transform item in m_CampaignGrid)
		{
			CampaignItem campaignItem = item.GetComponent<CampaignItem>();
			if ((bool)campaignItem)
			{
				campaignItem.SetLocked(nextBattle != null && nextBattle.BattleIndex < campaignItem.m_BattleId);
				campaignItem.SetSelected(nextBattle == null || nextBattle.BattleIndex == campaignItem.m_BattleId);
				item.gameObject.SetActive(true);
				// In the tutorial only battles 1000 to 1020 are shown; afterwards exactly 1000,
				// 1010 and 1020 are hidden.
				if (!ProfileManager.m_TutorialCompleted)
				{
					ToolKit.SetActive(item.gameObject, campaignItem.m_BattleId >= 1000 && campaignItem.m_BattleId <= 1020);
				}
				else
				{
					item.gameObject.SetActive(campaignItem.m_BattleId != 1000 && campaignItem.m_BattleId != 1010 && campaignItem.m_BattleId != 1020);
				}
			}
		}
	}

	private string SetDivider(int id, int act)
	{
		// Battle ids are treated as 1000 plus ten per battle in campaign order, so an act's last
		// id is 1000 + 10 × (battles through that act) − 10. With _lengths of 3 and 4 for acts 1
		// and 2, act 2 ends at 1060; id 1040 leaves 2 battles, giving "2/4". Ids past the last
		// battle of act MaxAct return BONUS.
		int totalActLength = GetTotalActLength(MaxAct);
		int lastBattleId = 1000 + (totalActLength * 10 - 10);
		if (id > lastBattleId)
		{
			return "BONUS";
		}
		int lengthThroughAct = GetTotalActLength(act);
		int actEndId = 1000 + (lengthThroughAct * 10 - 10);
		float remaining = (float)(actEndId - id) / 10f;
		int reached = (int)((float)_lengths[act - 1] - remaining);
		int actLength = _lengths[act - 1];
		return reached + "/" + actLength;
	}

	/// <summary>
	/// Titles matching no named act belong to act 5, as GetLengths counts them.
	/// </summary>
	private int GetActFromTitle(string battle)
	{
		if (battle.Contains("Boot"))
		{
			return 1;
		}
		if (battle.Contains("Western"))
		{
			return 2;
		}
		if (battle.Contains("Far"))
		{
			return 3;
		}
		if (battle.Contains("Occupied"))
		{
			return 4;
		}
		return 5;
	}

	private string GetActTitle(int act)
	{
		// Act 1 maps to the first collected title; an act beyond the list length yields an empty
		// string.
		if (CampaignItem.TitleTextList == null || act > CampaignItem.TitleTextList.Count)
		{
			return string.Empty;
		}
		return CampaignItem.TitleTextList[act - 1];
	}

	private int GetTotalActLength(int act)
	{
		// Sums the counts of acts 1 through act; act 0 gives 0.
		int total = 0;
		for (int i = 0; i < act; i++)
		{
			total += _lengths[i];
		}
		return total;
	}

	private int GetPercentage(int id, int act)
	{
		// Uses the id scheme of SetDivider: with act 2 of length 4 ending at 1060, id 1040 leaves
		// 2 battles, so (1 − 2/4) × 100 = 50; results are clamped to 0–100 and truncated.
		int totalActLength = GetTotalActLength(act);
		int actEndId = 1000 + (totalActLength * 10 - 10);
		float remaining = (float)(actEndId - id) / 10f;
		float percentage = (1f - remaining / (float)_lengths[act - 1]) * 100f;
		if (percentage > 100f)
		{
			return 100;
		}
		if (percentage < 0f)
		{
			return 0;
		}
		return (int)percentage;
	}

	private int GetPerfentageFromAct(int act)
	{
		int totalActLength = GetTotalActLength(act);
		int actEndId = 1000 + (totalActLength * 10 - 10);
		int campaignProgress = ProfileManager.m_CampaignProgress;
		// This bound works out to 990 for every act, so 0 is returned only for progress below 990;
		// progress past the act's last id gives 100, anything else goes to GetPercentage.
		if (actEndId - totalActLength * 10 > campaignProgress)
		{
			return 0;
		}
		if (campaignProgress > actEndId)
		{
			return 100;
		}
		return GetPercentage(campaignProgress, act);
	}

	private void SetPlayerInfoLabels()
	{
		if ((bool)PlayerMedalsLabel)
		{
			// Negative medal counts show as 0; the format groups digits with spaces, so 1234567
			// shows as "1 234 567".
			PlayerMedalsLabel.text = Mathf.Max(0, ProfileManager.m_PlayerMedals).ToString("### ### ##0");
		}
		if ((bool)PlayerNameLabel)
		{
			PlayerNameLabel.text = ProfileManager.m_PlayerName;
		}
		if ((bool)PlayerClanLabel)
		{
			// A company member sees the company name in green with its badge; anyone else sees
			// localized text in white and no badge.
			if (!string.IsNullOrEmpty(ProfileManager.m_clanName))
			{
				PlayerClanLabel.text = ProfileManager.m_clanName;
				PlayerClanLabel.color = Color.green;
				if ((bool)_companyIcon)
				{
					_companyIcon.enabled = true;
					_companyIcon.sprite = SpriteManager.Instance.GetBadgeSprite(CompanyManager._myCompany._icon);
				}
			}
			else
			{
				PlayerClanLabel.text = ScriptLocalization.Get("MoW/NOT_IN_COMPANY");
				PlayerClanLabel.color = Color.white;
				if (_companyIcon != null)
				{
					_companyIcon.enabled = false;
				}
			}
		}
		if ((bool)InputField)
		{
			InputField.text = ProfileManager.m_PlayerName;
		}
	}

	public void OnNameChange()
	{
		// During the tutorial name step, blank or whitespace-only input is ignored; otherwise the
		// trimmed name passes through the bad-word filter's ReplaceAll before being stored.
		// Outside that step, control goes straight to the free name change call.
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsWaitingForPlayerName)
		{
			if (string.IsNullOrEmpty(LobbyMainMenu.instance.TutorialPlayerNameLabel.text) || LobbyMainMenu.instance.TutorialPlayerNameLabel.text.Trim().Length == 0)
			{
				return;
			}
			TutorialManager.Instance.IsWaitingForPlayerName = false;
			ProfileManager.m_PlayerName = BWFManager.ReplaceAll(LobbyMainMenu.instance.TutorialPlayerNameLabel.text.Trim());
		}
		ProfileManager.Instance.OnFreeNameChange();
	}

	public void OnBattleClicked()
	{
		// Nothing happens without an unlocked selected battle or while a start is already pending.
		if (!CampaignItem.m_SelectedItem || CampaignItem.m_SelectedItem.IsLocked())
		{
			return;
		}

		if (_battleStarting)
        {
			return;
        }

		if (!ProfileManager.m_TutorialCampaignMenuCompleted)
		{
			AnalyticsEventSender.SendTutorialStepEvent("Engage tapped", 17, 10);
		}
		if (!ProfileManager.m_TutorialCampaignBattleCompleted && TutorialManager.Instance != null && TutorialManager.Instance.IsWaitingForFirstCampaignBattleRestart)
		{
			TutorialManager.Instance.IsWaitingForFirstCampaignBattleRestart = false;
		}
		// Music fades only when the energy check below will pass, so a press without enough energy
		// keeps the music playing.
		if (AudioManager.instance != null && StaminaManager.instance.currentStaminaAmount >= StaminaManager.instance.pveCost)
		{
			AudioManager.instance.StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, 0.0f, AudioManager.instance.enterBattleSound, false));
		}
		if (StaminaManager.instance.currentStaminaAmount >= StaminaManager.instance.pveCost)
		{
			StaminaManager.instance.UsePlayerEnergy("PvE", string.Empty);
			// The local stamina amount is reduced by the PvE cost after UsePlayerEnergy is called.
			StaminaManager.instance.currentStaminaAmount -= StaminaManager.instance.pveCost;
			GUIManager.instance.ShowCurrencySpentHighlight(InGameCurrency.ENERGY);
		}
		else
		{
			// Without enough energy the out-of-fuel panel opens and no battle starts.
			GUIManager.instance.ChangeTo(GUIManager.Panel.OutOfFuelPanel);
			if (GUIManager.instance.OutOfFuelPanel != null)
			{
				OutOfFuelPanel outOfFuelPanel = GUIManager.instance.OutOfFuelPanel.GetComponent<OutOfFuelPanel>();
				if (outOfFuelPanel != null)
				{
					outOfFuelPanel.SetText(ScriptLocalization.Get("MoW/OUT_OF_FUEL"));
				}
			}
			return;
		}
		if (!ProfileManager.m_TutorialCompleted)
		{
			if (ProfileManager.m_CampaignProgress == 1000)
			{
				AnalyticsEventSender.SendTutorialStepEvent("Engage tapped", 18, 10);
			}
			else if (ProfileManager.m_CampaignProgress == 1010)
			{
				AnalyticsEventSender.SendTutorialStepEvent("Engage tapped", 18, 18);
			}
		}


		// Until the delay ends, further presses are ignored and the back button is disabled.
		_battleStarting = true;

		SetBackButtonInteractability(false);

		StartCoroutine(WaitForArtifialTimeBeforeContinue(1.5f));


		Debug.Log("OnBattleClicked");
	}

	#region button progression

	public void SetBackButtonInteractability(bool state)
    {
        if(this.BackButton != null && (this.BackButton.interactable != state))
        {
            this.BackButton.interactable = state;
        }
    }

	private void ContinueOnBattleClicked()
    {
		if (TutorialManager.Instance != null)
		{
			Debug.Log(string.Format("Is in tutorial: {0} : Iswaitingforcampaingbattlebuttonpress {1}",
				TutorialManager.Instance.IsInTutorial(),
				TutorialManager.Instance.IsWaitingForCampaignBattleButtonPress));
		}

		// Advances the tutorial only when it waits for this button press and is not the first-act
		// tutorial type, restoring menu interactivity first.
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && TutorialManager.Instance.IsWaitingForCampaignBattleButtonPress && TutorialManager.Instance.CurrentTutorialType != TutorialManager.TutorialType.FTUEFirstAct)
		{
			TutorialSetCampaignMenuInteractiblityState(true);
			TutorialManager.Instance.CurrentTutorial.AdvanceTutorial();
			Debug.Log("Million check and here");
		}
		NGNetworkManager.instance._matchCategory = MatchCategory.CampaignMatch;
		MatchManager.FriendlyPvP = false;
		GUIManager.instance.ShowConnectingScreen(MatchCategory.CampaignMatch);
		_battleStarting = false;
		SetBackButtonInteractability(true);
		StartCoroutine(WaitForRequests());
	}

	private IEnumerator WaitForArtifialTimeBeforeContinue(float time)
    {
		// Accumulates Time.deltaTime, so the delay follows the game's time scale.
		float timeElapsed = 0;

		while(timeElapsed < time)
        {
			timeElapsed += Time.deltaTime;
			yield return null;
        }

		ContinueOnBattleClicked();
	}

	public IEnumerator WaitForRequests()
	{
		// Polls once per frame for each loaded flag in turn, then flags a rating prompt if due and
		// starts campaign match setup; there is no timeout.
		while (!PlayerUnitsModule.PlayerUnitsManager.playerUnitsLoaded)
		{
			yield return null;
		}
		while (!PlayerUnitsModule.PlayerUnitsManager.playerBattleDeckLoaded)
		{
			yield return null;
		}
		while (!CharacterModule.CharacterManager.characterStatsLoaded)
		{
			yield return null;
		}
		while (!BuildingModule.BuildingManager.buildingStatsLoaded)
		{
			yield return null;
		}
		while (!ConfigData.ConfigsLoaded())
		{
			yield return null;
		}
		if (TriggerRateMeAction())
		{
			ProfileManager.AskToRate = true;
		}
		NGNetworkManager.instance.SetupCampaignMatch();
	}

	#endregion

	private bool TriggerRateMeAction()
	{
		// A rating prompt is due once the selected battle id is at least 1020 and rating has not
		// been completed.
		if (CampaignItem.m_SelectedItem == null || CampaignItem.m_SelectedItem.m_BattleId < 1020)
		{
			return false;
		}
		if (ProfileManager.m_RateMeCompleted)
		{
			return false;
		}
		return true;
	}

	private void SetEnergyCost()
	{
		if (!(EnergyCostLabel == null) && !(StaminaManager.instance == null))
		{
            EnergyCostLabel.text = StaminaManager.instance.pveCost.ToString();
		}
	}
}
