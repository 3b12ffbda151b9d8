/*
 * Draws a range circle that follows a target transform or, on a mouse or touch event, jumps to the
 * ground point under the pointer. Start subscribes OnTouch to both Gesture events and OnDestroy
 * removes it, so each live indicator reacts to every pointer event. The material, its two tints
 * and the hidden flag are shared by the show, hide, colour and range methods, which fetch the
 * material lazily in case Start has not run yet.
 */
using UnityEngine;

public class RangeIndicator3D : NGBehaviour {

    internal Transform target;
    internal Transform targetWidget;
    internal Character targetCharacter;
    internal Squad targetSquad;

    public MeshRenderer rangeRenderer;
    internal Material rangeMaterial;

    Color selectedColor;
    Color deselectedColor;
    bool selected = false;
    bool bHidden = false;

    //Static

    private static Transform indicatorContainer = null;
    public Vector3 targetOffset;

    // Use this for initialization
    void Start() {
        Gesture.onMouse1E += OnTouch;
        Gesture.onTouchE += OnTouch;

        if ((rangeMaterial == null) && (rangeRenderer != null)) {
            // In Unity, Renderer.material gives this renderer its own material instance, so tint
            // changes here do not reach other indicators that use the same asset.
            rangeMaterial = rangeRenderer.material;
        }

        if (rangeMaterial != null) {
            selectedColor = deselectedColor = rangeMaterial.GetColor("_TintColor");
            // The deselected tint keeps the colour but has its alpha set to exactly 0.5, whereas
            // SetColor halves the alpha it is given.
            deselectedColor.a = 0.5f;
        }

        if (targetCharacter) {
            UpdateBar();
        }
        else if (targetSquad) {
            UpdateBar();
            UpdateBarAlpha(true);
        }
    }

    void OnDestroy() {
        Gesture.onMouse1E -= OnTouch;
        Gesture.onTouchE -= OnTouch;
    }

    private void OnTouch(Vector2 pos) {
        // A destroyed Unity object compares equal to null, so a handler still reached after
        // destruction returns here.
        if (this == null) {
            return;
        }

        // Pointer events move the indicator only while it is visible and has a targetWidget.
        if (bHidden || targetWidget == null) {
            return;
        }

        RaycastHit hit = new RaycastHit();
        Ray ray = Camera.main.ScreenPointToRay((Vector3)pos + targetOffset);
        if (ToolKit.TraceGround(ray, ref hit)) {
           cachedTransform.position = hit.point;
        }
    }

    // Update is called once per frame
    void LateUpdate() {

        // A hidden indicator neither follows its target nor refreshes in LateUpdate.
        if (bHidden) {
            return;
        }

        // LateUpdate runs after every Update of the frame, so the position copied here is the
        // target's final one for that frame.
        if (target) {
            cachedTransform.position = target.position + targetOffset;
        }

        if (targetCharacter) {
            UpdateBar();
        }
        else if (targetSquad) {
            UpdateBar();
        }
    }

    internal static Transform GetRangeContainer() {
        // Created on the first call and reused afterwards; Unity's null check also recreates it
        // once the object has been destroyed.
        if (indicatorContainer == null) {
            indicatorContainer = new GameObject("RangeContainer").transform;
            indicatorContainer.ResetLocal();
        }
        return indicatorContainer;
    }

    void UpdateBarAlpha(bool isSelected) {

        if ((rangeMaterial == null) && (rangeRenderer != null)) {
            rangeMaterial = rangeRenderer.material;
        }

        if (rangeMaterial != null) {
            rangeMaterial.SetColor("_TintColor", isSelected ? selectedColor : deselectedColor);
        }
    }


    public void UpdateBar() {

    }
    public void ShowBar() {
        // ShowBar only acts after a HideBar: bHidden starts false, so the renderer is enabled here
        // only if it was hidden through this class.
        if (!bHidden) {
            return;
        }

        bHidden = false;
        Show(true);
    }

    void Show(bool status) {
        if (rangeRenderer != null) {
            rangeRenderer.enabled = status;
        }
    }

    public void HideBar() {
        if (bHidden) {
            return;
        }

        bHidden = true;
        Show(false);
    }

    public bool IsHidden() {
        return bHidden;
    }

    public void SetColor(Color color) {
        selectedColor = deselectedColor = color;
        // Alpha is halved rather than replaced, so a colour with alpha 0.8 gives a deselected
        // alpha of 0.4.
        deselectedColor.a *= 0.5f;

        if ((rangeMaterial == null) && (rangeRenderer != null)) {
            rangeMaterial = rangeRenderer.material;
        }

        if (rangeMaterial != null) {
            rangeMaterial.SetColor("_TintColor", selectedColor);
        }
    }

    public void SetRange(float range) {
        if (rangeRenderer != null) {
            // The scale is twice the range on every axis; a range of 10 gives a local scale of 20.
            rangeRenderer.transform.localScale = Vector3.one * range * 2f;
        }
    }
}
