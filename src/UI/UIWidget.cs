using UnityEngine.EventSystems;

namespace Fenratro.UI
{
    /// <summary>
    /// A part of a form that can be shown and hidden.
    /// </summary>
    public class UIWidget : UIBehaviour
    {
        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
