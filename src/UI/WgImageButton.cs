/*
 * Adds a picture and a label to WgButton; the picture's object is switched off whenever no sprite
 * is given.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A button showing a picture (hidden without one) and a label.
    /// </summary>
    public class WgImageButton : WgButton
    {
        [SerializeField]
        private Image image;

        [SerializeField]
        private Text label;

        public Image GetImage()
        {
            return image;
        }

        public void SetImage(Sprite sprite)
        {
            if (image == null)
            {
                return;
            }
            image.overrideSprite = sprite;
            // A null sprite hides the image object instead of leaving it drawing its base sprite.
            image.gameObject.SetActive(sprite != null);
        }

        public void SetImage(Sprite sprite, string text)
        {
            SetImage(sprite);
            if (label != null)
            {
                // A null text clears the label.
                label.text = text ?? string.Empty;
            }
        }
    }
}
