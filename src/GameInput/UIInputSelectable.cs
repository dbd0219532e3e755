using System;
using System.Collections.Generic;
using Fenratro.Controller;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.GameInput
{
    /// <summary>
    /// A group of selectable items that the keys move through: the active, interactable Selectables
    /// under this object in hierarchy order, then the items registered with SetInputButton that lie
    /// elsewhere. Up and Left select the previous item, Down and Right the next; the other keys go
    /// to the selected item. An item whose InputNavigation is disabled is skipped.
    /// </summary>
    public class UIInputSelectable : MonoBehaviour
    {
        /// <summary>The group each registered item belongs to, so a selected item can tell it.</summary>
        private static readonly Dictionary<GameObject, UIInputSelectable> registered = new Dictionary<GameObject, UIInputSelectable>();

        private readonly List<GameObject> extraItems = new List<GameObject>();

        private List<GameObject> items = new List<GameObject>();

        /// <summary>The selected item of the group, or the one to select when the group is entered.</summary>
        public GameObject Current { get; private set; }

        /// <summary>Raised when an item of the group gets selected.</summary>
        public event Action OnEnter;

        /// <summary>The group of an item: the one it was registered with, else the nearest above it.</summary>
        public static UIInputSelectable Find(GameObject item)
        {
            if (item == null)
            {
                return null;
            }
            if (registered.TryGetValue(item, out var group) && group != null)
            {
                return group;
            }
            return item.GetComponentInParent<UIInputSelectable>();
        }

        /// <summary>Adds an item to the group; a child Selectable needs no registering.</summary>
        public void SetInputButton(GameObject item)
        {
            if (item == null)
            {
                return;
            }
            registered[item] = this;
            if (!extraItems.Contains(item))
            {
                extraItems.Add(item);
            }
        }

        public void SetInputButton(Component item)
        {
            if (item != null)
            {
                SetInputButton(item.gameObject);
            }
        }

        /// <summary>Makes the item the current one of the group without selecting it.</summary>
        public void SetCurrent(GameObject item)
        {
            Current = item;
        }

        public void SetCurrentInputNavigation(Component item)
        {
            SetCurrent(item == null ? null : item.gameObject);
        }

        /// <summary>
        /// Rebuilds the navigation after items were shown, hidden, enabled or destroyed; a current
        /// item that can no longer be selected gives way to the first one that can.
        /// </summary>
        public void ResetInputNavations()
        {
            extraItems.RemoveAll(item => item == null);
            items = CollectItems();
            if (Current != null && !items.Contains(Current))
            {
                Current = items.Count > 0 ? items[0] : null;
            }
        }

        /// <summary>
        /// The group takes the keys: the current item (or the first) is selected unless the mouse is
        /// the input in use, as with the mouse nothing is preselected.
        /// </summary>
        public void Enter()
        {
            ResetInputNavations();
            if (IsMouseInput())
            {
                return;
            }
            if (Current == null && items.Count > 0)
            {
                Current = items[0];
            }
            Select(Current);
        }

        /// <summary>Called by an item of the group when it gets selected.</summary>
        internal void OnItemSelected(GameObject item)
        {
            Current = item;
            OnEnter?.Invoke();
        }

        public void OnKeyDown(InputEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Left:
                    Move(-1);
                    return;
                case Key.Down:
                case Key.Right:
                    Move(1);
                    return;
            }
            var selected = SelectedItem();
            if (selected == null)
            {
                // A confirm with nothing selected selects the current item (or the first) and
                // confirms it.
                if (e.Key != Key.Confrim)
                {
                    return;
                }
                ResetInputNavations();
                Select(Current ?? (items.Count > 0 ? items[0] : null));
                selected = SelectedItem();
                if (selected == null)
                {
                    return;
                }
            }
            var button = selected.GetComponent<WgButton>();
            if (button != null)
            {
                button.OnKeyDown(new KeyEventData(EventSystem.current) { Key = e.Key });
            }
            else if (e.Key == Key.Confrim)
            {
                var plain = selected.GetComponent<Button>();
                if (plain != null && plain.IsActive() && plain.IsInteractable())
                {
                    plain.onClick.Invoke();
                }
            }
        }

        public void OnKeyUp(InputEventArgs e)
        {
            var button = SelectedItem()?.GetComponent<WgButton>();
            if (button != null)
            {
                button.OnKeyUp(new KeyEventData(EventSystem.current) { Key = e.Key });
            }
        }

        /// <summary>Selects the item |step| places before or after the current one, stopping at the ends.</summary>
        private void Move(int step)
        {
            ResetInputNavations();
            if (items.Count == 0)
            {
                return;
            }
            int index = Current == null ? -1 : items.IndexOf(Current);
            if (index < 0)
            {
                index = step > 0 ? 0 : items.Count - 1;
            }
            else if (SelectedItem() != null)
            {
                index = Mathf.Clamp(index + step, 0, items.Count - 1);
            }
            Select(items[index]);
        }

        private void Select(GameObject item)
        {
            Current = item;
            if (item != null && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(item);
            }
        }

        /// <summary>The item of this group that the event system has selected, or null.</summary>
        private GameObject SelectedItem()
        {
            var selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            if (selected == null || !selected.activeInHierarchy)
            {
                return null;
            }
            return Find(selected) == this ? selected : null;
        }

        private List<GameObject> CollectItems()
        {
            var list = new List<GameObject>();
            foreach (var selectable in GetComponentsInChildren<Selectable>())
            {
                if (IsNavigable(selectable.gameObject) && Find(selectable.gameObject) == this)
                {
                    list.Add(selectable.gameObject);
                }
            }
            foreach (var item in extraItems)
            {
                if (!list.Contains(item) && IsNavigable(item))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        private static bool IsNavigable(GameObject item)
        {
            if (item == null || !item.activeInHierarchy)
            {
                return false;
            }
            var navigation = item.GetComponent<InputNavigation>();
            if (navigation != null && !navigation.enabled)
            {
                return false;
            }
            var selectable = item.GetComponent<Selectable>();
            return selectable == null || selectable.IsInteractable();
        }

        private static bool IsMouseInput()
        {
            var input = Game.Input?.CurrentInput;
            return input != null && input.InputType == InputType.Mouse;
        }

        private void OnDestroy()
        {
            foreach (var item in extraItems)
            {
                if (item != null && registered.TryGetValue(item, out var group) && group == this)
                {
                    registered.Remove(item);
                }
            }
        }
    }
}
