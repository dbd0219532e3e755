/*
 * Holds one row of a tip made of three optional serialized parts: an image and two texts. Every
 * accessor tolerates a missing part, with getters falling back to null, an empty string or white
 * and setters doing nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A row of a tip: an icon (hidden without a sprite), a name and a value text, each with its
    /// colour.
    /// </summary>
    public class WgTipCell : UIWidget
    {
        [SerializeField]
        private Text text_1;

        [SerializeField]
        private Text text_2;

        [SerializeField]
        private Image image;

        public Sprite Image
        {
            get { return image != null ? image.sprite : null; }
            set
            {
                // With no Image component the sprite is dropped, and the getter keeps returning
                // null.
                if (image == null)
                {
                    return;
                }
                image.sprite = value;
                // A null sprite hides the icon's object, so a row without an icon leaves no empty
                // box; setting a sprite shows it again.
                image.gameObject.SetActive(value != null);
            }
        }

        public string Text_1
        {
            get { return text_1 != null ? text_1.text : string.Empty; }
            set
            {
                if (text_1 != null)
                {
                    // Null becomes an empty string, so the getter never hands back null while the
                    // text exists.
                    text_1.text = value ?? string.Empty;
                }
            }
        }

        public string Text_2
        {
            get { return text_2 != null ? text_2.text : string.Empty; }
            set
            {
                if (text_2 != null)
                {
                    text_2.text = value ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Color_1 and Color_2 tint the text of Text_1 and Text_2 respectively.
        /// </summary>
        public Color Color_1
        {
            get { return text_1 != null ? text_1.color : Color.white; }
            set
            {
                if (text_1 != null)
                {
                    text_1.color = value;
                }
            }
        }

        public Color Color_2
        {
            get { return text_2 != null ? text_2.color : Color.white; }
            set
            {
                if (text_2 != null)
                {
                    text_2.color = value;
                }
            }
        }
    }
}
