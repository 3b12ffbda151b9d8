/*
 * Returns to the campaign screen, first marking the main menu item when the bottom menu carries a
 * BottomMenuPanel.
 */
using UnityEngine;

public class NotAvailable : MonoBehaviour 
{
    public void BackToCampaign()
    {
        var bottom = GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>();
        if (bottom != null)
        {
            bottom.SetItemActive(GUIManager.Panel.MainMenu);
        }
        GUIManager.instance.ChangeTo(GUIManager.Panel.CampaignMenu);
    }
}
