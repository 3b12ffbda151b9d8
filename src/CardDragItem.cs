/*
 * A unit card that can be dragged between the card pages and the battle deck slots. It knows the
 * player's card it stands for; every live card is listed in allInstances.
 */
using System.Collections.Generic;
using PlayerUnitsModule;
using UnityEngine;
using UnityEngine.UI;

public class CardDragItem : DragItem
{
	public static List<CardDragItem> allInstances = new List<CardDragItem>();

	/// <summary>
	/// The unit card being dragged right now, or null.
	/// </summary>
	public static CardDragItem currentDragged
	{
		get { return DragHandler.itemBeingDragged != null ? DragHandler.itemBeingDragged.GetComponent<CardDragItem>() : null; }
	}

	public Text fuseXPLabel;
	public GameObject selectIcon;

	[System.NonSerialized] public string unitID;
	[System.NonSerialized] public SelectionSlot cardSlot;
	[System.NonSerialized] public Transform originalParent;

	protected PlayerCard _playerUnit;

	private void Awake()
	{
		allInstances.Add(this);
	}

	private void OnDestroy()
	{
		allInstances.Remove(this);
	}

	public void Init(string id)
	{
		unitID = id;
		MyID = id;
		_playerUnit = PlayerUnitsManager.GetPlayerCard(id);
		ToolKit.SetActive(selectIcon, false);
	}
}
