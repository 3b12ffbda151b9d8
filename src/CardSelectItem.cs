/*
 * Toggles a card's selected state on click, tints its XP label and select icon to match, and
 * reports each change through the static onCardSelected event with the unit Id.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class CardSelectItem : CardDragItem
{
	private bool selected;
	private Color m_SelectedFuseColor = new Color(0, 1f, 0f);
	private Color m_UnselectedFuseColor = new Color(1f, 1f, 1f);

	public static Action<bool,string> onCardSelected;

	public void OnClick()
	{
		// While CardUpgradePanel.maxLevel is set, new selections are refused but selected cards
		// can still be deselected.
		if (!selected && CardUpgradePanel.maxLevel)
			return;

		selected = !selected;
		RefreshSelectUI();

		if (onCardSelected != null && _playerUnit != null)
			onCardSelected.Invoke(selected, _playerUnit.Id);
	}

	void RefreshSelectUI()
	{
		if (selectIcon == null)
			return;

		if (fuseXPLabel)
			fuseXPLabel.color = !selected ? m_UnselectedFuseColor : m_SelectedFuseColor;

		selectIcon.SetActive(selected);
	}
}
