// Stand-in for the engine's event handler interfaces and ExecuteEvents: Execute really finds the
// handlers among the target's active components and calls them.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag((PointerEventData)e);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag((PointerEventData)e);
        public static readonly EventFunction<IDropHandler> dropHandler = (h, e) => h.OnDrop((PointerEventData)e);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = new List<T>();
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
            // A handler that throws stops this loop and the exception reaches the caller here; the
            // engine catches each handler's exception, logs it and goes on to the next handler.
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
        Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public partial class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
    {
        [System.Serializable] public partial class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [System.Serializable]
        public partial class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        /// <summary>
        /// Only the seven pointer and drag events below ever reach Run, so entries for enter, exit,
        /// scroll, select, submit and the other types never fire in this stub; the engine's
        /// EventTrigger answers every type.
        /// </summary>
        public List<Entry> triggers = new List<Entry>();

        void Run(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var e in triggers.ToArray())
                if (e.eventID == id) e.callback.Invoke(eventData);
        }

        public virtual void OnPointerDown(PointerEventData eventData) { Run(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Run(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Run(EventTriggerType.PointerClick, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { Run(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Run(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Run(EventTriggerType.EndDrag, eventData); }
        public virtual void OnDrop(PointerEventData eventData) { Run(EventTriggerType.Drop, eventData); }
    }
}
