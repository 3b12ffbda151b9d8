/*
 * Manages one deck slot in the card collection screen, placing, swapping and displaying a unit or
 * command card. Every enabled slot adds itself to a shared static list, which SetSlotCard scans so
 * a deck never holds two cards of the same type. SetSlotCard takes the globally selected
 * collection card and either swaps it with this slot's card or places it here. It updates the
 * battle deck through the unit or command manager, then rebuilds the slot's visual through
 * PopulateSlotUnitCard or PopulateSlotCommandCard. Those methods destroy any previous card object,
 * instantiate a prefab, stretch it over the slot and play a particle effect.
 */
using PlayerCommandsModule;
using PlayerUnitsModule;
using System.Collections.Generic;
using UnityEngine;


public partial class CardSelectionSlot : MonoBehaviour
{
    #region PROPERTIES

    /// <summary>
    /// Id of the card last placed here. ClearSlot does not reset it.
    /// </summary>
    internal string CurrentCardId { get; set; }

    /// <summary>
    /// This slot's position among its parent's children, set in OnEnable and passed to the managers
    /// as the deck position.
    /// </summary>
    internal int CardSlotIndex { get; set; }

    public bool SlotIsOccupied
    {
        get { return _currentSlotItem != null; }
    }

    #endregion


    #region STATIC MEMBERS

    /// <summary>
    /// Shared by all slots: each adds itself on enable, and disabling any one slot empties the
    /// whole list.
    /// </summary>
    private static List<CardSelectionSlot> OtherCards = new List<CardSelectionSlot>();

    #endregion


    #region PUBLIC MEMBERS

    [Header("Particle Prefabs")]
    public ParticleSystem ParticlePrefab;

    #endregion


    #region PRIVATE MEMBERS

    /// <summary>
    /// The card object instantiated inside this slot, or null when the slot is empty.
    /// </summary>
    private CardCollectionItem _currentSlotItem;
    /// <summary>
    /// Kept from the first non-null menu passed to a populate call, so later calls from
    /// SetSlotCard, which pass no menu, still reach it.
    /// </summary>
    private CardCollectionMenu _parentMenu;
    public GameObject UnitCardPrefab, CommandCardPrefab;

    #endregion


    #region MONOBEHAVIOUR

    private void OnEnable()
    {
        // The index must be computed before this slot can be used for deck updates.
        this.GetSlotIndexByParentsChildIndex();

        OtherCards.Add(this);
    }

    private void OnDisable()
    {
        OtherCards.Clear();
    }

    #endregion


    #region EXTERNAL USE

    /// <summary>
    /// Showing the overlays disables the card's button, and hiding them enables it again.
    /// </summary>
    internal void ShowCardOverlays(bool visible)
    {
        if (_currentSlotItem == null)
            return;

        _currentSlotItem.ShowAllOverlays(visible);
        _currentSlotItem.SetCardButtonEnabledState(!visible);
    }

    /// <summary>
    /// Returns the CardCollectionItem in this slot if there is a tutorial going on.
    /// Else returns null.
    /// </summary>
    /// <returns>_currentSlotItem if in tutorial.</returns>
    internal CardCollectionItem TutorialGetCardCollectionItem()
    {
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial())
            return null;
        return _currentSlotItem;
    }

    /// <summary>
    /// Checks if a cell contains a CardCollectionItem.
    /// </summary>
    internal bool ContainsCardCollectionItem(CardCollectionItem cardCollectionItem)
    {
        return cardCollectionItem == _currentSlotItem;
    }

    public void ClearSlot()
    {
        if (_currentSlotItem == null)
            return;

        // Destroys the whole card object, not just the component, so a later populate starts from
        // a fresh prefab.
        Destroy(_currentSlotItem.gameObject);
        _currentSlotItem = null;
    }

    public void PopulateSlotUnitCard(PlayerCard unitCard, CardCollectionMenu menu = null, bool onInitialize = false, bool isBeingSet = false)
    {
        if (unitCard == null)
            return;

        if (_parentMenu == null)
            _parentMenu = menu;

        if (_currentSlotItem != null)
            ClearSlot();

        // Set when any owned unit of the same type has its _new flag false. The menu's new-unit
        // indicator is then cleared, and the slotted card's own indicator is hidden by the
        // negation below.
        var showNewIndicator = false;
        for (var i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            var playerUnit = PlayerUnitsManager._playerunits[i];
            if (playerUnit.Type != unitCard.Type)
                continue;

            if (playerUnit._new == false)
                showNewIndicator = true;
        }

        // Calls from SetSlotCard pass no menu, so the collection's indicator is only cleared on
        // calls that supply one.
        if (showNewIndicator && menu != null)
            menu.DisableNewUnitIndicator(unitCard.Type);


        var slottedObject = Instantiate(UnitCardPrefab);
        var cardCollectionItem = slottedObject.GetComponent<CardCollectionItem>();
        if (cardCollectionItem != null)
        {
            if (isBeingSet)
            {
                // The Place trigger runs only when a card is actively dropped into the slot, not
                // when the deck is first built.
                cardCollectionItem.DragDropAnimator.SetTrigger("Place");
            }

            cardCollectionItem.ShowNewIndicator(!showNewIndicator);
            cardCollectionItem.ShowUnit(unitCard.Id, menu);
            cardCollectionItem.SetCardButtonEnabledState(false);

            // The id and the slot item are recorded only when the prefab has a CardCollectionItem.
            // Otherwise the object is still parented but the slot counts as empty.
            CurrentCardId = unitCard.Id;
            _currentSlotItem = cardCollectionItem;
        }

        // The name is the zero-padded slot index plus a suffix, for example slot 2 gives
        // "0002_BattleUnit".
        slottedObject.name = CardSlotIndex.ToString("0000") + "_BattleUnit";
        // Passing false keeps the prefab's local layout values, and the anchors and zero size
        // delta below stretch it to fill the slot exactly.
        slottedObject.transform.SetParent(gameObject.transform, false);
        var rectTransform = slottedObject.transform as RectTransform;
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.sizeDelta = Vector2.zero;
    
        // Don't play particle on initialize.
        if (ParticlePrefab && !onInitialize)
        {
            // Passing true also plays any child particle systems.
            this.ParticlePrefab.Play(true);
        }
    }


    public void PopulateSlotCommandCard(PlayerCommand commandCard, CardCollectionMenu menu = null, bool onInitialize = false, bool isBeingSet = false)
    {
        if (commandCard == null)
            return;

        if (_parentMenu == null)
            _parentMenu = menu;

        if (_currentSlotItem != null)
            ClearSlot();

        // Mirrors the unit path using the command list and its New flag.
        var showNewIndicator = false;
        for (var i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
        {
            var playerCommand = PlayerCommandsManager._playercommands[i];
            if (playerCommand.Type != commandCard.Type)
                continue;

            if (playerCommand.New == false)
                showNewIndicator = true;
        }

        if (showNewIndicator && menu != null)
            menu.DisableNewCommandIndicator(commandCard.Type);


        var slottedObject = Instantiate(CommandCardPrefab);
        var cardCollectionItem = slottedObject.GetComponent<CardCollectionItem>();
        if (cardCollectionItem != null)
        {
            if (isBeingSet)
            {
                cardCollectionItem.DragDropAnimator.SetTrigger("Place");
            }

            cardCollectionItem.ShowNewIndicator(!showNewIndicator);
            cardCollectionItem.ShowCommand(commandCard.Id, menu);
            cardCollectionItem.SetCardButtonEnabledState(false);
        
           
            CurrentCardId = commandCard.Id;
            _currentSlotItem = cardCollectionItem;
        }

        slottedObject.name = CardSlotIndex.ToString("0000") + "_BattleCommand";
        slottedObject.transform.SetParent(gameObject.transform, false);
        var rectTransform = slottedObject.transform as RectTransform;
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.sizeDelta = Vector2.zero;

        // Don't play particle on initialize.
        if (ParticlePrefab && !onInitialize)
        {
            this.ParticlePrefab.Play(true);
        }
    }

    /// <summary>
    /// Handles interaction between two cells holding cards
    /// </summary>
    public void SetSlotCard()
    {
        var selectedItem = CardCollectionItem.CurrentlySelectedCollectionCardItem;
        // With nothing selected, a click on an occupied slot selects its own card, and an empty
        // slot does nothing.
        if (selectedItem == null)
        {
            if (_currentSlotItem != null)
            {
                _currentSlotItem.OnSelected();
            }
            return;
        }
        // Rejects the drop when another slot already holds a card of the same type. The selected
        // card's own slot is exempt, so moving a card onto another slot is allowed.
        foreach (var cardSelectionSlot in OtherCards)
        {
            if (cardSelectionSlot._currentSlotItem == null)
                continue;

            if (selectedItem.CurrentPlayerCard && cardSelectionSlot._currentSlotItem.CurrentPlayerCard)
            {
                if (selectedItem.CurrentPlayerCard.Type == cardSelectionSlot._currentSlotItem.CurrentPlayerCard.Type && cardSelectionSlot._currentSlotItem != selectedItem)
                {

                    // Writes the message into the error panel's first text child, including
                    // inactive ones, then opens that panel; the selection is kept.
                    GUIManager.instance._errorPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = "Sorry you cant have 2 units of\n the same type in your deck";
                    GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
                    
                    return;
                }
            }
            else if (selectedItem.CurrentPlayerCommand && cardSelectionSlot._currentSlotItem.CurrentPlayerCommand)

            {
                if (selectedItem.CurrentPlayerCommand.Type == cardSelectionSlot._currentSlotItem.CurrentPlayerCommand.Type && cardSelectionSlot._currentSlotItem != selectedItem)
                {
                    GUIManager.instance._errorPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = "Sorry you cant have 2 units of\n the same type in your deck";
                    GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
                    return;
                }
            }
        }
        PlayerCommand playerCommandCard = null;
        PlayerCard playerUnitCard = null;
        // The card is fetched again from its manager by id, so the deck update uses the manager's
        // record.
        if (selectedItem.CurrentPlayerCard != null)
        {
            playerUnitCard = PlayerUnitsModule.PlayerUnitsManager.GetPlayerCard(selectedItem.CurrentPlayerCard.Id);
        }
        else if (selectedItem.CurrentPlayerCommand != null)
        {
            playerCommandCard = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(selectedItem.CurrentPlayerCommand.Id);
        }

        // Target cell already holds a card
        if (selectedItem.IsOnSlot && _currentSlotItem != null)
        {
            // Swap positions between cards
            if (playerUnitCard != null)
                SwitchUnitCardSlots(selectedItem, playerUnitCard);
            else  if (playerCommandCard != null)
                SwitchCommandCardSlots(selectedItem, playerCommandCard);
            // Only one of the two swap methods runs, depending on whether the selection is a unit
            // or a command.
            CardCollectionItem.CurrentlySelectedCollectionCardItem = null;
        }
        // Selected card is placed into this cell
        else
        {
            // A card coming from the collection, or any card dropped on an empty slot, replaces
            // this slot's occupant.
            if (playerUnitCard != null)
            {
                if (_currentSlotItem != null)
                {
                    // The occupant's unit card is passed as the one being replaced; if the
                    // occupant is a command, null is passed.
                    PlayerUnitsManager.UpdateBattleDeck(playerUnitCard, _currentSlotItem.CurrentPlayerCard != null ? _currentSlotItem.CurrentPlayerCard : null, CardSlotIndex);
                }
                else
                {
                    PlayerUnitsManager.UpdateBattleDeck(playerUnitCard, null, CardSlotIndex);
                }
                PopulateSlotUnitCard(playerUnitCard, isBeingSet:true);
            }
            else if (playerCommandCard != null)
            {
                if (_currentSlotItem != null)
                {
                    PlayerCommandsManager.UpdateBattleDeck(playerCommandCard, _currentSlotItem.CurrentPlayerCommand != null ? _currentSlotItem.CurrentPlayerCommand : null, CardSlotIndex);
                }
                else
                {
                    PlayerCommandsManager.UpdateBattleDeck(playerCommandCard, null, CardSlotIndex);
                }
                PopulateSlotCommandCard(playerCommandCard, isBeingSet: true);
            }

            // Lets the menu react once a placement has finished; swaps do not raise this callback.
            if (_parentMenu != null && _parentMenu.OnSlotAssignmentCompleted != null)
            {
                _parentMenu.OnSlotAssignmentCompleted();
            }
            CardCollectionItem.CurrentlySelectedCollectionCardItem = null;
        }

        // Success haptics fire after both the swap and the place paths, but not after a duplicate
        // rejection or a click with nothing selected.
        NGHaptics.Notification(NGHaptics.NotificationType.Success);
    }

    /// <summary>
    /// Exchanges cards between this slot and the selected card's slot. Both deck entries are
    /// written first. The other slot is then rebuilt from this slot's current card, and this slot
    /// is rebuilt last, because populating it destroys the item whose card is read for the other
    /// slot.
    /// </summary>
    private void SwitchUnitCardSlots(CardCollectionItem selectedItem, PlayerCard selectedUnitCard)
    {
        var originalCard = selectedUnitCard;
        PlayerUnitsManager.UpdateBattleDeck(originalCard, null, CardSlotIndex);
        PlayerUnitsManager.UpdateBattleDeck(_currentSlotItem.CurrentPlayerCard, null, selectedItem.SlotIndex);

        // Done after both deck updates, so it overwrites whatever position those calls left on the
        // selected card.
        if (selectedUnitCard)
            selectedUnitCard.BattleDeckPosition = -1;
    
        selectedItem.DragDropAnimator.SetTrigger("Drop");
    
        selectedItem.OccupiedSlot.PopulateSlotUnitCard(_currentSlotItem.CurrentPlayerCard);

        PopulateSlotUnitCard(originalCard);
    }

    /// <summary>
    /// Command version of the swap. It follows the same order, rebuilding the other slot before
    /// this one.
    /// </summary>
    private void SwitchCommandCardSlots(CardCollectionItem selectedItem, PlayerCommand selectedCommandCard)
    {
        PlayerCommandsManager.UpdateBattleDeck(selectedCommandCard, null, CardSlotIndex);
        PlayerCommandsManager.UpdateBattleDeck(_currentSlotItem.CurrentPlayerCommand, null, selectedItem.SlotIndex);

        if (selectedCommandCard)
            selectedCommandCard.BattleDeckPosition = -1;

        selectedItem.DragDropAnimator.SetTrigger("Drop");

        selectedItem.OccupiedSlot.PopulateSlotCommandCard(_currentSlotItem.CurrentPlayerCommand);

        PopulateSlotCommandCard(selectedCommandCard);
    }

    #endregion


    #region INTERNAL METHODS

    /// <summary>
    /// Walks the parent's children and stores the index where this object appears. For example, the
    /// third child gets index 2. Without a parent, or with no match, the previous index stays.
    /// </summary>
    private void GetSlotIndexByParentsChildIndex()
    {
        var parent = transform.parent;
        if (parent == null)
            return;

        //Cycles through the parent's children to find a match
        for (var i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i).gameObject;

            if (child != gameObject)
                continue;

            CardSlotIndex = i;
        }
    }

    #endregion
}
