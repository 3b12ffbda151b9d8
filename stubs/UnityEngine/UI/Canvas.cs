// Stand-in for the engine's Canvas, CanvasGroup, CanvasScaler, GraphicRaycaster and RectTransformUtility:
// values are held, nothing is drawn; the screen-point helpers do the plain geometry.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing in this stub; in Unity it forces every canvas to run its pending layout and
        /// geometry updates at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static partial class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter)) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public partial class CanvasScaler : UIBehaviour { }
    public partial class GraphicRaycaster : UIBehaviour { }
}
