/*
 * Handles the out-of-fuel dialog. SetText writes its message. OK switches to the shop panel and,
 * if that panel has an IAPPanel, calls EnergyClick on it.
 */
using UnityEngine;
using TMPro;

public class OutOfFuelPanel : MonoBehaviour
{
    public TextMeshProUGUI label;

    public void OnClickOK ()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.ShopPanel);

        if (GUIManager.instance.shopPanel != null)
        {
            IAPPanel panel = GUIManager.instance.shopPanel.GetComponent<IAPPanel>();

            if (panel != null)
            {
                panel.EnergyClick();
            }
        }
    }

    public void SetText(string _text)
    {
        if (label != null)
        {
            label.text = _text;
        }
    }
}
