/*
 * A skill button that shows a name, an icon, a tinted image, a move hint and a disabled mask, each
 * set through its own member.
 */
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgSkillShortcut : WgButton
    {
        [SerializeField]
        private Image disabledSkillMask;

        [SerializeField]
        private Image imageSkillIcon;

        [SerializeField]
        private Text textSkillName;

        [SerializeField]
        private Image yinAndYangImage;

        [SerializeField]
        private Image moveCanTip;

        public string TextName
        {
            set => textSkillName.text = value;
        }

        public Sprite SkillIcon
        {
            set
            {
                imageSkillIcon.sprite = value;
                // A null sprite makes the image fully transparent instead of showing a blank white
                // box.
                imageSkillIcon.color = value != null ? Color.white : Color.clear;
            }
        }

        public void SetYinAndYangImage(Color color)
        {
            yinAndYangImage.color = color;

        }

        public void SetMoveIconActive(bool active)
        {
            // The bool cast uses Unity's object check, so an unassigned reference is skipped; the
            // active state changes only when it differs.
            if ((bool)moveCanTip && moveCanTip.gameObject.activeSelf != active)
            {
                moveCanTip.gameObject.SetActive(active);
            }
        }

        public void SetMaskActive(bool active)
        {
            if ((bool)disabledSkillMask)
            {
                disabledSkillMask.gameObject.SetActive(active);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The disabled mask starts hidden until SetMaskActive shows it.
            if ((bool)disabledSkillMask)
            {
                disabledSkillMask.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            // Removes every DownEvent listener on Confrim when the button is destroyed.
            Confrim.DownEvent.RemoveAllListeners();
        }
    }
}
