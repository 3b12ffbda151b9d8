/*
 * A leaderboard filter button; the active filter's button is shown pressed and can't be clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilterButton : MonoBehaviour
{
	public Button button;
	public GameObject selectedObject;

	public void SetInteractable(bool interactable)
	{
		if (button != null)
		{
			button.interactable = interactable;
		}
		ToolKit.SetActive(selectedObject, !interactable);
	}
}
