using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// A button with a hint line, e.g. an equipment slot showing what is worn there.
    /// </summary>
    public class WgMainTabButtons : WgButton
    {
        [SerializeField]
        private Text textHint = null;

        public void SetHint(string hint)
        {
            if (textHint)
            {
                textHint.text = hint ?? string.Empty;
            }
        }
    }
}
