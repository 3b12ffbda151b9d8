/*
 * Switches the GUI to the panel chosen in the inspector, if a GUI manager exists.
 */
using UnityEngine;

public class CompanyOpenSettingsPanel : MonoBehaviour
{
    public GUIManager.Panel _panel;

    public void Clicked()
    {
        if(GUIManager.instance)
        {
            GUIManager.instance.ChangeTo(_panel);
        }
    }
}
