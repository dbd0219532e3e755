using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// The label shown over an entity (UI/Widget/UIBillboardText.prefab): a text and an icon, each
    /// of which can be switched on or off.
    /// </summary>
    public class WgBillboard : UIWidget
    {
        [SerializeField]
        private UnityEngine.UI.Text label;

        [SerializeField]
        private UnityEngine.UI.Image image;

        public void Text(string value)
        {
            if (label != null)
            {
                label.text = value;
            }
        }

        public void ImageEnable(bool enable)
        {
            if (image != null)
            {
                image.gameObject.SetActive(enable);
            }
        }

        public void TextEnable(bool enable)
        {
            if (label != null)
            {
                label.gameObject.SetActive(enable);
            }
        }
    }
}
