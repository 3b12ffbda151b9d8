/*
 * Shows one offered reward as an amount prefixed with "x" and the currency's reward sprite; an
 * unassigned label or image is skipped.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IAPOfferedItem : MonoBehaviour
{
    public Image itemImage;
    public TMPro.TextMeshProUGUI amountLabel;

    public void Setup(string amount, InGameCurrency currency)
    {
        if (amountLabel != null)
        {
            amountLabel.text = "x" + amount;
        }

        if (itemImage != null)
        {
            itemImage.sprite = SpriteManager.Instance.GetRewardSprite(currency);
        }
    }
}
