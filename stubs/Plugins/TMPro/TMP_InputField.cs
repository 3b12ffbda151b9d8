// Stand-in for the TextMesh Pro input field: the text is held (cut to characterLimit), shown on its text component, and setting it
// fires onValueChanged; a click on an interactable field focuses it, deactivating it fires onEndEdit.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable, IPointerClickHandler
    {
        [System.Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public partial class SubmitEvent : UnityEvent<string> { }

        string _text = "";
        public int characterLimit { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public bool isFocused { get; private set; }
        /// <summary>The text object that shows the typed text.</summary>
        public TMP_Text textComponent { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return _text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (_text == v) return;
                _text = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        public void ActivateInputField() { if (IsActive() && interactable) isFocused = true; }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(_text);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
    }
}
