/*
 * One tab of the bottom menu: clicking it runs a chain of guards, then asks GUIManager to switch
 * to its panel and tells BottomMenuPanel to highlight it. Leaving the army panel is checked
 * against the card collection first, and a shortfall sends the player to an error panel instead.
 * Activate and Deactivate swap a selected and an unselected visual object.
 */
using UnityEngine;

public partial class BottomMenuItem : MonoBehaviour
{
    public BottomMenuPanel _bottomPanel;

    public GUIManager.Panel m_MenuPanel;

    public GUIManager.Panel m_ErrorPanel;
    public GameObject SelectedGameObject, UnselectedGameObject;

    /// <summary>
    /// Shows the unselected visual and hides the selected one; each object is optional and is only
    /// toggled when its state differs.
    /// </summary>
    internal void Deactivate()
    {
        if (SelectedGameObject && SelectedGameObject.gameObject.activeSelf)
        {
            SelectedGameObject.SetActive(false);
        }
        if (UnselectedGameObject && !UnselectedGameObject.gameObject.activeSelf)
        {
            UnselectedGameObject.SetActive(true);
        }
    }
    internal void Activate()
    {
        if (SelectedGameObject && !SelectedGameObject.gameObject.activeSelf)
        {
            SelectedGameObject.SetActive(true);
        }
        if (UnselectedGameObject && UnselectedGameObject.gameObject.activeSelf)
        {
            UnselectedGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Guards run in order: a level load, clicking the tab already shown, a leaderboard still
    /// loading its top list, and, after the tutorial, too few cards for any tab other than army.
    /// Any of them ends the click with no change.
    /// </summary>
    public virtual void OnClick()
    {
        if (Application.isLoadingLevel)
        {
            return;
        }

        if (GUIManager.CurrentPanel == m_MenuPanel)
        {
            return;
        }

        //if loading the leaderboard, prevent going away
        if (GUIManager.CurrentPanel == GUIManager.Panel.LeaderBoards && GUIManager.instance.leaderboardPanel != null)
        {
            Leaderboard lb = GUIManager.instance.leaderboardPanel.GetComponent<Leaderboard>();
            if (lb != null)
            {
                if (lb.IsLoadingToplist)
                {
                    return;
                }
            }
        }

        if(ProfileManager.m_TutorialCompleted && m_MenuPanel != GUIManager.Panel.ArmyPanel && !LobbyMainMenu.HasEnoughCards(true))
        {
            return;
        }

        // Leaving the army tab needs enough unit and command cards, and the tab highlight only
        // moves on success. When AllowedToGoToDifferentMenu is false, neither branch runs and the
        // click does nothing.
        if(BottomMenuPanel._activeItem.m_MenuPanel == GUIManager.Panel.ArmyPanel && GUIManager.instance.AllowedToGoToDifferentMenu)
        {
            CardCollectionMenu collectionManager = GUIManager.instance.armyPanel.GetComponent<CardCollectionMenu>();

            if(collectionManager == null)
            {
                GUIManager.instance.ChangeTo(m_MenuPanel);
                return;
            }
            if (ProfileManager.m_TutorialCompleted && !collectionManager.HasEnoughUnitCards ())
            {
                GUIManager.instance.ChangeTo(m_ErrorPanel);
                // The error text is used as a format string, so a {0} placeholder in it becomes
                // "7".
                GUIManager.instance._errorPanel.GetComponentInChildren <TMPro.TextMeshProUGUI>().text = string.Format(GUIManager.instance._errorPanel.GetComponentInChildren <TMPro.TextMeshProUGUI>().text, "7");
            }
            else if (ProfileManager.m_TutorialCompleted && !collectionManager.HasEnoughCommandCards ())
            {
                GUIManager.instance._errorPanel.GetComponentInChildren <TMPro.TextMeshProUGUI>(true).text = string.Format(GUIManager.instance._errorPanel.GetComponentInChildren <TMPro.TextMeshProUGUI>(true).text,"7");
                GUIManager.instance.ChangeTo (m_ErrorPanel);
            }
            else
            {
                GUIManager.instance.ChangeTo (m_MenuPanel);
                
                if (_bottomPanel)
                {
                    _bottomPanel.SetItemActive(this);
                }
            }
        }
        else if (BottomMenuPanel._activeItem.m_MenuPanel != GUIManager.Panel.ArmyPanel && GUIManager.instance.AllowedToGoToDifferentMenu)
        {
            GUIManager.instance.ChangeTo(m_MenuPanel);
            if (_bottomPanel)
            {
                _bottomPanel.SetItemActive(this);
            }
        }
    }
}
