using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A formula of the alchemy list: its product's icon and name (SmeltController's key, icon and
    /// name), and a mark while it is the formula chosen.
    /// </summary>
    public class WgSmeltCell : UIScrollCellBase
    {
        [SerializeField]
        private Image icon;

        [SerializeField]
        private GameObject chosen;

        public override void SetCellView(object param)
        {
            if (param is bool isChosen)
            {
                if (chosen != null)
                {
                    chosen.SetActive(isChosen);
                }
                return;
            }
            if (param is object[] data && data.Length > 2)
            {
                if (icon != null)
                {
                    icon.overrideSprite = data[1] as Sprite;
                    icon.gameObject.SetActive(data[1] != null);
                }
                if (text != null)
                {
                    text.text = data[2] as string ?? string.Empty;
                }
                return;
            }
            base.SetCellView(param);
        }
    }
}
