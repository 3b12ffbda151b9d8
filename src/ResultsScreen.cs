/*
 * Fills the post-match results screen from ProfileManager each time it is enabled: the player's
 * level, the XP gained, a row for each resource that changed, an officer passive benefit, and how
 * many chests the current keys can open. Each resource row shows the player's total before the
 * match next to the signed amount gained, and colours gains and losses differently. Awake
 * publishes the component in the static instance. OnDisable stops the looping XP sound, zeroes the
 * stored XP result and clears tutorial indicators while the tutorial is unfinished.
 */
using Officer;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class ResultsScreen : MonoBehaviour {
	/// <summary>
	/// Awake assigns this, so it holds the most recently awakened instance.
	/// </summary>
	public static ResultsScreen instance;
	
	[Header("Colors")]
	public Color m_ColorPositive = Color.green;
	public Color m_ColorNegative = Color.red;
	
	[Header("Labels")]
	public Text m_ResultLabel;
	
	//NOTE: if we need to change position of labels dynamically, we can place them
	//		in a parent container and inside it we'll have the Icon and textBox
	//		panels to simplify things up
	[Space]
	public Text m_PlayerRankLabel;
	public Text m_PlayerMedalsLabel;
	public Text m_PlayerGoldLabel;
	public Text m_PlayerSilverKeysLabel;
	public Text m_PlayerGoldenKeysLabel;
    public Text OfficerBenefitLabel;
	[Space]
	public Text m_RewardXPLabel;
	public Text m_RewardMedalsLabel;
	public Text m_RewardGoldLabel;
	public Text m_RewardSilverKeysLabel;
	public Text m_RewardGoldenKeysLabel;
    public Text OfficerOperationValueLabel;
    public Text m_BasicChestAvailable;
	public Text m_PremiumChestAvailable;

	[Header("Icons")]
    public Image OfficerBenefitIcon;

    [Header("Grid")]
	public Image m_GridBackground;

	[Header("Misc")]
	public Button ContinueButton;

	//Misc
	private StringBuilder sb = new StringBuilder();

    //Method :At the end of the game this gets set to true to notify the country select screen to show pop-ups
    //NOTE: the reason this not in busyanimation is because enable is being invoked before animation is finished
    internal static bool playedGame = false;
    public GameObject m_PlayerMedals, m_PlayerGold, m_PlayerSilverKeys, m_PlayerGoldenKeys, m_ChestsAvailable, OfficerBenefit;
	
	//==========================================================================================

    #region unity callbacks

    void Awake()
	{
		instance = this;
	}
	
	void OnEnable()
	{
		Refresh();
        playedGame = true;
    }

    #endregion

    //NOTE: position of this method toward the top so easier to spot in inspector
    internal void SetRewardLabel(Text label, int value, string postfix, string postfixsingle = null)
	{
		if (!label)
			return;
		
		// Setting Length to 0 clears the shared builder, so each label built through sb starts
		// empty.
		sb.Length = 0;

		// A zero value leaves the label empty. Otherwise the singular postfix is used for exactly
		// 1 when one is given, so 1 gives "1 Medal" and 5 gives "5 Medals".
		if (value != 0)
		{
			sb.AppendNumber(value, true, false);
			sb.Append(postfixsingle != null && value == 1 ? postfixsingle : postfix);
        }
		
		label.text = sb.ToString();
		// Zero counts as positive for the colour; only negative values use m_ColorNegative.
		label.color = value >= 0 ? m_ColorPositive : m_ColorNegative;
	}
	
	//==========================================================================================
	
	void OnDisable()
	{
		PlayerRank playerRank = gameObject.GetComponentInChildren<PlayerRank>();
		// The XP gain sound loops, so it is stopped through AudioManager if the screen closes
		// while it is still playing.
		if (playerRank && playerRank.gainXPAudioSource && playerRank.gainXPAudioSource.isPlaying) {
			AudioManager.instance.StopLooping(playerRank.gainXPAudioSource);
		}
		
		// Because the XP result is zeroed, a later Refresh without a new match shows an empty XP
		// label.
		ProfileManager.m_LastResultXP = 0;

		if (!ProfileManager.m_TutorialCompleted && TutorialManager.Instance != null)
			TutorialManager.Instance.TutorialHelper.ClearTutorialIndicators ();
	}
	
	public void TutorialPromptToContine()
	{
		// The prompt appears only while the tutorial is incomplete and a Continue button is
		// assigned.
		if (ProfileManager.m_TutorialCompleted)
			return;

        if (ContinueButton == null) {
            return;
        }

		UITutorialHelper uiTutHelper = TutorialManager.Instance.TutorialHelper;
        if (uiTutHelper != null) {
            uiTutHelper.ShowIndicatorOnRectTransform(ContinueButton.transform as RectTransform, null, 0f, 0f);
		}
	}
	
	void Refresh()
	{
        if (m_ResultLabel) {
			m_ResultLabel.text = I2.Loc.ScriptLocalization.Get("MoW/SPOILS_OF_WAR");
        }

        if (m_PlayerRankLabel)
		{
			sb.Length = 0;
			// The rank text is built from a fixed English prefix followed by the number.
			sb.Append("Level ").AppendNumber(ProfileManager.m_PlayerRank, false, false);
			m_PlayerRankLabel.text = sb.ToString();
		}

		SetRewardLabel(m_RewardXPLabel, ProfileManager.m_LastResultXP, " XP");
		
		int entriesCount = 1;

        // Medals appear only for ranked matches against players or bots, and only when medals were
        // gained.
        bool isRanked = NGNetworkManager.instance._matchCategory == MatchCategory.RankedMatch || NGNetworkManager.instance._matchCategory == MatchCategory.RankedBotMatch;

        if (isRanked && ProfileManager.m_LastResultMedals > 0) {
			if (m_PlayerMedals) {
                m_PlayerMedals.SetActive(true);
            }
			entriesCount++;
			// The total shown is the amount before the match: 120 medals now with 20 gained shows
			// 100 beside a reward of "20 Medals".
			if (m_PlayerMedalsLabel)
				m_PlayerMedalsLabel.text = ( ProfileManager.m_PlayerMedals - ProfileManager.m_LastResultMedals).ToString();
			SetRewardLabel(m_RewardMedalsLabel, ProfileManager.m_LastResultMedals, " Medals", " Medal");
		}
		else
		{
            m_PlayerMedals.SetActive(false);
        }
		
		// The gold and key rows appear on any nonzero change, so a loss also shows, in the
		// negative colour.
		if (ProfileManager.m_LastResultGold != 0)
		{
			if (m_PlayerGold) {
                m_PlayerGold.SetActive(true);
            }
			entriesCount++;
			if (m_PlayerGoldLabel)
				m_PlayerGoldLabel.text = (ProfileManager.m_PlayerGold - ProfileManager.m_LastResultGold).ToString();
			SetRewardLabel(m_RewardGoldLabel, ProfileManager.m_LastResultGold, I2.Loc.ScriptLocalization.Get("MoW/CURRENCY_GOLD"));
		}
		else
		{
			m_PlayerGold.SetActive(false);
		}
		
		if (ProfileManager.m_LastResultSilverKeys != 0)
		{
			if (m_PlayerSilverKeys) {
                m_PlayerSilverKeys.SetActive(true);
            }
			entriesCount++;
			if (m_PlayerSilverKeysLabel)
				m_PlayerSilverKeysLabel.text = (ProfileManager.m_PlayerSilverKeys - ProfileManager.m_LastResultSilverKeys).ToString();
			SetRewardLabel(m_RewardSilverKeysLabel, ProfileManager.m_LastResultSilverKeys, I2.Loc.ScriptLocalization.Get("MoW/CURRENCY_SILVER_KEYS"), I2.Loc.ScriptLocalization.Get("MoW/SILVER_KEY"));
		}
		else
		{
			m_PlayerSilverKeys.SetActive(false);
		}
		
		if (ProfileManager.m_LastResultGoldenKeys != 0)
		{
			if (m_PlayerGoldenKeys) {
                m_PlayerGoldenKeys.SetActive(true);
            }
			entriesCount++;
			if (m_PlayerGoldenKeysLabel)
				m_PlayerGoldenKeysLabel.text = (ProfileManager.m_PlayerGoldenKeys - ProfileManager.m_LastResultGoldenKeys).ToString();
			SetRewardLabel(m_RewardGoldenKeysLabel, ProfileManager.m_LastResultGoldenKeys, I2.Loc.ScriptLocalization.Get("MoW/CURRENCY_GOLDEN_KEYS"), I2.Loc.ScriptLocalization.Get("MoW/GOLDEN_KEY"));
		}
		else
		{
			m_PlayerGoldenKeys.SetActive(false);
		}

        PassiveBenefitData passiveBenefitData = OfficerManager.LatestTriggeredPassive;
        // Only the latest triggered passive is shown; without one, the benefit row is hidden.
        if (passiveBenefitData != null)
        {
            entriesCount++;
            ShowOfficerPassiveBenefitReward(passiveBenefitData);

        }
        else
        {
            ShowOfficerBenefit(false);
        }

		if (m_ChestsAvailable) {
            // Missing chest labels end Refresh here. This is its last step, so no earlier row is
            // affected.
            if (!m_BasicChestAvailable || !m_PremiumChestAvailable) {
                return;
            }
            // The basic count is silver keys divided by 3 with the remainder dropped. 7 keys shows
            // 2 in the positive colour because 1 key is left over; 6 keys shows 2 in white.
            if (ProfileManager.m_PlayerSilverKeys > 0 && (ProfileManager.m_PlayerSilverKeys % 3) > 0) {
                m_BasicChestAvailable.color = m_ColorPositive;
			} else {
                m_BasicChestAvailable.color = Color.white;
			}
            m_BasicChestAvailable.text = ProfileManager.m_PlayerSilverKeys <= 0 ? 0.ToString() : (ProfileManager.m_PlayerSilverKeys / 3).ToString("0");

			// The golden keys are divided the same way by 5, so 12 keys shows 2, coloured because
			// 2 keys are left over.
			if (ProfileManager.m_PlayerGoldenKeys > 0 && (ProfileManager.m_PlayerGoldenKeys % 5) > 0) {
                m_PremiumChestAvailable.color = m_ColorPositive;
			} else {
                m_PremiumChestAvailable.color = Color.white;
			}
			m_PremiumChestAvailable.text = ProfileManager.m_PlayerGoldenKeys <= 0 ? 0.ToString() : (ProfileManager.m_PlayerGoldenKeys / 5).ToString("0");
		}
	}

    private void ShowOfficerPassiveBenefitReward(PassiveBenefitData latestTriggeredPassive)
    {
        if (latestTriggeredPassive == null)
            return;

        ShowOfficerBenefit(true);
        
        float op_value = latestTriggeredPassive.GetOperationValue();

        string op_type = latestTriggeredPassive.GetOperationType();

        string benefitBaseType = latestTriggeredPassive.GetBenefitBaseType();

        string benefitType = latestTriggeredPassive.GetBenefitType();

        ShowOfficerBenefitImage(benefitBaseType, benefitType);
        
        // For upgrade materials, the benefit label also shows the player's current amount of that
        // material.
        if (benefitBaseType == "upgrade_material")
        {
            ShowPlayersUpgradeMaterialAmount(benefitType);
        }
       
        string opValueType = string.Empty;

        int operationValueResult = 0;

        // A multiply value above 1 becomes a percentage gain, so 1.25 gives round(25) and the
        // label "25 %".
        if (op_type == "multiply")
        {
            opValueType = " %";
            if (op_value > 1)
            {
                op_value = Mathf.Round((op_value - 1) * 100);
            }
        }

        // The cast drops any fraction. A multiply value of 1 or less, such as 0.8, becomes 0 and
        // leaves the label empty. Other operations show the whole part with no postfix, so 15.7
        // gives 15.
        operationValueResult = (int)op_value;
        
        SetRewardLabel(OfficerOperationValueLabel, operationValueResult, opValueType);
    }

    private void ShowOfficerBenefit(bool visible)
    {
        // SetActive is called only when visibility changes; activeSelf keeps this in sync
        // under an inactive parent too.
        if (OfficerBenefit != null && OfficerBenefit.activeSelf != visible)
        {
            OfficerBenefit.SetActive(visible);
        }
    }

    private void ShowOfficerBenefitImage(string benefitBaseType, string benefitType)
    {
        if (OfficerBenefitIcon == null || SpriteManager.Instance == null) {
            return;
        }

        // An unmatched type in either group leaves the previous icon in place.
        if (benefitBaseType == "currency")
        {
            switch (benefitType)
            {
                case "GOLD":
                    OfficerBenefitIcon.sprite = SpriteManager.Instance.GetSprite("Coin");
                    break;

                case "SILVER_KEYS":
                    OfficerBenefitIcon.sprite = SpriteManager.Instance.GetSprite("Normal_Key");
                    break;

                case "GOLDEN_KEYS":
                    OfficerBenefitIcon.sprite = SpriteManager.Instance.GetSprite("Premium_Key");
                    break;
            }
            return;
        }

        if (benefitBaseType == "upgrade_material")
        {
            switch (benefitType)
            {
                case "INFANTRY":
                    OfficerBenefitIcon.sprite = SpriteManager.Instance.GetSprite("UI_UpgradeMaterial_Type1");
                    break;
                case "VEHICLE":
                    OfficerBenefitIcon.sprite = SpriteManager.Instance.GetSprite("UI_UpgradeMaterial_Type2");
                    break;
                case "COMMAND":
                    OfficerBenefitIcon.sprite = SpriteManager.Instance.GetSprite("UI_UpgradeMaterial_Type3");
                    break;
            }
            return;
        }
    }

    private void ShowPlayersUpgradeMaterialAmount(string benefitType)
    {
        if (OfficerBenefitLabel == null || ProfileManager.Instance == null)
        {
            return;
        }

        switch (benefitType)
        {
            case "INFANTRY":
                OfficerBenefitLabel.text = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.INFRANTRY).ToString();
                break;

            case "VEHICLE":
                OfficerBenefitLabel.text = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.VEHICLE).ToString();
                break;

            case "COMMAND":
                OfficerBenefitLabel.text = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.COMMAND).ToString();
                break;

            // Any other material type clears the label.
            default:
                OfficerBenefitLabel.text = string.Empty;
                break;
        }
    }
}
