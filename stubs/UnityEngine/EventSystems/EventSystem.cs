// Stand-in for the Unity engine's event system: UI behaviours, the selected object and pointer clicks
// (the host clicks as the event system would).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>The last enabled event system is current; it keeps the selected object and tells it when it is selected or deselected.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current => systems.Count == 0 ? null : systems[systems.Count - 1];

        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Unity logs an error when a selection is asked for while another one is still being
            // made; this stub returns without any message.
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            try
            {
                if (currentSelectedGameObject != null)
                    foreach (var h in Handlers<IDeselectHandler>(currentSelectedGameObject)) h.OnDeselect(new BaseEventData(this));
                currentSelectedGameObject = selected;
                if (selected != null)
                    foreach (var h in Handlers<ISelectHandler>(selected)) h.OnSelect(new BaseEventData(this));
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        /// <summary>As the engine sends events: only to the handlers that are active and enabled.</summary>
        private static IEnumerable<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
            => go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);

        protected override void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        protected override void OnDisable() => systems.Remove(this);
    }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData() { }

        /// <summary>
        /// The event system passed in is dropped here, whereas Unity's BaseEventData keeps it and
        /// reads its input module and selected object from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public GameObject pointerPress { get; set; }
    }
}
