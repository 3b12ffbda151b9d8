/*
 * Fills the player header widgets (medal count, name field, company label and badge) from either
 * the local profile or a friend's data. Refresh runs when the profile loads and on enable.
 * RefreshWithFriendInfo sets isFriendData, so the next OnEnable skips Refresh once and the
 * friend's data stays visible across a re-enable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// PlayerInfo
/// Show player info on all UI panel.
/// </summary>
public class PlayerInfo: MonoBehaviour
{
    /// <summary>
    /// This flag is set by RefreshWithFriendInfo and cleared by Refresh or by the first OnEnable
    /// that sees it.
    /// </summary>
    private bool isFriendData;

    // Player medals label
    public TextMeshProUGUI m_PlayerMedalsLabel;

    // Player name label
    public TMP_InputField InputField;

    // Player company name label
    public TextMeshProUGUI m_PlayerClanLabel;

    // Player Company Icon
    public Image m_PlayerCompanyIcon;

	private void OnEnable ()
    {
        if(!isFriendData)
            Refresh();
        else
            isFriendData = false;
    }

    void Awake()
    {
        // The subscription is made in Awake and removed in OnDestroy, so profile loads update the
        // widgets even while the object is disabled.
        ProfileManager.OnProfileLoaded += Refresh;
    }

    void OnDestroy()
    {
        ProfileManager.OnProfileLoaded -= Refresh;
    }

    public void Refresh()
    {
        // Refresh player medals label
        if (m_PlayerMedalsLabel)
        {
            // A negative medal count is shown as 0.
            m_PlayerMedalsLabel.text = Mathf.Max(0, ProfileManager.m_PlayerMedals).ToString();
        }

        // Refresh player name label
        if (InputField)
        {
            InputField.text = I2.Loc.LocalizationManager.TreatAsName(ProfileManager.m_PlayerName);
        }
        

        // During the tutorial, a name equal to the device name or to the literal placeholder is
        // shown as the localized entry instead.
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial())
        {
            // If player has default name, replace it with localized "You"
            if (ProfileManager.m_PlayerName == SystemInfo.deviceName ||
                ProfileManager.m_PlayerName == "<unknown>")
            {
                if (InputField)
                    InputField.text = I2.Loc.ScriptLocalization.Get("MoW/YOU");
            }
        }

        UpdateClanNameLabel();

        // Clearing the flag here means a later enable reloads the profile data.
        isFriendData = false;
    }

    public void RefreshWithFriendInfo(FriendInfo friendInfo)
    {
        isFriendData = true;

        if(friendInfo != null)
        {
            // Player medals
            if(m_PlayerMedalsLabel)
            {
                m_PlayerMedalsLabel.text = Mathf.Max(0, friendInfo.Medals).ToString();
            }

            // Player name
            if(InputField)
            {
                InputField.text = I2.Loc.LocalizationManager.TreatAsName(friendInfo.Name);
            }

            // Friend view hides company details: the label is emptied and the badge is hidden.
            if (m_PlayerClanLabel)
                m_PlayerClanLabel.text = string.Empty;

            if (m_PlayerCompanyIcon != null)
            {
                m_PlayerCompanyIcon.transform.gameObject.SetActive(false);
                m_PlayerCompanyIcon.enabled = false;
            }
        }
    }

    // Update Player company name label
    public void UpdateClanNameLabel()
    {
        if (m_PlayerClanLabel == null) return;

        // The company appears only when the manager holds a company with a non-empty name. In that
        // case the label turns green and the badge comes from the company's icon value.
        if (CompanyModule.CompanyManager._myCompany != null && !string.IsNullOrEmpty(CompanyModule.CompanyManager._myCompany._name))
        {
            m_PlayerClanLabel.text = I2.Loc.LocalizationManager.TreatAsName(CompanyModule.CompanyManager._myCompany._name);
            m_PlayerClanLabel.color = Color.green;
            if (m_PlayerCompanyIcon)
            {
                m_PlayerCompanyIcon.transform.gameObject.SetActive(true);
                m_PlayerCompanyIcon.enabled = true;
                m_PlayerCompanyIcon.sprite = SpriteManager.Instance.GetBadgeSprite(CompanyModule.CompanyManager._myCompany._icon);
            }
        }
        else
        {
            m_PlayerClanLabel.text = I2.Loc.ScriptLocalization.Get("MoW/NOT_IN_COMPANY");
            m_PlayerClanLabel.color = Color.white;
            if (m_PlayerCompanyIcon != null)
            {
                m_PlayerCompanyIcon.transform.gameObject.SetActive(false);
                m_PlayerCompanyIcon.enabled = false;
            }
        }
    }
}
