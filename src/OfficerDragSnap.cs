/*
 * Runs a horizontal officer-card carousel in a ScrollRect that snaps to one card and keeps the
 * page bullets in step. OnEnable finds the active officer's index and places the content at that
 * card. OnEndDrag picks the nearest or a neighbouring card and starts SnapToPosition. Update
 * restarts a snap whenever the content drifts more than 10 units from the selected card while
 * neither a drag nor a snap is running. The card index and the bullet index run in opposite
 * directions, so index n lights bullets[Count - 1 - n].
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public partial class OfficerDragSnap : MonoBehaviour, IEndDragHandler, IDragHandler
{
    [Header("Officer Panel")]
    public OfficerMenuPanel OfficerPanel;

    [Header("ScrollRestrictions")]
    public ScrollRect MenuScrollRect;
    bool _firstScroll = false;
    float _staticContentWidth;
    float _allowedContenRightPosition;
    float _allowedContentLeftPosition;
    public float SideOffset = 110f;
    public RectTransform DynamicContentDivider;

    bool isRunningCR = false;
    bool isDragging = false;


    public List<OfficerPanelBullet> bullets = new List<OfficerPanelBullet>();

    int _currentlySelectedOfficerIndex;

    /// <summary>
    /// Because this field is static, all instances share it. OnEndDrag stops whatever routine it
    /// holds before starting a new one.
    /// </summary>
    public static Coroutine SnapRoutine;
    private Vector3 dragStartPosition;

    void OnEnable()
    {
        isRunningCR = false;
        _currentlySelectedOfficerIndex = 0;
        for (int i = 0; i < OfficerPanel.OfficerList.Count; i++)
        {
            if (OfficerPanel.OfficerList[i].OfficerType == ProfileManager.PlayersActiveOfficer)
            {
                // The index is reversed. With 3 bullets, the officer at list position 0 gets index
                // 2. There is no break, so the last match wins.
                _currentlySelectedOfficerIndex = bullets.Count - i - 1;


            }
        }
        RefreshBullets(-1, _currentlySelectedOfficerIndex);
        int simCount = GetComponent<RectTransform>().childCount;
        float singleCardWidth = DynamicContentDivider.sizeDelta.x / simCount;
        // The content x is half the divider width minus the distance from the right edge to the
        // card's centre. With a width of 900 and 3 children, cards are 300 wide, and index 2 gives
        // 450 - (300 - 150) = 300. OnEndDrag and Update use the same formula.
        MenuScrollRect.content.localPosition = new Vector2((DynamicContentDivider.sizeDelta.x / 2) - ((singleCardWidth * (simCount - _currentlySelectedOfficerIndex)) - (singleCardWidth / 2)), MenuScrollRect.content.anchoredPosition.y);
    }


    public void OnEndDrag(PointerEventData data)
    {
        isDragging = false;
        float dragStart = data.pressPosition.x;
        float dragEnd = data.position.x;
        int simCount = GetComponent<RectTransform>().childCount;
        float singleCardWidth = DynamicContentDivider.sizeDelta.x / simCount;
        // This finds the card under the current x. With a width of 900, 3 cards and x 300:
        // floor((300 + 450) / 300) = 2.
        int targetIndex = Mathf.FloorToInt((MenuScrollRect.content.anchoredPosition.x + DynamicContentDivider.sizeDelta.x / 2) / singleCardWidth);
        float dif = Mathf.Abs(Mathf.Abs(dragStart) - Mathf.Abs(dragEnd));
        // A horizontal drag of at least 40 pixels moves one card beyond the nearest one. Dragging
        // toward smaller screen x lowers the index and dragging toward larger x raises it. Shorter
        // drags just settle on the nearest card.
        if (dif >= 40)
        {
            if ((Mathf.Abs(dragStart) - Mathf.Abs(dragEnd)) > 0)
            {
                targetIndex -= 1;
            }
            else if ((Mathf.Abs(dragStart) - Mathf.Abs(dragEnd)) < 0)
            {
                targetIndex += 1;
            }
        }
        targetIndex = Mathf.Clamp(targetIndex, 0, bullets.Count - 1);
        Debug.Log(dif);
        Vector3 targetPosition = new Vector2((DynamicContentDivider.sizeDelta.x / 2) - ((singleCardWidth * (simCount - targetIndex)) - (singleCardWidth / 2)), MenuScrollRect.content.anchoredPosition.y);
        if (SnapRoutine != null)
        {
            // Stopping a snap mid-move would leave isRunningCR true. Clearing it here keeps the
            // flag in step until the new routine sets it again.
            isRunningCR = false;
            StopCoroutine(SnapRoutine);
        }
        SnapRoutine = StartCoroutine(SnapToPosition(targetPosition));
        RefreshBullets(_currentlySelectedOfficerIndex, targetIndex);
    }

    public void RefreshBullets(int prevIndex, int currIndex)
    {
        // A prevIndex of -1, as passed by OnEnable, maps to Count, which the clamp turns into the
        // last bullet. That bullet is deselected before the current one is lit.
        if (prevIndex != currIndex)
        {
            bullets[Mathf.Clamp(bullets.Count - 1 - prevIndex, 0, bullets.Count - 1)].Select(false);
            bullets[Mathf.Clamp(bullets.Count - 1 - currIndex, 0, bullets.Count - 1)].Select(true);
            _currentlySelectedOfficerIndex = currIndex;
        }
    }

    public void OnDrag(PointerEventData data)
    {
        isDragging = true;
        dragStartPosition = Input.mousePosition;

    }

    public IEnumerator SnapToPosition(Vector3 targetPos)
    {

        isRunningCR = true;

        if (MenuScrollRect)
        {

            // Each frame moves 20 × distance × deltaTime, so the motion eases out. At 60 fps it
            // covers a third of the remaining gap per frame. Once within 10 units, the loop ends
            // and the position is set exactly.
            while (Vector3.Distance(MenuScrollRect.content.localPosition, targetPos) > 10f)
            {
                var step = Vector3.Distance(MenuScrollRect.content.localPosition, targetPos) * 20 * Time.deltaTime;
                MenuScrollRect.content.localPosition = Vector3.MoveTowards(MenuScrollRect.content.localPosition, targetPos, step);
                yield return null;
            }

            isRunningCR = false;
            MenuScrollRect.content.localPosition = targetPos;

        }

    }

    public void RestrictContentPosition(Vector2 changedPosition)
    {

        // The limits are computed lazily, once, on the first scroll event.
        if (!_firstScroll)
        {
            _firstScroll = true;
            UpdateAllowedPositions();
        }

        // The left limit is the larger x and the right limit the smaller, so these two checks
        // clamp anchored x between them.
        if (MenuScrollRect.content.anchoredPosition.x > _allowedContentLeftPosition)
        {

            MenuScrollRect.content.anchoredPosition = new Vector2(_allowedContentLeftPosition, MenuScrollRect.content.anchoredPosition.y);
        }

        if (MenuScrollRect.content.anchoredPosition.x < _allowedContenRightPosition)
        {

            MenuScrollRect.content.anchoredPosition = new Vector2(_allowedContenRightPosition, MenuScrollRect.content.anchoredPosition.y);
        }

    }

    public void UpdateAllowedPositions()
    {

        int childCount = DynamicContentDivider.childCount;
        // Each limit is the divider's world x plus or minus half its width, pulled inward by
        // SideOffset.
        _allowedContentLeftPosition = DynamicContentDivider.position.x + (DynamicContentDivider.sizeDelta.x / 2f) - SideOffset;
        _allowedContenRightPosition = DynamicContentDivider.position.x - (DynamicContentDivider.sizeDelta.x / 2f) + SideOffset;
    }

    public void Update()
    {
        int simCount = GetComponent<RectTransform>().childCount;
        float singleCardWidth = DynamicContentDivider.sizeDelta.x / simCount;
        Vector3 targetPosition = new Vector2((DynamicContentDivider.sizeDelta.x / 2) - ((singleCardWidth * (simCount - _currentlySelectedOfficerIndex)) - (singleCardWidth / 2)), MenuScrollRect.content.anchoredPosition.y);
        // A new snap starts only when no snap coroutine is running, no drag is in progress and the
        // content is more than 10 units off target. The isDragging flag changes only in OnDrag and
        // OnEndDrag.
        if (!isRunningCR && (Vector3.Distance(MenuScrollRect.content.localPosition, targetPosition) > 10f && !isDragging))
        {
            SnapRoutine = null;
            SnapRoutine = StartCoroutine(SnapToPosition(targetPosition));
        }
    }


}
