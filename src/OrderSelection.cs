/*
 * Places the readied order where a tap or mouse release meets the ground. OnTap checks for a
 * readied order and a running match, drops screen points below a configured height, then projects
 * the rest onto the y=0 plane and activates the order there.
 */
using UnityEngine;

public class OrderSelection : MonoBehaviour {
    public static OrderSelection instance;

    public OrderSelection () { }

    void Awake () {
        instance = this;
    }

    void OnDestroy () {
        // Clears only its own reference, so a newer instance survives an older one's destruction.
        if (instance == this) instance = null;
    }

    public void OnTap () {
        if (Orders.OrderFactory.m_preActivatedOrder == null) return;

        if (!MatchManager.instance || !MatchManager.instance.matchStarted || MatchManager.instance.resultSequence) return;

        Vector3 screenPos = Vector3.zero;

        // With neither a touch nor a mouse release, screenPos stays zero, which the default
        // threshold of 325 rejects.
        if (Input.touchCount > 0) {
            screenPos = Input.GetTouch(0).position;
        } else if (Input.GetMouseButtonUp(0)) {
            screenPos = Input.mousePosition;
        }

        if (screenPos.y < GameConfig.GetConfigValue("ui_position_threshold", 325f)) return;

        Vector3 pos = ScreenToWorldPlane(screenPos);
        Orders.OrderFactory.m_preActivatedOrder.Activate(pos);
    }

    internal Vector3 ScreenToWorldPlane (Vector3 pos) {
        Vector3 planePos = Vector3.zero;
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        Ray ray = Camera.main.ScreenPointToRay(pos);
        float distance;
        // A ray parallel to or pointing away from the plane misses, returning the world origin.
        if (plane.Raycast(ray, out distance)) {
            planePos = ray.GetPoint(distance);
        }

        return planePos;
    }
}
