// Stand-in for the engine's UI graphics (Graphic, Image, RawImage, Text, Outline): they hold their
// values and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>
        /// Does nothing in this stub, so alpha never changes; in Unity it fades the graphic's
        /// rendered alpha over the duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        float _fillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public partial class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
    }

    public partial class Outline : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }
}
