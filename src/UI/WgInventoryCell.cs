/*
 * Defines the per-slot display data and the recycled scroll cell that renders it: an icon, a
 * preformatted count string, a "new" badge, a coloured marker, and a tint that depends on the
 * favourite state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class InventoryCell
    {
        public Sprite Sprite { get; set; }

        public string Count { get; set; }

        public string Name { get; set; }

        public bool IsNew { get; set; }

        public bool IsFavorite { get; set; }

        public Color YinAndYangColor { get; set; }
    }

    public class WgInventoryCell : UIScrollCellBase
    {
        [SerializeField] protected Image itemImage;
        [SerializeField] protected Text itemCount;
        [SerializeField] protected GameObject newIcon;
        [SerializeField] protected Image yinAndYangImage;

        /// <summary>
        /// A missing or wrongly typed param hides only the icon and the count. It returns before
        /// touching the badge, the marker colour or the tint, so those keep whatever the previous
        /// item set.
        /// </summary>
        public override void SetCellView(object param)
        {
            InventoryCell model = param as InventoryCell;
            if (model == null)
            {
                itemImage.gameObject.SetActive(false);
                itemCount.gameObject.SetActive(false);
                return;
            }
            if (model.Sprite == null)
            {
                itemImage.gameObject.SetActive(false);
            }
            else
            {
                itemImage.gameObject.SetActive(true);
            }
            itemImage.sprite = model.Sprite;

            itemCount.gameObject.SetActive(true);
            itemCount.text = model.Count;
            // Clears the text element inherited from the base cell, so only the count label shows
            // text.
            text.text = string.Empty;

            if (newIcon != null)
            {
                newIcon.SetActive(model.IsNew);
            }

            if (yinAndYangImage != null)
            {
                yinAndYangImage.color = model.YinAndYangColor;
            }

            // Favourites keep the icon's own colours under a white tint; every other item is
            // tinted red.
            itemImage.color = model.IsFavorite ? Color.white : Color.red;
        }
    }
}
