using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// An edge of a tree view, lit while it is open (its first node learned).
    /// </summary>
    public class WgTreeEdge : UIWidget
    {
        [SerializeField]
        protected Image line;

        [SerializeField]
        private Color openColor = Color.white;

        [SerializeField]
        private Color closedColor = Color.gray;

        public bool IsOpen { get; private set; }

        public void ChangeOpen(bool isOpen)
        {
            IsOpen = isOpen;
            if (line != null)
            {
                line.color = isOpen ? openColor : closedColor;
            }
        }
    }
}
