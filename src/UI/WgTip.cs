using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// A tooltip made of rows (WgTipCell), shown beside the UI element it describes (target).
    /// </summary>
    public class WgTip : UIWidget
    {
        /// <summary>The rows of the tip, as the prefab lists them.</summary>
        [SerializeField]
        protected List<WgTipCell> cells = new List<WgTipCell>();

        /// <summary>The element the tip describes; the tip stands at its right.</summary>
        protected RectTransform target;

        public override void Show()
        {
            base.Show();
            Place();
        }

        private void LateUpdate()
        {
            Place();
        }

        protected string StringTable(string key)
        {
            return Game.Data != null ? Game.Data.GetString(key) : key;
        }

        private void Place()
        {
            if (target == null)
            {
                return;
            }
            var rect = target.rect;
            transform.position = target.position + new Vector3(rect.xMax, rect.yMax, 0f);
        }
    }
}
