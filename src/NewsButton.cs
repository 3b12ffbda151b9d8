/*
 * Swaps a tab button's sprite between its selected and unselected label.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsButton : MonoBehaviour
{
	public Button button;
	public Sprite selectedLabel;
	public Sprite unselectedLabel;

	internal void Deactivate() {
		button.image.sprite = unselectedLabel;
	}

	internal void Activate() {
		button.image.sprite = selectedLabel;
	}
}
