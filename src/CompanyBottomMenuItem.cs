/*
 * Company tab of the bottom menu, overriding the base click to route between the company creation,
 * search, info, chat and leaderboard panels. Before the tutorial is done, or when leaving the army
 * tab with too few active squad units, it shows the error panel with a localized message instead.
 */
using UnityEngine;
using TMPro;

public class CompanyBottomMenuItem : BottomMenuItem
{
    public GUIManager.Panel m_CreatePanel;
    public GUIManager.Panel m_InfoPanel;
    public GUIManager.Panel m_LeaderboardPanel = GUIManager.Panel.LeaderBoards;

    public override void OnClick()
    {        
        // Here the tutorial check comes first and blocks the tab entirely, unlike the base item,
        // where the tutorial state only gates the card checks.
        if (!ProfileManager.m_TutorialCompleted)
        {
            //show error panel since onboarding isn't ready at all.
            GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
            if (GUIManager.instance._errorPanel != null)
            {
                TextMeshProUGUI tmp = GUIManager.instance._errorPanel.GetComponentInChildren<TextMeshProUGUI>();
                if (tmp != null)
                {
                    tmp.text = I2.Loc.ScriptLocalization.Get("MoW/EAT_YOUR_VEGETABLES");
                }
            }
            return;
        }

        if (!LobbyMainMenu.HasEnoughCards(true))
        {
            return;     //return to prevent crashes
        }

        // Allowed when the current tab is not army, when no squad selection screen exists, or when
        // its active unit count reaches GameConfig.CardAmountNeeded; AllowedToGoToDifferentMenu
        // must also be true.
        if ((BottomMenuPanel._activeItem.m_MenuPanel != GUIManager.Panel.ArmyPanel 
            || SquadSelectionScreen.instance == null 
            || SquadSelectionScreen.instance.selectionSlots.GetAmountOfActiveUnits() >= GameConfig.CardAmountNeeded)
            && GUIManager.instance.AllowedToGoToDifferentMenu)
        {
            // The tab is highlighted before routing, so it stays selected even when the routing
            // below leaves the current panel unchanged.
            transform.parent.gameObject.SetActive(true);

            if (_bottomPanel)
            {
                _bottomPanel.SetItemActive(this);
            }

            // Clicking while on company info that was reached from the leaderboard goes back to
            // the leaderboard.
            if (GUIManager.CurrentPanel == GUIManager.Panel.CompanyInfoPanel && GUIManager.PreviousPanel == m_LeaderboardPanel)
            {
                GUIManager.instance.ChangeTo(m_LeaderboardPanel);
            }
            else
            {
                // Without a company: back to leaderboards if that was the previous panel and
                // search is not showing, from info to search, otherwise to the create panel.
                if (string.IsNullOrEmpty(ProfileManager.m_clanId))
                {
                    if (GUIManager.PreviousPanel == GUIManager.Panel.LeaderBoards && GUIManager.CurrentPanel != GUIManager.Panel.CompanySearchPanel)
                    {
                        GUIManager.instance.ChangeTo(GUIManager.Panel.LeaderBoards);
                    }
                    else if (GUIManager.CurrentPanel == GUIManager.Panel.CompanyInfoPanel)
                    {
                        GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
                    }
                    else
                    {
                        GUIManager.instance.ChangeTo(m_CreatePanel);
                    }
                }
                else
                {
                    // With a company: back to search or leaderboards if one of those came before;
                    // while on the chat panel nothing changes, otherwise the info panel opens.
                    if (GUIManager.PreviousPanel == GUIManager.Panel.CompanySearchPanel && !string.IsNullOrEmpty(ProfileManager.m_clanId))
                    {
                        GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
                    }
                    else if (GUIManager.PreviousPanel == GUIManager.Panel.LeaderBoards && GUIManager.CurrentPanel != GUIManager.Panel.CompanySearchPanel)
                    {
                        GUIManager.instance.ChangeTo(GUIManager.Panel.LeaderBoards);
                    }
                    else if (GUIManager.CurrentPanel != GUIManager.Panel.CompanyChatPanel)
                    {
                        GUIManager.instance.ChangeTo(m_InfoPanel);
                    }
                }
            }
        }
        else
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);

            if (GUIManager.instance._errorPanel != null)
            {
                TextMeshProUGUI tmp = GUIManager.instance._errorPanel.GetComponentInChildren<TextMeshProUGUI>();
                if (tmp != null)
                {
                    tmp.text = I2.Loc.ScriptLocalization.Get("MoW/NOT_ENOUGH_MEDALS");
                }
            }
        }
    }
}
