// Stand-in for the engine's InputField: the text is held (cut to characterLimit) and setting it
// fires onValueChanged; a click opens no keyboard.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class InputField : Selectable, IPointerClickHandler
    {
        [System.Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public partial class SubmitEvent : UnityEvent<string> { }

        string _text = "";
        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return _text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (_text == v) return;
                _text = v;
                onValueChanged.Invoke(v);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
