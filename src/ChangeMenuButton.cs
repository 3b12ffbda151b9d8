/*
 * Button handler that switches the GUI to the panel chosen in the inspector, defaulting to the
 * error panel.
 */
using UnityEngine;

/// <summary>
/// Behaviour for ChangeMenuButton.
/// </summary>
public class ChangeMenuButton : MonoBehaviour 
{
    public GUIManager.Panel ChangeToPanel = GUIManager.Panel.ErrorPanel;

	void Start () 
    {
	
	}

    public void ChangeMenuButtonClicked()
    {
        GUIManager.instance.ChangeTo(ChangeToPanel);
    }
}
