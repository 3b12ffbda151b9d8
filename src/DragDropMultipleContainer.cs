/*
 * Acts as a drop target that accepts any number of items. It clears the source SelectionSlot, then
 * reparents the dragged item under ActualParent, or under itself when ActualParent is unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragDropMultipleContainer : MonoBehaviour, IDropHandler
{

    /// <summary>
    /// Optional reparenting target; when null, items go directly under this object.
    /// </summary>
    public Transform ActualParent;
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
        if (DragHandler.itemBeingDragged == null)
            return;

        if (DragHandler.startParent == null)
            return;

        SelectionSlot startSlot = DragHandler.startParent.GetComponent<SelectionSlot>();

        if (startSlot != null)
        {
            startSlot.RemoveFromSlot();
        }

        if (ActualParent == null)
        {
            DragHandler.itemBeingDragged.transform.SetParent(transform);
        }
        else
        {
            DragHandler.itemBeingDragged.transform.SetParent(ActualParent);
        }
    }
}
