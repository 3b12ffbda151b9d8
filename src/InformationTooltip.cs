/*
 * A small speech-bubble tooltip pointing at a button; with TapDestroy a tap on it removes it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class InformationTooltip : MonoBehaviour, IPointerClickHandler
{
	public TextMeshProUGUI descriptionLabel;

	[System.NonSerialized] public bool TapDestroy;

	public void SetDescriptionLabel(string description)
	{
		if (descriptionLabel != null)
		{
			descriptionLabel.text = description;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (TapDestroy)
		{
			Destroy(gameObject);
		}
	}
}
