/*
 * Shows the player's name, medals, company and the energy cost of a ranked battle, refreshing them
 * each time the menu is enabled. When the battle button is pressed with enough stamina, it spends
 * the cost, marks the match as ranked, saves the match type to PlayerPrefs, shows the connecting
 * screen and starts matchmaking. Without enough stamina it opens the fuel prompt instead. Edits to
 * the name field are written back to ProfileManager.
 */
using I2.Loc;
using I2Extensions;
using CompanyModule;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleMenu : MonoBehaviour
{
	public Text BattleTitleLabel;

	public Text BattleDescriptionLabel;

	public Text EnergyCostLabel;

	public Text PlayerNameLabel;

	public Text PlayerMedalsLabel;

	public Text PlayerClanLabel;

	public Image _companyIcon;

	public InputField InputField;

	private const string _spriteResourcePath = "CompanyBadges/";
	public GameObject FuelPromptWindow, ConnectScreenServerLogObject;

	private void OnEnable()
	{
		// Hides a fuel prompt left open from an earlier visit, so the menu does not reopen with it
		// showing.
		if (FuelPromptWindow != null && FuelPromptWindow.activeInHierarchy)
		{
			FuelPromptWindow.SetActive(value: false);
		}
		SetPlayerInfoLabels();
		SetEnergyCost();
	}

	public void OnBattleClicked()
	{
		// A balance equal to the cost is enough: 10 stamina with a cost of 10 starts the battle.
		if (StaminaManager.instance.currentStaminaAmount >= StaminaManager.instance.pvpCost)
		{
			StaminaManager.instance.UsePlayerEnergy("PvP", string.Empty);
			StaminaManager.instance.currentStaminaAmount -= StaminaManager.instance.pvpCost;
			NGNetworkManager.instance._matchCategory = MatchCategory.RankedMatch;
			// A type chosen elsewhere is kept, and only an unset type falls back to DestroyHQ.
			if (NGNetworkManager.instance._matchType == MatchType.NONE)
			{
				NGNetworkManager.instance._matchType = MatchType.DestroyHQ;
			}
			PlayerPrefs.SetString("ranked_match_type", NGNetworkManager.instance._matchType.ToString());
			PlayerPrefs.Save();
			GUIManager.instance.ShowConnectingScreen(MatchCategory.RankedMatch);
			if (ConnectScreenServerLogObject != null)
			{
				ConnectScreenServerLogObject.SetActive(value: true);
			}
			StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, 0.5f, AudioManager.instance.enterBattleSound, false));
			NG.GameServer.Instance.m_MatchMaker.BeginDedicatedBattle();
		}
		else if (FuelPromptWindow != null && !FuelPromptWindow.activeInHierarchy)
		{
			FuelPromptWindow.SetActive(value: true);
		}
	}

	private void SetPlayerInfoLabels()
	{
		if (PlayerMedalsLabel != null)
		{
			// Negative medal counts are shown as 0.
			PlayerMedalsLabel.text = Mathf.Max(0, ProfileManager.m_PlayerMedals).ToString();
		}
		if (PlayerNameLabel != null)
		{
			PlayerNameLabel.text = ProfileManager.m_PlayerName;
		}
		if (PlayerClanLabel != null)
		{
			// A non-empty company name shows in green with the company badge; otherwise the
			// localized "not in company" text shows in white and the badge is hidden.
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

	private void SetEnergyCost()
	{
		if (!EnergyCostLabel)
		{
			return;
		}
		// For example, a cost of 5 is shown as "5x".
		EnergyCostLabel.text = StaminaManager.instance.pvpCost + "x";
	}

	public void OnNameChange()
	{
		// Expects InputField to be assigned, since it is read here without a check.
		ProfileManager.m_PlayerName = InputField.text;
		ProfileManager.Instance.OnNameChange();
	}
}
