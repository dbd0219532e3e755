/*
 * Shows a string-table message, then closes itself after showTime seconds through a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The saving notice: it shows for a moment and closes by itself.
    /// </summary>
    public class UINotice : UIForm
    {
        [SerializeField]
        private Text message;

        [SerializeField]
        private float showTime = 2f;

        public override void Show()
        {
            base.Show();
            if (message != null)
            {
                message.text = new StringTableController()["Save"];
            }
            // Stopping the earlier coroutine makes a repeated Show restart the full wait, so an
            // older timer cannot close the notice early.
            StopAllCoroutines();
            StartCoroutine(CloseLater());
        }

        private IEnumerator CloseLater()
        {
            yield return new WaitForSeconds(showTime);
            Close();
        }
    }
}
