/*
 * Groups the deck's SelectionSlot objects and answers queries over them by card id, using exact
 * string comparison.
 */
using System.Collections;
using UnityEngine;

public class SelectionSlots : DragDropContain
{
	public SelectionSlot[] slots;

	/// <summary>
	/// Removes the card from every slot holding it, not just the first.
	/// </summary>
	public void RemoveCardFromSlots(string cardID)
	{
		for (int i = 0, max = slots.Length; i < max; i++)
		{
			SelectionSlot slot = slots[i];

			if (slot.cardID == cardID)
			{
				slot.RemoveFromSlot();
			}
		}
	}

	public void ClearAllSlots()
	{
		for (int i = 0, max = slots.Length; i < max; i++)
		{
			if (slots[i] == null)
			{
				continue;
			}

			slots[i].ClearSlot();
		}
	}

	/// <summary>
	/// Returns the CardDragItem under the first slot holding the id, or null when no slot holds it
	/// or the child lacks that component.
	/// </summary>
	public CardDragItem GetCardFromSlots(string cardID)
	{
		for (int i = 0, max = slots.Length; i < max; i++)
		{
			SelectionSlot slot = slots[i];

			if (slot.cardID == cardID)
			{
				return slot.GetComponentInChildren<CardDragItem>();
			}
		}

		return null;
	}

	/// <summary>
	/// An empty id matches cleared slots, and null matches slots never filled.
	/// </summary>
	public bool HasCard(string cardID)
	{
		for (int i = 0, max = slots.Length; i < max; i++)
		{
			SelectionSlot slot = slots[i];

			if (slot.cardID == cardID)
			{
				return true;
			}
		}

		return false;
	}

	public SelectionSlot GetSlotAt(int index)
	{
		if (index < 0 || index >= slots.Length)
		{
			return null;
		}

		return slots[index];
	}

	/// <summary>
	/// Skips unassigned entries and returns the first real slot.
	/// </summary>
	public SelectionSlot GetFirstSlot()
	{
		for (int i = 0, max = slots.Length; i < max; i++)
		{
			SelectionSlot slot = slots[i];

			if (!slot)
			{
				continue;
			}

			return slot;
		}

		return null;
	}

	public void ActivateCardUpgradeParticles()
	{
		StopCoroutine(ShowUpgradeParticles());
		StartCoroutine(ShowUpgradeParticles());
	}

	public IEnumerator ShowUpgradeParticles()
	{
		yield break;
	}

	/// <summary>
	/// Counts the slots that hold a non-empty card id.
	/// </summary>
	public int GetAmountOfActiveUnits()
	{
		int amount = 0;

		foreach (SelectionSlot slot in slots)
		{
			if (!string.IsNullOrEmpty(slot.cardID))
			{
				amount++;
			}
		}

		return amount;
	}
}
