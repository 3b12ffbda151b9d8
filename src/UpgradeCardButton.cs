/*
 * Shows an upgrade's gold cost followed by a TextMeshPro sprite icon, and colors it by whether the
 * player's current gold covers that cost.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UpgradeCardButton : MonoBehaviour
{
    public TextMeshProUGUI materialValueLabel;
    public TextMeshProUGUI goldValueLabel;
    public Image materialImageType;

    public void Init(int goldValue)
    {
        if (goldValueLabel == null)
        {
            return;
        }
        
        goldValueLabel.text = goldValue.ToString() + "<sprite index=\"0\">";
        
        // A cost equal to the balance counts as affordable: for example, a cost of 100 with 100
        // gold gets the available color.
        if (goldValue > ProfileManager.m_PlayerGold)
        {
            goldValueLabel.color = ColorManager.Instance.UnavailableGoldColor;
        }
        else
        {
            goldValueLabel.color = ColorManager.Instance.AvailableGoldColor;
        }
    }
}
