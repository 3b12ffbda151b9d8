/*
 * Acts as a single-item UI slot that accepts items dropped by a DragHandler, using the static item
 * and start parent that DragHandler records when a drag begins. An empty slot simply adopts the
 * dragged item. An occupied slot sends its current item back to the dragged item's start parent
 * and takes the dragged item. When SelectionSlot components are present, their slot data is
 * updated to match the new layout.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class DragDropContain : MonoBehaviour, IDropHandler
{
    
    public event Action Drop;

    /// <summary>
    /// The slot's content is its first child, or null when it has no children.
    /// </summary>
    public GameObject item
    {
        get
        {
            if (transform.childCount > 0)
            {
                return transform.GetChild(0).gameObject; 
            }
            return null;
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        SelectionSlot rotateDownTo = GetComponent<SelectionSlot>();
        // In the empty case, SelectionSlot data is set only if both this object and the dragged
        // item carry the needed components; the item is reparented either way.
        if (!item)
        {
            if (DragHandler.itemBeingDragged != null)
            {
                if (rotateDownTo)
                {
                    DragItem dragItem = DragHandler.itemBeingDragged.GetComponent<DragItem>();
                    if (dragItem)
                    {
                        rotateDownTo.SetSlot(dragItem);
                    }
                }
                DragHandler.itemBeingDragged.transform.SetParent(transform);
            }
        }
        else
        {
            // When the item came from another SelectionSlot, both slots swap their data.
            // Otherwise, only this slot takes the dragged item.
            if (DragHandler.startParent != null)
            {
                SelectionSlot startSlot = DragHandler.startParent.GetComponent<SelectionSlot>();
                if (startSlot != null)
                {
                    if (rotateDownTo && DragHandler.itemBeingDragged != null)
                    {
                        DragItem dragItem = DragHandler.itemBeingDragged.GetComponent<DragItem>();
                        if (dragItem)
                        {
                            rotateDownTo.SwitchSlot(dragItem);
                        }
                    }
                    if (item != null)
                    {
                        DragItem gameItem = item.GetComponent<DragItem>();
                        if (gameItem)
                        {
                            startSlot.SwitchSlot(gameItem);
                        }
                    }
                }
                else//troca o item para a posição diferente
                {
                    if (DragHandler.itemBeingDragged != null)
                    {
                        DragItem dragItem = DragHandler.itemBeingDragged.GetComponent<DragItem>();
                        if (dragItem && rotateDownTo)
                        {
                            rotateDownTo.SetSlot(dragItem);
                        }
                    }
                }
            }
            // The displaced child is moved to the drag's start parent before the dragged item is
            // placed here.
            if (item != null && DragHandler.itemBeingDragged != null)
            {
                item.transform.SetParent(DragHandler.startParent, false);
            }

            if (DragHandler.itemBeingDragged != null)
            {
                DragHandler.itemBeingDragged.transform.SetParent(transform, false);
            }
        }
    }
}
