/*
 * Holds the static root that dragged UI items are parented to; instance is only assigned in Start.
 * ClearAll destroys its children and resets both drag flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragDropRoot : MonoBehaviour
{

    public static DragDropRoot instance;

    private void Start()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ClearAll()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            Destroy(child);
        }
        DragHandler.itemBeingDragged = null;
        CardSelectionDragDrop.isDragging = false;
    }
}
