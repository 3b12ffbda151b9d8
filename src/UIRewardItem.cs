/*
 * One reward of a raid mission: the amount and the currency's icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardItem : MonoBehaviour
{
	public TextMeshProUGUI amountLabel;
	public Image icon;

	public void SetPrize(string amount, InGameCurrency currency)
	{
		if (amountLabel != null)
		{
			amountLabel.text = amount;
		}
		if (icon != null && SpriteManager.Instance != null)
		{
			icon.sprite = SpriteManager.Instance.GetRewardSprite(currency);
		}
	}
}
