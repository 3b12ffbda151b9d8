/*
 * Button handler switching the GUI to a settable return panel, which defaults to the error panel.
 */
using UnityEngine;

public class BackButton : MonoBehaviour
{
    public GUIManager.Panel ReturnPanel = GUIManager.Panel.ErrorPanel;

    void Start()
    {

    }

    public void BackButtonClicked ()
    {
        GUIManager.instance.ChangeTo(ReturnPanel);
    }

    public void SetReturnPanel(GUIManager.Panel panel)
    {
        ReturnPanel = panel;
    }
}
