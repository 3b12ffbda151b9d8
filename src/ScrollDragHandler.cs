/*
 * Drives a horizontal chest carousel. While dragging, it clamps the content inside limits taken
 * from the grid layout. On release, it eases the content one cell in the drag direction, and
 * m_ChestType holds the index of the shown cell. Limits and cell positions are computed on the
 * first drag, button scroll or tutorial scroll, and again after the object is re-enabled. Each
 * change of the shown cell is reported to the parent ChestMenu through RefreshOnDrag, so Start
 * must have run before any scroll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class ScrollDragHandler : MonoBehaviour, IEndDragHandler, IBeginDragHandler, IDragHandler
{
	/// <summary>
	/// Index of the cell currently shown; its numeric value is used directly as an index into
	/// _contentPositionValues.
	/// </summary>
	public ScrollDragHandler.ChestType m_ChestType;

	public ScrollRect ScrollView;

	/// <summary>
	/// Duration in seconds of the eased snap; with zero the snap loop never runs and the content
	/// stays where it was released, although the selection still changes.
	/// </summary>
	public float SnapToTargetTime;

	private ChestMenu Menu;

	private RectTransform _cachedContentRectTransform;

	private Vector2 _gridCellSize;

	/// <summary>
	/// x is the largest and y the smallest content x position allowed while dragging, both filled
	/// by InitializeDragRestrictions.
	/// </summary>
	private Vector2 _dragWidthLimits;

	private int _gridElementsCount;

	private float _contentElementWidth;

	private bool _hasBeenInitialized;

	private bool _hasDisabledPlayerInput;

	private readonly List<float> _values;

	/// <summary>
	/// Offset of each cell from the start of the content, one entry per grid child; the content x
	/// that shows cell i is the negative of entry i.
	/// </summary>
	private List<float> _contentPositionValues;

	private Coroutine _currentlyRunningCoroutine;
	private Vector3 _startDragPosition, _lastDragPosition, _finalDragDirection, _currentDragPosition;

	public ScrollDragHandler()
	{
		this.SnapToTargetTime = 1f;
		this._gridCellSize = Vector2.zero;
		this._dragWidthLimits = Vector2.zero;
		this._startDragPosition = Vector3.zero;
		this._lastDragPosition = Vector3.zero;
		this._finalDragDirection = Vector3.zero;
		this._currentDragPosition = Vector3.zero;
		// Starts as the number of ChestType values; InitializeDragRestrictions overwrites it with
		// the grid's child count.
		this._gridElementsCount = Enum.GetValues(typeof(ScrollDragHandler.ChestType)).Length;
		this._values = new List<float> { 20f, -680f, -1380f };
		this._contentPositionValues = new List<float>();
	}

	private void OnDisable()
	{
		_hasBeenInitialized = false;
	}

	private void Awake()
	{
		// Without a content transform nothing can be moved, so the component disables itself and
		// stops receiving drag events.
		if (this.ScrollView.content == null)
		{
			base.enabled = false;
			return;
		}
		this._cachedContentRectTransform = this.ScrollView.content;
	}

	private void Start()
	{
		this.Menu = base.GetComponentInParent<ChestMenu>();
	}

	public void OnBeginDrag(PointerEventData data)
	{
		if (this._hasDisabledPlayerInput)
		{
			return;
		}
		if (!this._hasBeenInitialized)
		{
			this.InitializeDragRestrictions();
		}
		// Recorded so OnEndDrag can take the drag direction from the start and end positions.
		this._startDragPosition = this._cachedContentRectTransform.localPosition;

		// Stopping a snap still in progress keeps it from fighting the new drag.
		if (this._currentlyRunningCoroutine != null)
		{
			base.StopCoroutine(this._currentlyRunningCoroutine);
			this._currentlyRunningCoroutine = null;
		}
	}

	public void OnDrag(PointerEventData data)
	{
		if (this._hasDisabledPlayerInput)
		{
			return;
		}
		// Pulls the content back inside _dragWidthLimits, so the first and last cells cannot be
		// dragged far past the edge.
		this._currentDragPosition = this._cachedContentRectTransform.localPosition;
		if (this._currentDragPosition.x < this._dragWidthLimits.y)
		{
			this._cachedContentRectTransform.localPosition = new Vector3(this._dragWidthLimits.y, this._currentDragPosition.y, this._currentDragPosition.z);
		}
		if (this._currentDragPosition.x > this._dragWidthLimits.x)
		{
			this._cachedContentRectTransform.localPosition = new Vector3(this._dragWidthLimits.x, this._currentDragPosition.y, this._currentDragPosition.z);
		}
	}

	public void OnEndDrag(PointerEventData data)
	{
		if (this._hasDisabledPlayerInput)
		{
			return;
		}
		this._lastDragPosition = this._cachedContentRectTransform.localPosition;
		// Only the sign of x is used later: a right drag (positive x) selects the previous cell
		// and a left drag the next one, however short the drag.
		this._finalDragDirection = (this._lastDragPosition - this._startDragPosition).normalized;
		this._currentlyRunningCoroutine = base.StartCoroutine(this.SnapToClosestGridContent());
	}

	private void InitializeDragRestrictions()
	{
        var gridLayout = this.ScrollView.content.GetComponent<GridLayoutGroup>();
		if (gridLayout == null)
		{
			base.enabled = false;
			return;
		}
		this._gridCellSize = gridLayout.cellSize;
        var rectTransform = gridLayout.transform as RectTransform;
		if (rectTransform == null)
		{
			base.enabled = false;
			return;
		}
		// From here on the number of grid children, not the number of ChestType values, bounds the
		// selection.
		this._gridElementsCount = rectTransform.childCount;
		this._contentElementWidth = this._gridCellSize.x;
		// Example: cell width 700 and 3 children give a total of 2100 and a half-cell of 350, so x
		// may range from 350 down to -1750, half a cell beyond the end cells at 0 and -1400.
		float contentWidth = (float)this._gridElementsCount * this._contentElementWidth;
		float halfCellWidth = this._gridCellSize.x / 2f;
		float lastCellLimit = contentWidth - halfCellWidth;
		this._dragWidthLimits = new Vector2(halfCellWidth, -lastCellLimit);
		this._contentPositionValues.Clear();
		for (int i = 0; i < this._gridElementsCount; i++)
		{
			this._contentPositionValues.Add(this._contentElementWidth * (float)i);
		}
		this._hasBeenInitialized = true;
	}

	private IEnumerator SnapToClosestGridContent()
	{
		float progress = 0f;
		float elapsed = 0f;
		// The target is chosen once, and the selection and menu are updated once, before any
		// movement starts.
		Vector3 target = this.FindClosestGridElement();
		while (elapsed < this.SnapToTargetTime)
		{
			// progress tracks elapsed / SnapToTargetTime and Lerp clamps it at 1, so the last
			// frame lands exactly on the target.
			progress += Time.deltaTime / this.SnapToTargetTime;
			elapsed += Time.deltaTime;
			this._cachedContentRectTransform.localPosition = Vector3.Lerp(this._lastDragPosition, target, progress);
			yield return new WaitForEndOfFrame();
		}
		this._currentlyRunningCoroutine = null;
	}

	private Vector3 FindClosestGridElement()
	{
		var result = Vector3.zero;
		// Moves at most one cell from the current selection, clamped to the first and last cell; a
		// zero x direction keeps the current cell.
		int cellIndex = (int)this.m_ChestType;
		if (this._finalDragDirection.x > 0f && cellIndex > 0)
		{
			cellIndex--;
		}
		if (this._finalDragDirection.x < 0f && cellIndex < this._gridElementsCount - 1)
		{
			cellIndex++;
		}
		// Negated because the content moves left to show cells further right; y and z keep the
		// released position.
		result = new Vector3(-this._contentPositionValues[cellIndex], this._lastDragPosition.y, this._lastDragPosition.z);
		this.m_ChestType = (ScrollDragHandler.ChestType)cellIndex;
		this.Menu.RefreshOnDrag(this.m_ChestType);
		return result;
	}

	public void ScrollRight()
	{
		if (this._hasDisabledPlayerInput)
		{
			return;
		}
		if (!this._hasBeenInitialized)
		{
			this.InitializeDragRestrictions();
		}
		// Unlike a drag, button scrolling jumps straight to the next cell without animation, and
		// it does nothing at the last cell.
		if ((int)this.m_ChestType >= this._gridElementsCount - 1)
		{
			return;
		}
		if (this._currentlyRunningCoroutine != null)
		{
			base.StopCoroutine(this._currentlyRunningCoroutine);
			this._currentlyRunningCoroutine = null;
		}
		float y = 0f;
		y = -this._contentPositionValues[(int)this.m_ChestType + 1];
		this.m_ChestType++;
		this._cachedContentRectTransform.localPosition = new Vector3(y, this._cachedContentRectTransform.localPosition.y, this._cachedContentRectTransform.localPosition.z);
		this.Menu.RefreshOnDrag(this.m_ChestType);
	}

	public void ScrollLeft()
	{
		if (this._hasDisabledPlayerInput)
		{
			return;
		}
		if (!this._hasBeenInitialized)
		{
			this.InitializeDragRestrictions();
		}
		// Does nothing at the first cell, since FREE is index 0.
		if (this.m_ChestType <= ScrollDragHandler.ChestType.FREE)
		{
			return;
		}
		if (this._currentlyRunningCoroutine != null)
		{
			base.StopCoroutine(this._currentlyRunningCoroutine);
			this._currentlyRunningCoroutine = null;
		}
		float y = 0f;
		y = -this._contentPositionValues[(int)this.m_ChestType - 1];
		this.m_ChestType--;
		this._cachedContentRectTransform.localPosition = new Vector3(y, this._cachedContentRectTransform.localPosition.y, this._cachedContentRectTransform.localPosition.z);
		this.Menu.RefreshOnDrag(this.m_ChestType);
	}

	internal void SendThrough()
	{
		this.Menu.RefreshOnDrag(this.m_ChestType);
	}

	/// <summary>
	/// Runs even while player input is disabled, and it does not stop a snap already running.
	/// </summary>
	internal void TutorialScrollToTheRight()
	{
		if (!this._hasBeenInitialized)
		{
			this.InitializeDragRestrictions();
		}
		this._currentlyRunningCoroutine = base.StartCoroutine(this.SnapToTheNextElement());
	}

    private IEnumerator SnapToTheNextElement()
    {
        // During the tutorial, before the chest has been shown, it waits one second before moving;
        // the flag is set only after the move completes, so later calls skip the wait.
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && !TutorialManager.Instance.ChestShownToPlayer)
        {
            yield return new WaitForSeconds(1f);
        }
        float progress = 0f;
        float elapsed = 0f;
        // Starts from the current position rather than _lastDragPosition, because no drag led
        // here.
        Vector3 start = this._cachedContentRectTransform.localPosition;
        Vector3 target = this.GetNextElementPositionToTheRight();
        while (elapsed < this.SnapToTargetTime)
        {
            progress += Time.deltaTime / this.SnapToTargetTime;
            elapsed += Time.deltaTime;
            this._cachedContentRectTransform.localPosition = Vector3.Lerp(start, target, progress);
            yield return new WaitForEndOfFrame();
        }
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && !TutorialManager.Instance.ChestShownToPlayer)
        {
            TutorialManager.Instance.ChestShownToPlayer = true;
        }
        this._currentlyRunningCoroutine = null;
    }

    /// <summary>
    /// Advances the selection by one unless it is already at the last cell; in that case the target
    /// is the current cell's own position.
    /// </summary>
    private Vector3 GetNextElementPositionToTheRight()
	{
		var result = Vector3.zero;
		int i = (int)this.m_ChestType;
		if (i < this._gridElementsCount - 1)
		{
			i++;
		}
		result = new Vector3(-this._contentPositionValues[i], this._cachedContentRectTransform.localPosition.y, this._cachedContentRectTransform.localPosition.z);
		this.m_ChestType = (ScrollDragHandler.ChestType)i;
		this.Menu.RefreshOnDrag(this.m_ChestType);
		return result;
	}

	internal void DisablePlayerInput(bool state)
	{
		this._hasDisabledPlayerInput = state;
		// Also turns off horizontal scrolling on the ScrollRect, so the content cannot move under
		// the finger while these handlers ignore input.
		this.ScrollView.horizontal = !state;
	}

	/// <summary>
	/// Values are used as cell indices, so RAID (5) addresses the sixth grid child.
	/// </summary>
	public enum ChestType
	{
		FREE,
		NORMAL,
		PREMIUM,
		DAILY,
		RAID = 5
	}
}
