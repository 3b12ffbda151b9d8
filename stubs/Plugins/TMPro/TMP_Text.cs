// Stand-in for the TextMesh Pro text components: text and layout settings are held, nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Right = 516, TopRight = 260 }
    public enum VertexSortingOrder { Normal, Reverse }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public bool isRightToLeftText { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public VertexSortingOrder geometrySortingOrder { get; set; }
        public float characterSpacing { get; set; }

        public void SetText(string sourceText) { text = sourceText; }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
