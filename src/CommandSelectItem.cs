/*
 * Makes a command drag item toggle as fusion material. Each click flips its selection, recolours
 * it and raises the static onCardSelected event with the new state and command id, which
 * CardUpgradePanel handles while enabled.
 */
using UnityEngine;
using PlayerCommandsManager = PlayerCommandsModule.PlayerCommandsManager;
using PlayerCommand = PlayerCommandsModule.PlayerCommand;
using System;

public class CommandSelectItem : CommandDragItem
{
    private bool selected;
    private Color m_SelectedFuseColor = new Color(0f, 1f, 0f);
    private Color m_UnselectedFuseColor = new Color(1f, 1f, 1f);

    public static Action<bool, string> onCardSelected;

    public void OnClick()
    {
        // New selections are refused once the upgrade preview reaches max level, but deselecting
        // still works.
        if (selected == false && CardUpgradePanel.maxLevel == true)
        {
            return;
        }

        selected = !selected;

        RefreshSelectUI();

        if (onCardSelected != null && _playerCommand != null)
        {
            onCardSelected(selected, _playerCommand.Id);
        }
    }

    private void RefreshSelectUI()
    {
        if (selectIcon == null)
        {
            return;
        }

        if (fuseXPLabel)
        {
            fuseXPLabel.color = !selected ? m_UnselectedFuseColor : m_SelectedFuseColor;
        }

        selectIcon.SetActive(selected);
    }
}
