// Stand-in for the engine's selectable controls (Selectable, Button, Slider, Scrollbar): values are
// held, setting a value fires its event, and a pointer click on an interactable button runs onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        Graphic _targetGraphic;
        public Image image
        {
            // On first use this stub falls back to the Graphic on the same object; Unity's getter
            // only returns the assigned targetGraphic cast to Image, which stays null if nothing
            // was assigned.
            get { if (_targetGraphic == null) _targetGraphic = GetComponent<Graphic>(); return _targetGraphic as Image; }
            set { _targetGraphic = value; }
        }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, null); }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable] public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The pointer button is ignored in this stub, and only the button's own interactable
            // flag is checked; Unity ignores clicks other than the left button and also honours a
            // parent CanvasGroup whose interactable is off.
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    public partial class Slider : Selectable
    {
        [System.Serializable] public partial class SliderEvent : UnityEvent<float> { }
        float _value;
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (_value == v) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public partial class Scrollbar : Selectable
    {
        [System.Serializable] public partial class ScrollEvent : UnityEvent<float> { }
        float _value;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (_value == v) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
