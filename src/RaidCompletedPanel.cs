/*
 * Panel for a finished raid: each enable writes the active event's title and a fixed completed
 * text, and OK returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
public class RaidCompletedPanel : MonoBehaviour
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;

    private void OnEnable()
    {
        LiveEvent live = LiveEventManager.Instance.activeEvent;
        titleLabel.text = live.title;
        descriptionLabel.text = "COMPLETED!";
    }

    public void OKClicked()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }
}
