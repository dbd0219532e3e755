using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A cell of a loop scroll list: a button that shows the data its list's controller gives it
    /// (SetCellView) and is told when it goes back to the list's pool (ScrollCellReturn).
    /// </summary>
    public class UIScrollCellBase : WgButton
    {
        [SerializeField]
        protected Text text;

        /// <summary>The index of the data the cell shows.</summary>
        public int Index { get; internal set; }

        /// <summary>
        /// Shows a string, or the first string of an object array, in the cell's text; subclasses
        /// show the rest of their data.
        /// </summary>
        public virtual void SetCellView(object param)
        {
            if (text == null)
            {
                return;
            }
            if (param is string str)
            {
                text.text = str;
            }
            else if (param is object[] data)
            {
                foreach (var item in data)
                {
                    if (item is string first)
                    {
                        text.text = first;
                        break;
                    }
                }
            }
            else if (param == null)
            {
                text.text = string.Empty;
            }
        }

        /// <summary>The cell leaves the list: its selection goes with it.</summary>
        public virtual void ScrollCellReturn()
        {
            var system = UnityEngine.EventSystems.EventSystem.current;
            if (system != null && system.currentSelectedGameObject == gameObject)
            {
                system.SetSelectedGameObject(null);
            }
        }
    }
}
