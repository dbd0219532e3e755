/*
 * Shows a tip by putting one message in the first cell and anchoring it to a target.
 */
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgButtonTip : WgTip
    {

        public void ShowTip(RectTransform target, string message)
        {
            cells[0].Text_1 = message;
            this.target = target;
            Show();
        }
    }
}
