// Stand-in for the engine's EventSystem, UIBehaviour and event data: the selected object is held,
// the last enabled EventSystem is current; nothing reads real input.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public partial class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        protected virtual void OnEnable() { current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }

        /// <summary>
        /// Only stores the object; the engine also sends deselect to the old object and select to
        /// the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }
    }

    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public GameObject pointerEnter { get; set; }
        public Camera pressEventCamera { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }
}
