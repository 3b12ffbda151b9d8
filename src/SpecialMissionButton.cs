/*
 * Shows the button as selected or unselected by swapping its image between two assigned sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialMissionButton : MonoBehaviour {

	public Button button;

	public Sprite selectedLabel;
	public Sprite unselectedLabel;

	internal void Deactivate()
	{
		button.image.sprite = unselectedLabel;
	}

	internal void Activate()
	{
		button.image.sprite = selectedLabel;
	}
}
