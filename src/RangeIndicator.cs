/*
 * Screen-space indicator that, while shown, follows either a UI widget or a world object and
 * refreshes its bar each frame for an assigned character or squad. It starts hidden, and
 * LateUpdate does nothing until ShowBar clears that state. HideBar sets it again, and IsHidden
 * reports it.
 */
using UnityEngine;

public class RangeIndicator : NGBehaviour
{
    [System.NonSerialized]
    public Transform target;		// Object to track

    [System.NonSerialized]
    public Transform targetWidget;	// Widget to copy the position from

    [System.NonSerialized]
    public Character targetCharacter;	// Character that will update the bar automatically

    [System.NonSerialized]
    public Squad targetSquad;		// Squad that will update the bar automatically

    bool selected;
    bool bHidden = true;
    public Vector3 targetOffset;

    void Start()
    {
        // A character target only updates the bar at start, while a squad target also calls
        // UpdateBarAlpha(true).
        if (targetCharacter)
        {
            UpdateBar();
        }
        else if (targetSquad)
        {
            UpdateBar();

            UpdateBarAlpha(true);
        }
    }

    void LateUpdate()
    {
        if (bHidden) return;

        // A widget takes priority; otherwise the world position plus targetOffset is projected
        // with ToolKit.GetPositionOnScreen and placed at depth 0 in local space.
        if (targetWidget)
        {
            cachedTransform.position = targetWidget.position;
        }
        else if (target)
        {
            Vector3 pos = ToolKit.GetPositionOnScreen(target.position + targetOffset);
            cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0f);
        }
        
        if (targetCharacter)
        {
            UpdateBar();
        }
        else if (targetSquad)
        {
            UpdateBar();
        }
    }

    private void UpdateBarAlpha(bool isSelected)
    {
        
    }

    public void UpdateBar()
    {

    }

    public void ShowBar()
    {
        // Returns early when already shown, so Show runs only on an actual change; HideBar mirrors
        // this for hiding.
        if (!bHidden) return;
        bHidden = false;
        Show(true);
    }

    private void Show(bool status)
    {
    }

    public void HideBar()
    {
        if (bHidden) return;
        bHidden = true;
        Show(false);
    }

    public bool IsHidden()
    {
        return bHidden;
    }

    public void SetColor(Color color)
    {

    }

    public void SetRange(float range)
    {

    }
}
