/*
 * Holds one battle-deck position. Placing a unit or command drag item records its id and cached
 * card and, unless init is set, tells the matching player manager to put it at this slot's index.
 * Awake finds that index from the slot's place in the parent SelectionSlots array. RemoveFromSlot
 * reports the removal to the managers before forgetting the card, while ClearSlot and
 * ClearSlotNonDestroy only forget it locally, and ClearSlot also destroys the first child object.
 */
using UnityEngine;
using PlayerUnitsManager = PlayerUnitsModule.PlayerUnitsManager;
using PlayerCommandsManager = PlayerCommandsModule.PlayerCommandsManager;
using PlayerCard = PlayerUnitsModule.PlayerCard;
using PlayerCommand = PlayerCommandsModule.PlayerCommand;

public class SelectionSlot : DragDropContain
{
    public SelectionSlots parentSlot;
    internal bool selected = false;
    /// <summary>
    /// Null until first filled and empty after clearing; SelectionSlots compares ids against it.
    /// </summary>
    public string cardID { get; private set; }

    /// <summary>
    /// Stays zero unless Awake finds this slot in the parent array.
    /// </summary>
    private int slotIndex = 0;
    private PlayerCard _currentPlayerCard = null;
    private PlayerCommand _currentCommandCard = null;

    /// <summary>
    /// Passes the new card and this slot's previous card to UpdateBattleDeck; init skips that call,
    /// for filling slots from an existing deck. Unknown ids leave the slot unchanged, and the
    /// result is always true.
    /// </summary>
    public bool SetSlot(DragItem card, bool init = false)
    {
        if (card is CardDragItem)
        {
            PlayerCard playerCard = PlayerUnitsManager.GetPlayerCard(card.MyID);

            if (playerCard != null)
            {
                if (!init)
                {
                    PlayerUnitsManager.UpdateBattleDeck(playerCard, _currentPlayerCard, slotIndex);
                }

                cardID = card.MyID;

                if (playerCard != null)
                {
                    _currentPlayerCard = playerCard;
                }
            }
        }
        else if (card is CommandDragItem)
        {
            PlayerCommand playerCard = PlayerCommandsManager.GetPlayerCommand(card.MyID);

            if (playerCard != null)
            {
                if (!init)
                {
                    PlayerCommandsManager.UpdateBattleDeck(playerCard, _currentCommandCard, slotIndex);
                }

                cardID = card.MyID;
                _currentCommandCard = playerCard;
            }
        }
        return true;
    }

    /// <summary>
    /// Like SetSlot, but passes null as the replaced card to UpdateBattleDeck.
    /// </summary>
    public bool SwitchSlot(DragItem card, bool init = false)
    {
        if (card is CardDragItem)
        {
            PlayerCard playerCard = PlayerUnitsManager.GetPlayerCard(card.MyID);

            if (playerCard != null)
            {
                if (!init)
                {
                    PlayerUnitsManager.UpdateBattleDeck(playerCard, null, slotIndex);
                }

                cardID = card.MyID;
                _currentPlayerCard = playerCard;
            }
        }
        else if (card is CommandDragItem)
        {
            PlayerCommand playerCard = PlayerCommandsManager.GetPlayerCommand(card.MyID);

            if (playerCard != null)
            {
                if (!init)
                {
                    PlayerCommandsManager.UpdateBattleDeck(playerCard, null, slotIndex);
                }

                cardID = card.MyID;
                _currentCommandCard = playerCard;
            }
        }
        return true;
    }

    /// <summary>
    /// Reports the removal to both managers, looking the card up by id when nothing is cached, then
    /// forgets it without destroying the slot's child.
    /// </summary>
    public void RemoveFromSlot()
    {
        if (!string.IsNullOrEmpty(cardID))
        {
            if (_currentPlayerCard == null)
            {
                _currentPlayerCard = PlayerUnitsManager.GetPlayerCard(cardID);
            }

            if (_currentPlayerCard != null)
            {
                PlayerUnitsManager.UpdateBattleDeck(null, _currentPlayerCard, slotIndex);
            }

            if (_currentCommandCard == null)
            {
                _currentCommandCard = PlayerCommandsManager.GetPlayerCommand(cardID);
            }

            if (_currentCommandCard != null)
            {
                PlayerCommandsManager.UpdateBattleDeck(null, _currentCommandCard, slotIndex);
            }
        }
        ClearSlotNonDestroy();
    }

    /// <summary>
    /// Forgets the card and destroys only the first child object, if any.
    /// </summary>
    public void ClearSlot()
    {
        cardID = string.Empty;
        _currentPlayerCard = null;
        _currentCommandCard = null;

        if (transform.childCount < 1)
        {
            return;
        }

        Destroy(transform.GetChild(0).gameObject);
    }

    public void ClearSlotNonDestroy()
    {
        cardID = string.Empty;
        _currentPlayerCard = null;
        _currentCommandCard = null;
    }

    private void Awake()
    {
        if (parentSlot == null)
        {
            parentSlot = transform.GetComponentInParent<SelectionSlots>();
        }

        if (parentSlot != null)
        {
            for (int i = 0; i < parentSlot.slots.Length; i++)
            {
                // If the slot appears more than once in the array, the last index wins.
                if (parentSlot.slots[i] == this)
                {
                    slotIndex = i;
                }
            }
        }
    }
}
