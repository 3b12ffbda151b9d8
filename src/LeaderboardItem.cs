/*
 * Fills one leaderboard row from player or company data and colours it to mark the user's own
 * entry. Leaderboard calls one Populate method right after it instantiates the row, and for
 * companies it first hands over the Company used by the info button. A row whose data has no id
 * hides itself. Player rows hide the badge and show a rank insignia derived from the score, while
 * company rows hide the rank and show the badge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    /// <summary>
    /// Set to the row's placement index by Leaderboard and read by LeaderboardSortByPosition.
    /// </summary>
    public int m_Position;

    /// <summary>
    /// m_MyColor marks the user's own row and m_OtherColor every other row, on the position, name
    /// and score labels.
    /// </summary>
    public Color m_MyColor = new Color(0f, 255f, 0f);
    public Color m_OtherColor = new Color(255f, 255f, 255f);

    public TextMeshProUGUI m_PositionLabel;
    public TextMeshProUGUI m_NameLabel;
    public TextMeshProUGUI m_ScoreLabel;

    public Image m_IconSprite;
    public Image m_RankSprite;

    public Image m_BadgeSprite;

    private Leaderboard _leaderboard;
    public CompanyModule.CheckCompanyInfoButton _companyInfoButton;

    /// <summary>
    /// Has no effect when the row has no info button, as on player rows where Leaderboard clears
    /// it.
    /// </summary>
    public void SetCompanyData(CompanyModule.Company c)
    {
        if (_companyInfoButton)
            _companyInfoButton._company = c;
    }

    internal void PopulateFromCompanyData(LeaderboardCompany company)
    {
        // A null or id-less entry, or a row without a position label, hides the row instead of
        // showing blank fields.
        if (company == null || this.m_PositionLabel == null || string.IsNullOrEmpty(company._id))
        {
            gameObject.SetActive(false);
            return;
        }

        if (m_RankSprite != null)
            m_RankSprite.gameObject.SetActive(false);

        this.m_PositionLabel.text = company._position.ToString() + ".";
        this.m_NameLabel.text = I2.Loc.LocalizationManager.TreatAsName(company._name);
        this.m_ScoreLabel.text = company._score.ToString("### ### ### ##0");

        if (m_BadgeSprite)
            m_BadgeSprite.sprite = SpriteManager.Instance.GetSprite(company._badge);

        if (IsPlayersCompany(company))
        {
            this.m_PositionLabel.color = m_MyColor;
            this.m_NameLabel.color = m_MyColor;
            this.m_ScoreLabel.color = m_MyColor;
        }
        else
        {
            this.m_PositionLabel.color = m_OtherColor;
            this.m_NameLabel.color = m_OtherColor;
            this.m_ScoreLabel.color = m_OtherColor;
        }
    }

    internal void PopulateFromPlayerData(LeaderboardPlayer player)
    {
        if (player == null || this.m_PositionLabel == null || string.IsNullOrEmpty(player.id))
        {
            gameObject.SetActive(false);
            return;
        }

        if (m_BadgeSprite != null)
            m_BadgeSprite.gameObject.SetActive(false);

        this.m_PositionLabel.text = player.position.ToString() + ".";
        this.m_NameLabel.text = I2.Loc.LocalizationManager.TreatAsName(player.name);
        this.m_ScoreLabel.text = player.score.ToString("### ### ### ##0");

        // On player rows, any Button on the name label is disabled.
        Button nameButton = this.m_NameLabel.gameObject.GetComponent<Button>();
        if (nameButton != null)
            nameButton.enabled = false;

        if (m_RankSprite != null && player != null)
        {
            // The rank comes from the score through GameConfig; when it returns null, the insignia
            // keeps its current sprite.
            var rankAttained = GameConfig.GetRankFromMedals(player.score);
            if (rankAttained != null)
                m_RankSprite.sprite = SpriteManager.Instance.GetRankInsignia(rankAttained.rankLevel);
        }
        if (IsMe(player))
        {                       
            this.m_PositionLabel.color = m_MyColor;
            this.m_NameLabel.color = m_MyColor;
            this.m_ScoreLabel.color = m_MyColor;
        }
        else
        {
            this.m_PositionLabel.color = m_OtherColor;
            this.m_NameLabel.color = m_OtherColor;
            this.m_ScoreLabel.color = m_OtherColor;
        }
    }

    private bool IsMe(LeaderboardPlayer player)
    {
        // Compares the entry's id with the profile's player id.
        return player != null && player.id == ProfileManager.m_PlayerId;
    }

    private bool IsPlayersCompany(LeaderboardCompany company)
    {
        // Compares the entry's id with the profile's company id; id-less entries never get here,
        // because the Populate method returns first.
        return company != null && company._id == ProfileManager.m_clanId;
    }
}
