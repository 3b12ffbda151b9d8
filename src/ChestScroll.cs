/*
 * Turns horizontal drags, clicks and direct calls into carousel moves on the shared
 * ChestVisualObjects singleton, then passes the selected chest type to ChestMenu. Each move stores
 * its scroll coroutine in ChestVisualObjects.CurrentlyRunningCoroutine so a later move can stop it
 * first; for drags, the stop happens in OnBeginDrag. Unity runs a started coroutine up to its
 * first yield before StartCoroutine returns, so the SelectedChestId read straight afterwards
 * includes any change made in that first step. Drag input is ignored while DisablePlayerInput is
 * set or ChestUnlockSequence reports an unlock in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChestScroll : MonoBehaviour,
    IEndDragHandler,
    IBeginDragHandler,
    IDragHandler,
    IPointerClickHandler
{
    public ScrollDragHandler.ChestType m_ChestType;
    private ChestVisualObjects visualObjects;
    public float SnapToTargetTime = 1f;

    private Vector2 _gridCellSize = Vector2.zero;
    private Vector2 _dragWidthLimits = Vector2.zero;

    private Vector3 _startDragPosition = Vector3.zero;
    private Vector3 _lastDragPosition = Vector3.zero;
    private Vector3 _finalDragDirection = Vector3.zero;
    private Vector3 _currentDragPosition = Vector3.zero;
    
    private int _gridElementsCount;
    private float _contentElementWidth;

    private bool _hasBeenInitialized = false;
    private bool _hasDisabledPlayerInput = false;

    private bool _dragging;

    private ChestMenu _menu;
    private readonly List<float> _values;
    private List<float> _contentPositionValues;

    public ChestScroll()
    {
        // Counts the values of the ChestType enum.
        _gridElementsCount = System.Enum.GetValues(typeof(ScrollDragHandler.ChestType)).Length;
        _values = new List<float> { 20, -680, -1380 };
        _contentPositionValues = new List<float>();
    }

    // ####### PROPERTIES #######

    private ChestMenu Menu
    {
        // Looks up the menu through ChestMenu.Instance on first use; Start later replaces it with
        // the ChestMenu on the GUIManager chest panel. Unity's overloaded null check also treats a
        // destroyed menu as null, which triggers a fresh lookup.
        get
        {
            if (_menu == null)
            {
                _menu = ChestMenu.Instance.GetComponent<ChestMenu>();
            }
            return _menu;
        }
        set { _menu = value; }
    }

    private void OnDisable()
    {
        _hasBeenInitialized = false;
    }

    /// <summary>
    /// While this is true, the drag handlers, ScrollLeft, ScrollRight and Scroll return early;
    /// OnPointerClick and the tutorial methods do not read it.
    /// </summary>
    internal void DisablePlayerInput(bool state)
    {
        this._hasDisabledPlayerInput = state;
    }

    /// <summary>
    /// Starts a right scroll with no input lock, bound check or stop of a running coroutine. It
    /// also flags the chest as shown when a tutorial is active and the flag is not yet set.
    /// </summary>
    internal void TutorialScrollToTheRight()
    {
        ChestVisualObjects.instance.CurrentlyRunningCoroutine = StartCoroutine(ChestVisualObjects.instance.ScrollRight());

        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && !TutorialManager.Instance.ChestShownToPlayer)
        {
            TutorialManager.Instance.ChestShownToPlayer = true;
        }
        m_ChestType = (ScrollDragHandler.ChestType) ChestVisualObjects.instance.SelectedChestId;
        Menu.RefreshOnDrag(m_ChestType);
    }

    /// <summary>
    /// Selects PREMIUM for the menu only during a tutorial. No scroll coroutine is started, so the
    /// carousel itself does not move.
    /// </summary>
    internal void TutorialShowEliteChest()
    {
        if (TutorialManager.Instance == null)
        {
            return;
        }

        if (TutorialManager.Instance.IsInTutorial())
        {
            TutorialManager.Instance.ChestShownToPlayer = true;
            m_ChestType = ScrollDragHandler.ChestType.PREMIUM;

            Menu.RefreshOnDrag(m_ChestType);
        }
    }

    // ####### MONOBEHAVIOUR METHODS #######

    private void Start()
    {
        Menu = GUIManager.instance.chestPanel.GetComponent<ChestMenu>();

        visualObjects = ChestVisualObjects.instance;

        _hasBeenInitialized = true;
    }
    
    // ####### EVENT SYSTEM INTERFACE IMPLEMENTATIONS #######

    public void OnBeginDrag(PointerEventData data)
    {
        if (_hasDisabledPlayerInput) { return; }

        if (ChestUnlockSequence.Instance.IsUnlocking) { return; }

        _dragging = true;
        // Screen position where the drag began; OnEndDrag compares it with the drop point.
        _startDragPosition = data.position;

        // If we interrupt the snap to target, we don't want the latter pos to be the next one
        if(visualObjects.CurrentlyRunningCoroutine != null)
        {
            StopCoroutine(ChestVisualObjects.instance.CurrentlyRunningCoroutine);
            visualObjects.CurrentlyRunningCoroutine = null;
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (_hasDisabledPlayerInput) { return; }

        if (ChestUnlockSequence.Instance.IsUnlocking) { return; }

        _currentDragPosition = data.position;
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (_hasDisabledPlayerInput) { return; }

        if (ChestUnlockSequence.Instance.IsUnlocking) { return; }

        _lastDragPosition = data.position;
        // Only the sign of x matters, so drag length is ignored and any drag moves at most one
        // chest. For example, start (500,300) and end (420,310) give a negative x, so the carousel
        // scrolls right. With zero horizontal movement, x is 0 and the else branch scrolls left.
        _finalDragDirection = (_lastDragPosition - _startDragPosition).normalized;

        // Cleared before the chest change so OnPointerClick no longer sees a drag in progress.
        _dragging = false;

        if (_finalDragDirection.x < 0)
        {
            // A drag advances only while the id is below Count - 3, which is tighter than
            // ScrollRight's Count - 1. With 5 chests, a drag moves on only from ids 0 and 1.
            if (visualObjects.SelectedChestId < ChestVisualObjects.instance.Chests.Count - 3)
            {
                visualObjects.CurrentlyRunningCoroutine = StartCoroutine(ChestVisualObjects.instance.ScrollRight());
                m_ChestType = (ScrollDragHandler.ChestType) visualObjects.SelectedChestId;
                Menu.RefreshOnDrag(m_ChestType);
            }
        }
        else
        {
            if (visualObjects.SelectedChestId > 0)
            {
                visualObjects.CurrentlyRunningCoroutine = StartCoroutine(ChestVisualObjects.instance.ScrollLeft());
                m_ChestType = (ScrollDragHandler.ChestType) visualObjects.SelectedChestId;
                Menu.RefreshOnDrag(m_ChestType);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Menu == null)
        {
            return;
        }

        // Tapping never starts an unlock during a tutorial.
        if(TutorialManager.Instance.IsInTutorial())
        {
            return;
        }

        if (ChestUnlockSequence.Instance.IsUnlocking) { return; }

        // Unlocking needs no active drag and the menu's consent. The sequence component is looked
        // up on the menu's own GameObject.
        if (!_dragging && Menu.CanUnlockThisChest())
        {
            ChestUnlockSequence events = Menu.GetComponent<ChestUnlockSequence>();
            if (events == null) { return; }
                events.OnChestUnlockStartClicked();
        }
    }

    // ####### UTILITIES #######

    public void ScrollLeft()
    {
        if (_hasDisabledPlayerInput) { return; }

        if(Menu == null) { return; }

        if(ChestVisualObjects.instance == null || ChestVisualObjects.instance.Chests == null) { return; }

        // Id 0 is the leftmost chest, so no scroll happens there.
        if (ChestVisualObjects.instance.SelectedChestId > 0)
        {
            if (ChestVisualObjects.instance.CurrentlyRunningCoroutine != null)
            {
                StopCoroutine(ChestVisualObjects.instance.CurrentlyRunningCoroutine);
                ChestVisualObjects.instance.CurrentlyRunningCoroutine = null;
            }
                
            ChestVisualObjects.instance.CurrentlyRunningCoroutine = StartCoroutine(ChestVisualObjects.instance.ScrollLeft());
            m_ChestType = (ScrollDragHandler.ChestType) ChestVisualObjects.instance.SelectedChestId;
            Menu.RefreshOnDrag(m_ChestType);
        }
    }

    public void ScrollRight()
    {
        if (_hasDisabledPlayerInput) { return; }

        if (Menu == null) { return; }

        if (ChestVisualObjects.instance == null || ChestVisualObjects.instance.Chests == null || ChestVisualObjects.instance.Chests.Count == 0) { return; }

        // The last valid id is Count - 1. With 3 chests, the button stops at id 2.
        if (ChestVisualObjects.instance.SelectedChestId < ChestVisualObjects.instance.Chests.Count - 1)
        {
            if (ChestVisualObjects.instance.CurrentlyRunningCoroutine != null)
            {
                StopCoroutine(ChestVisualObjects.instance.CurrentlyRunningCoroutine);
                ChestVisualObjects.instance.CurrentlyRunningCoroutine = null;
            }
                
            ChestVisualObjects.instance.CurrentlyRunningCoroutine = StartCoroutine(ChestVisualObjects.instance.ScrollRight());
            m_ChestType = (ScrollDragHandler.ChestType) ChestVisualObjects.instance.SelectedChestId;
            Menu.RefreshOnDrag(m_ChestType);
        }
    }

    public void Scroll(int chestId)
    {
        if (_hasDisabledPlayerInput) { return; }

        // The target id must be below Chests.Count.
        if (chestId < ChestVisualObjects.instance.Chests.Count)
        {
            // ScrollRight starts with the id one below the target. Writing chestId afterwards
            // fixes the final selection whatever the coroutine's first step did. For example,
            // chestId 2 starts the coroutine at id 1 and then sets 2.
            ChestVisualObjects.instance.SelectedChestId = chestId - 1;
            // Any running animation is stopped first, as in ScrollLeft and ScrollRight.
            if (ChestVisualObjects.instance.CurrentlyRunningCoroutine != null)
            {
                StopCoroutine(ChestVisualObjects.instance.CurrentlyRunningCoroutine);
                ChestVisualObjects.instance.CurrentlyRunningCoroutine = null;
            }
            ChestVisualObjects.instance.CurrentlyRunningCoroutine = StartCoroutine(ChestVisualObjects.instance.ScrollRight());
            ChestVisualObjects.instance.SelectedChestId = chestId;

            // The menu refresh uses the target id that was just forced, not a value read back from
            // the coroutine.
            m_ChestType = (ScrollDragHandler.ChestType) ChestVisualObjects.instance.SelectedChestId;
            Menu.RefreshOnDrag(m_ChestType);
        }
    }
}
