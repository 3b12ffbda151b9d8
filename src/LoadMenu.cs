/*
 * Switches the shared GUIManager back to its main menu panel.
 */
using UnityEngine;

public class LoadMenu : MonoBehaviour
{
    public void GoToMenu()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }
}
