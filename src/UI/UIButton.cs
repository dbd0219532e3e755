/*
 * A Unity Button that re-raises its click through OnClickEvent and its selection and pointer moves
 * through events of its own. A click selects the button before the base click runs, so the
 * selection follows the pointer. Selecting it also tells the UIInputSelectable found for its
 * object which item is selected. NoEffect silences only the select, deselect and pointer events,
 * never the click or that notice.
 */
using Fenratro.GameInput;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A button that tells its click, selection and pointer moves through events of its own
    /// (the older button of the tab strips).
    /// </summary>
    public class UIButton : Button
    {
        public UnityEvent OnClickEvent { get; } = new UnityEvent();

        public UnityEvent OnSelectEvent { get; } = new UnityEvent();

        public UnityEvent OnDeselectEvent { get; } = new UnityEvent();

        public UnityEvent OnPointerEnterEvent { get; } = new UnityEvent();

        public UnityEvent OnPointerExitEvent { get; } = new UnityEvent();

        public bool Interactable
        {
            get { return interactable; }
            set { interactable = value; }
        }

        /// <summary>Shows no pointer or selection effect.</summary>
        public bool NoEffect { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // OnClickEvent gets every onClick, so listeners can use it in place of onClick.
            onClick.AddListener(OnClickEvent.Invoke);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                // Selecting first makes OnSelect run on a pointer click too, so the input block
                // tracks the clicked item.
                Select();
            }
            base.OnPointerClick(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // This runs before the NoEffect check, so the block learns of the selection even when
            // no effect is shown.
            UIInputSelectable.Find(gameObject)?.OnItemSelected(gameObject);
            if (!NoEffect)
            {
                OnSelectEvent.Invoke();
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            if (!NoEffect)
            {
                OnDeselectEvent.Invoke();
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            if (!NoEffect)
            {
                OnPointerEnterEvent.Invoke();
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            if (!NoEffect)
            {
                OnPointerExitEvent.Invoke();
            }
        }
    }
}
