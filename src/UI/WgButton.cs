using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The game's button: the confirm and cancel keys (or a click, which confirms) raise its
    /// Confrim and Cancel events, selection raises SelectEvent and DeselectEvent and tells the
    /// input group it belongs to. The pointer selects it on entering and deselects it on leaving.
    /// </summary>
    public class WgButton : Selectable, IPointerClickHandler
    {
        /// <summary>The events of one key on this button: pressed and released.</summary>
        public class KeyEvent
        {
            public UnityEvent DownEvent { get; } = new UnityEvent();

            public UnityEvent UpEvent { get; } = new UnityEvent();
        }

        // Properties, not serialized fields, so that every copy of a button has listeners of its own.
        public KeyEvent Confrim { get; } = new KeyEvent();

        public KeyEvent Cancel { get; } = new KeyEvent();

        public UnityEvent SelectEvent { get; } = new UnityEvent();

        public UnityEvent DeselectEvent { get; } = new UnityEvent();

        /// <summary>Played when the button is confirmed.</summary>
        public SoundEffect ConfrimSoundEffect { get; set; } = new SoundEffect(GameConfig.UIConfirmSoundID);

        public bool Interactable
        {
            get { return interactable; }
            set { interactable = value; }
        }

        /// <summary>Kept pressed in, as the chosen tab of a tab strip.</summary>
        public bool HoldDown { get; set; }

        /// <summary>Moves an image shared by several buttons (a highlight or a press mark) onto this one.</summary>
        public void DoSharedImagePosition(Image image, float duration)
        {
            if (image == null)
            {
                return;
            }
            image.transform.SetParent(transform, true);
            image.transform.SetAsFirstSibling();
            image.transform.DOLocalMove(Vector3.zero, duration);
        }

        public virtual void OnKeyDown(KeyEventData e)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (e.Key == Key.Confrim)
            {
                ConfrimSoundEffect?.PlayOnce();
                Confrim.DownEvent.Invoke();
            }
            else if (e.Key == Key.Cancel)
            {
                Cancel.DownEvent.Invoke();
            }
        }

        public virtual void OnKeyUp(KeyEventData e)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (e.Key == Key.Confrim)
            {
                Confrim.UpEvent.Invoke();
            }
            else if (e.Key == Key.Cancel)
            {
                Cancel.UpEvent.Invoke();
            }
        }

        /// <summary>
        /// A click selects the button and presses and releases confirm on it; a right click
        /// cancel, as the game takes the right mouse button for Cancel.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            Select();
            var key = eventData != null && eventData.button == PointerEventData.InputButton.Right ? Key.Cancel : Key.Confrim;
            var data = new KeyEventData(EventSystem.current) { Key = key };
            OnKeyDown(data);
            OnKeyUp(data);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                Select();
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            var system = EventSystem.current;
            if (system != null && system.currentSelectedGameObject == gameObject)
            {
                system.SetSelectedGameObject(null);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            UIInputSelectable.Find(gameObject)?.OnItemSelected(gameObject);
            SelectEvent.Invoke();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            DeselectEvent.Invoke();
        }
    }
}
