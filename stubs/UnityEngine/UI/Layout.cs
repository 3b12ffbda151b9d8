// Stand-in for the engine's UI layout (layout groups, LayoutRebuilder): values are held, nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    public static partial class LayoutRebuilder
    {
        /// <summary>
        /// Both rebuild calls are empty in this stub; in Unity they recalculate the layout of the
        /// given RectTransform, either at once or at the end of the frame.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
