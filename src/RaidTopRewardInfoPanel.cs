/*
 * The back button hides this window's dialog, doing nothing when no GUIManager instance exists.
 */
using UnityEngine;

public class RaidTopRewardInfoPanel : BaseWindow
{
    public override void SendBackButtonClick()
    {
        if (GUIManager.instance != null)
        {
            GUIManager.instance.HideDialog(gameObject);
        }
    }
}
