/*
 * Base for windows whose back button returns to GUIManager's previous panel; nothing happens when
 * either the manager or that panel is missing.
 */
using UnityEngine;

public class BaseWindow : MonoBehaviour
{
    public System.Action OnBackButtonCall;
     
    public virtual void SendBackButtonClick()
    {
        if (GUIManager.instance != null)
        {
            if (GUIManager.instance.previousPanel != null)
            {
                GUIManager.instance.ChangeTo(GUIManager.instance.previousPanel);                
            }
        }
    }
    
}
