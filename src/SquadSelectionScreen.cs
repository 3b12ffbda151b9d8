/*
 * Shows the player's units as draggable cards on a paged army screen and keeps them in step with
 * the unit data. When enabled, it registers itself as the static instance and subscribes to unit
 * and command updates. It then places each unit that has a BattleDeckPosition into its selection
 * slot and fills the grid with cards for the remaining units. Page selection clamps or wraps the
 * page index and shows or hides the previous and next buttons. SortCards orders grid cards by
 * page, then column, then index. When disabled, it unsubscribes, clears the local new-unit flags
 * and empties the slots.
 */
using System.Collections.Generic;
using System.Reflection;
using NetworkRequestModule;
using PlayerCommandsModule;
using PlayerUnitsModule;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using CharacterModule;

[SelectionBase, DisallowMultipleComponent]
public partial class SquadSelectionScreen : MonoBehaviour, ISelectPageTarget
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null while the screen is inactive;
    /// IsDragging writes through it.
    /// </summary>
    public static SquadSelectionScreen instance;
    public bool infoPanelVisible;

    public bool dragging;
    /// <summary>
    /// Static, so it is shared by every screen instance; it is true between OnPageDragStart and
    /// OnPageDragEnd.
    /// </summary>
    public static bool scrolling;
    /// <summary>
    /// columns times rows gives maxPerPage, so the defaults of 4 by 2 give 8 cards per page.
    /// </summary>
    public int columns = 4;
    public int rows = 2;
    public int amountOfSelected;

    public SelectionSlots selectionSlots;

    [HeaderAttribute("Page")] public GridLayoutGroup pageGrid;
    public bool PageDragDisabled = true;
    public ScrollRect pageScroll;
    public PageBullets pageBullets;

    public DragDropContain dragTarget;

    /// <summary>
    /// Holds unit ids in player-unit order, each added once and only when its character stats
    /// resolve; GetCardIndex derives grid positions from this list.
    /// </summary>
    private List<string> allAddedCards = new List<string>();
    private List<string> addedUnits = new List<string>();

    private int currentPageIndex;
    private int pageCount;

    /// <summary>
    /// Set by RefreshPageCountDelayed and consumed in LateUpdate, so several requests within one
    /// frame lead to a single page-count and button refresh.
    /// </summary>
    private bool mRefreshPageCount;
    public GameObject previousButton, nextButton, cardPrefab, _noCardsLabel;

    void OnDisable()
    {
        instance = null;

        // Undoes the subscriptions made in OnEnable, so a disabled screen stops re-initialising
        // cards on updates.
        PlayerUnitsManager.onUnitUpdated -= RefreshCard;
        PlayerCommandsManager.onCommandUpdated -= RefreshCard;

        // Runs before the card list and slots are cleared, while the unit list is still the one
        // that was viewed.
        UpdateNewCardsAmount();
        allAddedCards.Clear();
        selectionSlots.ClearAllSlots();
    }

    void OnEnable()
    {
        instance = this;

        PlayerUnitsManager.onUnitUpdated += RefreshCard;
        PlayerCommandsManager.onCommandUpdated += RefreshCard;

        // The battle deck is built before the grid because InitPage skips any unit whose
        // BattleDeckPosition is above -1; those units appear only in slots.
        Init();

        DisableNewUnitsIndicator();
        RefreshNoCardLabel();
    }

    void UpdateNewCardsAmount()
    {
        // When the screen is left for the card upgrade panel, the new flags are kept, so the marks
        // are not lost just by opening a card's details.
        if (GUIManager.CurrentPanel == GUIManager.Panel.CardInfoUpgrade)
        {
            return;
        }

        // Clears the new flag on every unit locally, then asks any indicator subscriber to redraw.
        foreach (var card in PlayerUnitsManager._playerunits)
        {
            if (card._new)
            {
                card._new = false;
            }
        }

        if (PlayerUnitsManager.RefreshNewUnitsIndicator != null)
        {
            PlayerUnitsManager.RefreshNewUnitsIndicator();
        }
    }

    /// <summary>
    /// Collects the ids of units still flagged as new and, only when a request manager exists and
    /// the list is not empty, reports them as viewed. The local flags are not cleared here; that
    /// happens in UpdateNewCardsAmount when the screen is disabled.
    /// </summary>
    void DisableNewUnitsIndicator()
    {
        var hasNewUnits = false;
        var unitsList = new List<string>();
        foreach (var card in PlayerUnitsManager._playerunits)
        {
            if (card._new)
            {
                unitsList.Add(card.Id);
            }
        }

        if (unitsList.Count > 0)
        {
            hasNewUnits = true;
        }

        if (NetworkRequestManager.Instance)
        {
            if (hasNewUnits)
            {
                PlayerUnitsModuleRequests.MarkPlayerUnitsViewed(NetworkRequestManager.Instance, unitsList, OnMarkPlayerUnitsViewedResponse);
            }
        }
    }

    /// <summary>
    /// The response text is ignored; the call only triggers a redraw of the new-unit indicator.
    /// </summary>
    void OnMarkPlayerUnitsViewedResponse(string response)
    {
        if (PlayerUnitsManager.RefreshNewUnitsIndicator != null)
        {
            PlayerUnitsManager.RefreshNewUnitsIndicator();
        }
    }
    
    /// <summary>
    /// A Unity object compares equal to null once it is destroyed, so the check stops a handler
    /// that is still subscribed from touching a dead screen. Only the first card whose unitID
    /// matches is re-initialised.
    /// </summary>
    void RefreshCard(string card)
    {
        if (this == null || string.IsNullOrEmpty(card))
        {
            return;
        }

        // Skips the refresh while the army panel is missing or inactive; the cards are rebuilt by
        // Init when the screen is enabled again.
        if (GUIManager.instance == null || GUIManager.instance.armyPanel == null || !GUIManager.instance.armyPanel.activeSelf)
        {
            return;
        }

        for (int i = 0, amount = CardDragItem.allInstances.Count; i < amount; i++)
        {
            var item = CardDragItem.allInstances[i];
            if (item == null || item.unitID != card)
            {
                continue;
            }

            item.Init(card);
            break;
        }
    }

    [Obfuscation(Feature = "renaming")]

    public void SelectPage(int pageIndex)
    {
        // Clamps the index into range. With pageCount 3, an index of 5 becomes 2. With pageCount
        // 0, any index becomes 0.
        if (pageIndex >= pageCount)
        {
            pageIndex = Mathf.Max(0, pageCount - 1);
        }
        else if (pageIndex < 0)
        {
            pageIndex = 0;
        }

        if (pageScroll)
        {
        }

        currentPageIndex = pageIndex;
        RefreshPageButtons();
    }

    [Obfuscation(Feature = "renaming")]

    public void SelectNextPage()
    {
        // Wraps forward: with pageCount 3 and the current page 2, the next page is 0. The call
        // does nothing when there are no pages.
        if (pageCount < 1)
            return;

        var index = currentPageIndex + 1;

        if (index >= pageCount)
            index = 0;

        SelectPage(index);
    }

    [Obfuscation(Feature = "renaming")]

    public void SelectPreviousPage()
    {
        if (pageCount < 1)
            return;

        // Wraps backward: from page 0 with pageCount 3, the result is page 2.
        var index = currentPageIndex - 1;

        if (index < 0)
            index = pageCount - 1;

        SelectPage(index);
    }

    public int maxPerPage
    {
        get { return columns * rows; }
    }

    /// <summary>
    /// Recomputes the page count only when it is still 0, then moves the bullets to
    /// currentPageIndex and updates the buttons. It does nothing when the scroll view or grid is
    /// unassigned.
    /// </summary>
    private void PageSelected(GameObject pageObject)
    {
        if (pageScroll == null)
        {
            return;
        }

        if (pageGrid == null)
        {
            return;
        }

        if (pageCount == 0)
        {
            RefreshPageCount();
        }

        if (pageBullets)
        {
            pageBullets.SetPage(currentPageIndex);
        }

        RefreshPageButtons();
    }

    /// <summary>
    /// Previous is shown only after the first page, and next only when a later page exists. With
    /// pageCount 0 or 1, both buttons stay hidden at index 0.
    /// </summary>
    private void RefreshPageButtons()
    {
        if (previousButton != null)
        {
            previousButton.SetActive(currentPageIndex > 0);
        }

        if (nextButton != null)
        {
            nextButton.SetActive(currentPageIndex < pageCount - 1);
        }
    }

    void Init()
    {
        InitBattleDeck();
        InitPage();

    }

    void OnPageDragStart()
    {
        if (pageScroll == null)
        {
            return;
        }

        // Static flag that the card drag items can read to tell a page scroll from a card drag.
        scrolling = true;

        for (int i = 0, amount = CardDragItem.allInstances.Count; i < amount; i++)
        {
            var item = CardDragItem.allInstances[i];
        }
    }

    void PageDragEnd(GameObject o)
    {
        OnPageDragEnd();
    }

    void OnPageDragEnd()
    {
        if (pageScroll == null)
        {
            return;
        }

        scrolling = false;

        for (int i = 0, amount = CardDragItem.allInstances.Count; i < amount; i++)
        {
            var item = CardDragItem.allInstances[i];
        }
    }

    /// <summary>
    /// Rebuilds the grid from scratch. Destroy is deferred to the end of the frame, so childCount
    /// stays stable while the loop walks the children by index.
    /// </summary>
    public void InitPage()
    {
        if (pageGrid == null)
        {
            return;
        }

        if (pageScroll == null)
        {
            return;
        }

        for (var i = 0; i < pageGrid.transform.childCount; i++)
        {
            Destroy(pageGrid.transform.GetChild(i).gameObject);
        }

        allAddedCards.Clear();
        addedUnits.Clear();
        for(int i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            var card = PlayerUnitsManager._playerunits[i];
            // Skips duplicate ids, and units whose stats are missing are left out of both lists.
            if (!addedUnits.Contains(card.Id))
            {
                var stat = CharacterManager.GetCharacterStats(card.Type, card.Level);

                if (stat == null)
                {
                    continue;
                }

                addedUnits.Add(card.Id);
                allAddedCards.Add(card.Id);
            }
        }

        var unitsToAdd = addedUnits.Count;

        var addedCounter = 0;

        for (int i = 0, amount = addedUnits.Count; i < amount; i++)
        {
            var idx = i;

            var item = addedUnits[idx];

            var playerCard = PlayerUnitsManager.GetPlayerCard(item);
            // Units already placed in the battle deck have a position above -1 and live in slots,
            // so they get no grid card and are not counted.
            if (playerCard == null || playerCard.BattleDeckPosition > -1)
            {
                continue;
            }

            addedCounter++;

            var card = Instantiate(cardPrefab) as GameObject;
            var cardTransform = card.transform;
            cardTransform.SetParent(pageGrid.transform, false);
            // The name is the list index padded to four digits, so index 7 becomes "0007";
            // battle-deck cards are named "9999".
            card.name = idx.ToString("0000");

            var dragItem = card.GetComponent<CardDragItem>();
            if (dragItem)
            {
                dragItem.originalParent = pageGrid.transform;
                dragItem.Init(item);
            }
        }

        // The no-cards label is shown only when no grid card was created, for example when every
        // unit is in the battle deck.
        if (_noCardsLabel != null)
        {
            ShowCardAvailability(addedCounter);
        }

        RefreshPageCount();
        RefreshPageButtons();
        // Reapplies the stored page so that it is clamped against the refreshed page count.
        SelectPage(currentPageIndex);

        if (PageDragDisabled)
        {
        }
    }

    void ShowCardAvailability(int cardCount)
    {
        if (cardCount <= 0)
        {
            _noCardsLabel.SetActive(true);
        }
        else
        {
            _noCardsLabel.SetActive(false);
        }
    }

    public void RefreshNoCardLabel()
    {
        if (this == null)
        {
            return;
        }
    }

    /// <summary>
    /// Refreshes pages only when a card moved into or out of the grid, not for moves between slots.
    /// </summary>
    private void ItemParentChanged(Transform oldParent, Transform newParent, CardDragItem cardInfo = null)
    {
        if (this == null)
        {
            return;
        }
        if (pageGrid == null)
        {
            return;
        }
        if (oldParent == pageGrid.transform || newParent == pageGrid.transform)
        {
            RefreshPages();
        }
    }


    public void RefreshPages()
    {
        if (!pageGrid)
        {
            return;
        }
    }

    void LateUpdate()
    {
        if (mRefreshPageCount)
        {
            mRefreshPageCount = false;
            RefreshPageCount();
            RefreshPageButtons();
        }
    }

    public void RefreshPageCountDelayed()
    {
        if (this == null)
        {
            return;
        }

        // Skipped only when a GUIManager exists and its army panel is inactive; with no
        // GUIManager, the refresh is still queued.
        if (GUIManager.instance && !GUIManager.instance.armyPanel.activeSelf)
        {
            return;
        }

        mRefreshPageCount = true;

    }

    public void RefreshPageCount()
    {
    }

    /// <summary>
    /// Walks the units from last to first. Each unit with a BattleDeckPosition gets a card in that
    /// slot. If the slot does not exist or is already taken, UpdateBattleDeck is called with null
    /// for that unit and position, and the unit is not shown in a slot. So when two units claim
    /// slot 2, the one later in the list keeps it.
    /// </summary>
    void InitBattleDeck()
    {
        if (selectionSlots == null)
        {
            return;
        }

        // Deck cards get the grid as their originalParent, or null when no grid is assigned.
        var transParent = !pageGrid ? null : pageGrid.transform;

        if (selectionSlots != null)
        {
            selectionSlots.ClearAllSlots();
        }

        for (var i = PlayerUnitsManager._playerunits.Count - 1; i >= 0; i--)
        {
            if (PlayerUnitsManager._playerunits[i] == null || PlayerUnitsManager._playerunits[i].BattleDeckPosition == -1)
            {
                continue;
            }

            var slotPos = PlayerUnitsManager._playerunits[i].BattleDeckPosition;

            var slot = selectionSlots.GetSlotAt(slotPos);
            if (slot == null)
            {
                PlayerUnitsManager.UpdateBattleDeck(null, PlayerUnitsManager._playerunits[i], slotPos);
                continue;
            }

            if (!string.IsNullOrEmpty(slot.cardID))
            {
                PlayerUnitsManager.UpdateBattleDeck(null, PlayerUnitsManager._playerunits[i], slotPos);
                continue;
            }

            var card = Instantiate(cardPrefab) as GameObject;
            var cardTransform = card.transform;
            cardTransform.SetParent(slot.transform, false);
            card.name = "9999";

            var dragItem = card.GetComponent<CardDragItem>();
            if (dragItem)
            {
                dragItem.Init(PlayerUnitsManager._playerunits[i].Id);
                dragItem.cardSlot = slot;
                dragItem.originalParent = transParent;
                if (string.IsNullOrEmpty(slot.cardID))
                {
                    slot.SetSlot(dragItem, true);
                }
            }
        }
    }

    public void ApplyBattleDeck()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    public void OnInfoShown(bool visible)
    {
        if (this == null || this.gameObject == null || !this.gameObject.activeSelf)
        {
            return;
        }
    }

    public void IsDragging(bool dragging)
    {
        // Writes through the static instance rather than this, so it requires an enabled screen.
        instance.dragging = dragging;
    }

    public int SortCards(Transform a, Transform b)
    {
        // Inactive transforms sort first. Two inactive items compare as equal.
        if (!a.gameObject.activeInHierarchy)
        {
            return b.gameObject.activeInHierarchy ? -1 : 0;
        }

        if (!b.gameObject.activeInHierarchy)
        {
            return 1;
        }

        // Transforms without a CardDragItem sort after those that have one.
        var ca = a.GetComponent<CardDragItem>();
        var cb = b.GetComponent<CardDragItem>();

        if (ca == null || cb == null)
        {
            return ca == null && cb == null ? 0 : (ca == null ? 1 : -1);
        }

        return SortCards(ca.unitID, cb.unitID);
    }

    /// <summary>
    /// Orders cards by page, then by column within the page, then by overall index. With 4 columns
    /// and 8 per page, indices 1 and 4 are both on page 0, but index 4 is in column 0 and so comes
    /// first. An unknown id has index -1, falls on page -1 and sorts ahead of page 0.
    /// </summary>
    public int SortCards(string a, string b)
    {
        var ai = GetCardIndex(a);
        var bi = GetCardIndex(b);

        var ap = GetPageIndex(ai);
        var bp = GetPageIndex(bi);

        if (ap != bp)
        {
            return ap.CompareTo(bp);
        }

        var ac = GetColumnIndex(ai);
        var bc = GetColumnIndex(bi);

        if (ac != bc)
        {
            return ac.CompareTo(bc);
        }

        return ai.CompareTo(bi);
    }

    /// <summary>
    /// Returns the id's position among the cards still in the grid, skipping cards held in
    /// selection slots and the card being dragged. With the list A, B, C and B in a slot, C gets
    /// index 1. It returns -1 when there is no grid or the id is not found.
    /// </summary>
    public int GetCardIndex(string ID)
    {
        if (pageGrid == null)
        {
            return -1;
        }

        var index = 0;
        for (int i = 0; i < allAddedCards.Count; i++)
        {
            var card = allAddedCards[i];
            if (selectionSlots.HasCard(card))
            {
                continue;
            }
            if (CardDragItem.currentDragged && CardDragItem.currentDragged.unitID == card)
            {
                continue;
            }
            if (allAddedCards[i] == ID)
            {
                return index;
            }
            index++;
        }


        return -1;
    }

    public int GetPageIndex(int itemIndex)
    {
        // Uses float division before flooring so that negative indices round down: with 8 per
        // page, index 8 gives page 1 and index -1 gives page -1.
        return Mathf.FloorToInt(itemIndex / (float)maxPerPage);
    }

    public int GetColumnIndex(int itemIndex)
    {
        // 999 is returned when there are no cells per page, which places such cards after any real
        // column.
        if (maxPerPage == 0)
        {
            return 999;
        }
        var pageIndex = GetPageIndex(itemIndex);
        var localIndex = itemIndex - pageIndex * maxPerPage;
        // With 4 columns and 8 per page, index 13 is on page 1 at local position 5, which is
        // column 1.
        var column = Mathf.FloorToInt(localIndex % columns);
        return column;
    }
}
