/*
 * Draws one slot of the decompose grid: an item icon, a label, a new-item marker and a selection
 * highlight. The data arrives as an object array from the scroll list and is cleared when the cell
 * is returned or given no data.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
    public class WgDecomposeInventoryCell : UIScrollCellBase {
        /// <summary>
        /// 項目圖塊
        /// </summary>
        [SerializeField]
        private Image itemImage = null;

        [SerializeField]
        private Image SelectedImage = null;

        #region UIView
        [SerializeField]
        GameObject newIcon = null;

        /// <summary>
        /// Anything other than an object array, null included, hides only the icon. An array must
        /// hold at least four entries: sprite, label, new flag and selected flag. An entry of the
        /// wrong type leaves that part as it was.
        /// </summary>
        public override void SetCellView(object param) {
            if (!(param is object[] data)) {
                itemImage.gameObject.SetActive(false);
                return;
            }

            if (data[0] is Sprite icon) {
                itemImage.overrideSprite = icon;
                itemImage.gameObject.SetActive(true);
            }

            if (data[1] is string str) {
                text.text = str;
            }

            if (data[2] is bool bl) {
                newIcon.SetActive(bl);
            }

            if(data[3] is bool sl) {
                SelectedImage.gameObject.SetActive(sl);
            }
        }
        #endregion

        #region UIScrollViewCell
        public override void ScrollCellReturn() {
            // The icon is hidden before the cell goes back to the pool, so a reused cell does not
            // show the previous item's icon.
            if (itemImage != null) {
                itemImage.gameObject.SetActive(false);
            }
            base.ScrollCellReturn();
        }
        #endregion

        /// <summary>
        /// Flips the highlight from its current state, the same flag that the fourth entry of
        /// SetCellView sets.
        /// </summary>
        public void ReverseSelect() {
            SelectedImage.gameObject.SetActive(!SelectedImage.gameObject.activeSelf);
        }
    }
}
