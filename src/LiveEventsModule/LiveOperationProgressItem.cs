/*
 * One challenge of a live event with the player's progress towards it and its reward.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LiveEventsModule
{
	public class LiveOperationProgressItem : MonoBehaviour
	{
		public TextMeshProUGUI descriptionLabel;
		public Slider progressBar;
		public TextMeshProUGUI progressLabel;
		public TextMeshProUGUI rewardAmountLabel;
		public Image rewardIcon;
		public GameObject completedObject;

		public LiveEventOperation Operation { get; private set; }

		/// <summary>
		/// The bar is capped full; the label keeps the raw numbers, e.g. "5/4".
		/// </summary>
		public void SetLiveEventOperationInfo(LiveEventOperation operation)
		{
			Operation = operation;
			if (operation == null)
			{
				return;
			}
			if (descriptionLabel != null)
			{
				descriptionLabel.text = operation.description;
			}
			if (progressBar != null)
			{
				progressBar.value = operation.targetProgress > 0 ? Mathf.Min(1f, (float)operation.progress / operation.targetProgress) : 0f;
			}
			if (progressLabel != null)
			{
				progressLabel.text = operation.progress + "/" + operation.targetProgress;
			}
			if (rewardAmountLabel != null)
			{
				rewardAmountLabel.text = string.Format("+{0}", operation.rewardAmount);
			}
			if (rewardIcon != null && SpriteManager.Instance != null)
			{
				rewardIcon.sprite = SpriteManager.Instance.GetRewardSprite(operation._rewardType);
			}
			ToolKit.SetActive(completedObject, operation.progress >= operation.targetProgress);
		}
	}
}
