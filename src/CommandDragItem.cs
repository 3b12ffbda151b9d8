/*
 * A command card that can be dragged between the card pages and the battle deck slots. It knows
 * the player's command it stands for.
 */
using PlayerCommandsModule;
using UnityEngine;
using UnityEngine.UI;

public class CommandDragItem : DragItem
{
	public Text fuseXPLabel;
	public GameObject selectIcon;

	[System.NonSerialized] public string commandID;

	protected PlayerCommand _playerCommand;

	public void Init(string id)
	{
		commandID = id;
		MyID = id;
		_playerCommand = PlayerCommandsManager.GetPlayerCommand(id);
		ToolKit.SetActive(selectIcon, false);
	}
}
