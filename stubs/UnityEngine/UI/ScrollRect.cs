// Stand-in for the engine's ScrollRect: content, viewport and the scroll position are held (the
// content is not moved); setting the position fires onValueChanged; dragging does nothing.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [System.Serializable] public partial class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 _position;
        public RectTransform content;
        public RectTransform viewport;
        public Scrollbar horizontalScrollbar;
        public bool horizontal = true;
        public bool vertical = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return _position; }
            set
            {
                // The event fires at once from the setter, whereas in Unity the setter moves the
                // content and onValueChanged is raised during a later update when the content is
                // found to have moved.
                if (_position == value) return;
                _position = value;
                onValueChanged.Invoke(value);
            }
        }
        public float horizontalNormalizedPosition
        {
            get { return _position.x; }
            set { normalizedPosition = new Vector2(value, _position.y); }
        }
        public float verticalNormalizedPosition
        {
            get { return _position.y; }
            set { normalizedPosition = new Vector2(_position.x, value); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
