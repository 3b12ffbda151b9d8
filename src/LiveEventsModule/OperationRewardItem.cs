/*
 * One reward of a live event's challenge: the currency's icon, the amount and what earns it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LiveEventsModule
{
	public class OperationRewardItem : MonoBehaviour
	{
		public Image rewardIcon;
		public TextMeshProUGUI rewardAmountLabel;
		public TextMeshProUGUI descriptionLabel;

		public void SetRewardInfo(InGameCurrency rewardType, int amount, string description)
		{
			if (rewardIcon != null && SpriteManager.Instance != null)
			{
				rewardIcon.sprite = SpriteManager.Instance.GetRewardSprite(rewardType);
			}
			if (rewardAmountLabel != null)
			{
				rewardAmountLabel.text = amount.ToString();
			}
			if (descriptionLabel != null)
			{
				descriptionLabel.text = description;
			}
		}
	}
}
