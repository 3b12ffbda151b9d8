/*
 * Makes a UI item draggable, but hands mostly horizontal gestures to the enclosing ScrollRect
 * instead. A real item drag stores the item and its start parent in statics and stops the item
 * blocking raycasts, so drop targets underneath receive OnDrop. The item then moves under
 * DragDropRoot. On end, if no drop target has reparented it, the item returns to its start parent
 * and position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public static GameObject itemBeingDragged;
    public static RectTransform startParent;
    public bool EnableDrag = true;
    private bool isScrolling = false;
    private bool isDraggingItem = false;

    public bool dragOnSurfaces = true;
    public Vector3 dragOffset = Vector3.zero;
    private RectTransform m_DraggingPlane;
    private RectTransform m_Transform;

    public Vector3 startPosition = Vector3.zero;
    public AudioClip DropSound;

    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 delta = eventData.delta;
        // The direction is decided once, from the first delta: (8, 3) starts a scroll, while (3,
        // 8) starts an item drag.
        if (Mathf.Abs(delta.x) > Mathf.Abs(eventData.delta.y))
        {
            ScrollRect scrollRect = GetComponentInParent<ScrollRect>();

            if (scrollRect != null)
            {
                isScrolling = true;
                scrollRect.OnBeginDrag(eventData);
                return;
            }
        }

        if (dragOnSurfaces)
        {
            m_DraggingPlane = transform as RectTransform;
        }
        else
        {
            m_DraggingPlane = ((RectTransform)DragDropRoot.instance.transform);
        }

        // Item drags are refused while a card drag is active; this requires a CanvasGroup on the
        // same object.
        if (EnableDrag && !CardSelectionDragDrop.isDragging)
        {
            Debug.Log(eventData.scrollDelta);
            itemBeingDragged = gameObject;
            isDraggingItem = true;
            m_Transform = transform as RectTransform;
            startPosition = m_Transform.position;
            startParent = m_Transform.parent as RectTransform;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            // Moved under DragDropRoot with worldPositionStays false, so SetDraggedPosition then
            // places it at the pointer.
            m_Transform.SetParent(DragDropRoot.instance.transform, false);
            SetDraggedPosition(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Once a gesture starts as a scroll, every later event in it is forwarded to the
        // ScrollRect.
        if (isScrolling)
        {
            ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
            scrollRect.OnDrag(eventData);
            return;
        }
        if (EnableDrag && isDraggingItem)
        {
            SetDraggedPosition(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(isScrolling)
        {
			// A parent SquadSelectionDrag that is active and enabled gets the end event; otherwise
			// the ScrollRect does.
			SquadSelectionDrag drag = GetComponentInParent<SquadSelectionDrag>();
			if (drag != null && drag.isActiveAndEnabled)
			{
				drag.OnEndDrag( eventData ); 
			}
			else
			{
				
				ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
				if (scrollRect != null)
				{
					scrollRect.OnEndDrag(eventData);
				}
			}

            isScrolling = false;
            return;
        }

        if (isDraggingItem)
        {
            isDraggingItem = false;
            itemBeingDragged = null;
            GetComponent<CanvasGroup>().blocksRaycasts = true;

            // Drop targets reparent the item elsewhere, so only an item still under its start
            // parent or the root is snapped back.
            if (m_Transform.parent == startParent || m_Transform.parent == DragDropRoot.instance.transform)
            {
                m_Transform.SetParent(startParent, false);
                m_Transform.position = startPosition;
            }          
        }
        // Plays after any end drag that was not a scroll.
        if(DropSound)
        {
            AudioManager.instance.PlayOneShot(DropSound);
        }
    }

    /// <summary>
    /// Sets the item to the pointer's world point on the plane, then adds dragOffset in local space
    /// and copies the plane's rotation.
    /// </summary>
    private void SetDraggedPosition(PointerEventData data)
    {
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        Vector3 globalMousePos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            m_Transform.position = globalMousePos;
            m_Transform.localPosition += dragOffset;
            m_Transform.rotation = m_DraggingPlane.rotation;
        }
    }
}
