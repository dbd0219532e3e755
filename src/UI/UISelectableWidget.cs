using Fenratro.GameInput;

namespace Fenratro.UI
{
    /// <summary>
    /// A widget whose items the keys move through: its UIInputSelectable (added when missing).
    /// </summary>
    public class UISelectableWidget : UIWidget
    {
        private UIInputSelectable inputSelectable;

        public UIInputSelectable InputSelectable
        {
            get
            {
                if (inputSelectable == null)
                {
                    inputSelectable = GetComponent<UIInputSelectable>() ?? gameObject.AddComponent<UIInputSelectable>();
                }
                return inputSelectable;
            }
        }
    }
}
