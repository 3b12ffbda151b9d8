/*
 * Builds a tap analytics event for a UI element from the player's profile, currency and stamina
 * values, and passes it to AnalyticsEventSender each time SendUIAnalyticsEvent is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAnalyticsEventTrigger : MonoBehaviour
{
    [Header("Use Article Name")]
    public TextMeshProUGUI ArticleHeaderLabel;

    private string _buttonName = string.Empty;
    private string _uiType = "BUTTON";
    private string _uiAction = "TAP";

    public void SendUIAnalyticsEvent()
    {
        // The header label's text takes priority over the GameObject name, and it is read on every
        // call, so a label whose text has changed is reported as it is now.
        if (ArticleHeaderLabel != null)
        {
            _buttonName = ArticleHeaderLabel.text;
        }
        else if (gameObject != null)
        {
            _buttonName = gameObject.name;
        }

        // Officer level is always sent as 0, and fuel falls back to 0 when no StaminaManager
        // instance exists.
        var eventParameters = new AnalyticsEventSender.UIEventParameters
        {
            CurrentOfficer = ProfileManager.PlayersActiveOfficer.ToString(),
            CurrentOfficerLevel = 0,
            GrindCurrencyBalance = ProfileManager.m_PlayerGold,
            PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys,
            UserLevel = ProfileManager.m_PlayerRank,
            UserScore = ProfileManager.m_PlayerMedals,
            UserXP = ProfileManager.m_PlayerXP,
            FuelBalance = StaminaManager.instance != null ? StaminaManager.instance.currentStaminaAmount : 0,
            UIType = _uiType,
            UIAction = _uiAction,
            UIName = _buttonName
        };

        AnalyticsEventSender.SendUIEvent(eventParameters);
    }
}
