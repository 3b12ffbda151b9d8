/*
 * Gives visual feedback while a card button is dragged. The dragged card, read from a static on
 * CardSelectionDragDrop, grows toward 1.3 and the others shrink toward 0.7; when nothing is
 * dragged, all of them ease back to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class SpawnUserFeedback : MonoBehaviour {

    public List<CardSelectionButton> CardButtons;
    private Vector3 smallScale, bigScale;

    // Use this for initialization
    void Start () {
        smallScale = new Vector3(.7f,.7f,.7f);
        bigScale = new Vector3(1.3f, 1.3f, 1.3f);
    }

    void OnEnable()
    {
        // Clears any drag left over from before and snaps every button back to normal size.
        CardSelectionDragDrop._draggedCardSelectionButton = null;
        foreach (CardSelectionButton cB in CardButtons)
        {
            cB.transform.localScale = Vector3.one;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (CardSelectionDragDrop._draggedCardSelectionButton)
        {
            foreach (CardSelectionButton cB in CardButtons)
            {
                if (cB != CardSelectionDragDrop._draggedCardSelectionButton)
                {
                    // Each frame covers 10% of the remaining gap, so the speed depends on frame
                    // rate. Going from 1.0 toward 0.7, the first frame gives 0.97 and the next
                    // 0.943.
                    cB.transform.localScale = Vector3.Lerp(cB.transform.localScale, smallScale, .1f);
                }
                else
                {
                    cB.transform.localScale = Vector3.Lerp(cB.transform.localScale, bigScale, .1f);
                }
            }
        }
        else
        {
            foreach (CardSelectionButton cB in CardButtons)
            {
                if (cB != CardSelectionDragDrop._draggedCardSelectionButton)
                {
                    cB.transform.localScale = Vector3.Lerp(cB.transform.localScale, Vector3.one, .1f);

                }
            }
        }
    }
}
