/*
 * Keeps a widget above a battle unit's head. In each LateUpdate it moves to the screen point over
 * the head, and it redraws the health bar only when HP has changed since the last redraw. Setting
 * Unit clears that cached HP, so the new unit is drawn at once. ShowMessage clones a hidden text
 * template for each message, tints it by message type, and tweens it upward while it fades before
 * destroying the clone.
 */
using DG.Tweening;
using Fenratro.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The bar over a unit's head: its HP, the distance (and reachable skills) while choosing where
    /// to walk, a mark while a selector points at it, and the numbers of the messages about it,
    /// which float up and fade.
    /// </summary>
    public class WgUnitHP : UIWidget
    {
        [SerializeField]
        private WgProgressBar barHealth = null;

        [SerializeField]
        private Text textName = null;

        [SerializeField]
        private Text textDistance = null;

        [SerializeField]
        private GameObject focusMark = null;

        [SerializeField]
        private Text messageTemplate = null;

        [SerializeField]
        private float messageRise = 60f;

        [SerializeField]
        private float messageDuration = 1.2f;

        [SerializeField]
        private Color colorNormal = Color.white;

        [SerializeField]
        private Color colorCritical = new Color(1f, 0.5f, 0f);

        [SerializeField]
        private Color colorHeal = Color.green;

        [SerializeField]
        private Color colorMana = new Color(0.3f, 0.6f, 1f);

        [SerializeField]
        private Color colorDebuff = new Color(0.7f, 0.2f, 0.9f);

        private BattleUnit unit;

        private int lastHP = -1;

        public BattleUnit Unit
        {
            get => unit;
            set
            {
                unit = value;
                // Resetting the cache to -1 makes the next Refresh redraw the bar, even when the
                // new unit's HP equals the old one's.
                lastHP = -1;
                if (unit != null && textName)
                {
                    textName.text = unit.Name;
                }
                Refresh();
            }
        }

        /// <summary> The camera the bar is drawn for. </summary>
        public com.ootii.Cameras.CameraController CameraController { get; set; }

        /// <summary> Text shown while choosing where to walk; empty hides it. </summary>
        public string Distance
        {
            set
            {
                if (textDistance)
                {
                    textDistance.text = value;
                    // Null or empty text hides the distance object; any other text shows it.
                    textDistance.gameObject.SetActive(!string.IsNullOrEmpty(value));
                }
            }
        }

        public bool Focus
        {
            set
            {
                if (focusMark)
                {
                    focusMark.SetActive(value);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (messageTemplate)
            {
                messageTemplate.gameObject.SetActive(false);
            }
            // The focus mark starts hidden until a caller sets Focus.
            Focus = false;
        }

        private void LateUpdate()
        {
            if (unit == null)
            {
                return;
            }
            Follow();
            Refresh();
        }

        /// <summary>
        /// Keeps the bar over the unit's head on the screen.
        /// </summary>
        private void Follow()
        {
            // The controller's camera is preferred, with Camera.main as the fallback. With
            // neither, the widget keeps its last position.
            var camera = CameraController != null && CameraController.Camera ? CameraController.Camera : Camera.main;
            if (!camera)
            {
                return;
            }
            var head = unit.Position + Vector3.up * unit.HeadHight;
            // The screen point from WorldToScreenPoint is used as the position directly, with its
            // z holding the distance from the camera.
            transform.position = camera.WorldToScreenPoint(head);
        }

        private void Refresh()
        {
            // Nothing is redrawn while HP matches the last value drawn.
            if (unit == null || unit.HP == lastHP)
            {
                return;
            }
            lastHP = unit.HP;
            if (barHealth)
            {
                // A MaxHP of 0 or less gives an empty bar instead of a division by zero. For
                // example, 30 of 120 fills a quarter.
                barHealth.value = unit.MaxHP > 0 ? (float)unit.HP / unit.MaxHP : 0;
            }
        }

        /// <summary>
        /// Floats the message text up from the bar and fades it out.
        /// </summary>
        public void ShowMessage(MessageType type, string message)
        {
            // A null or empty message makes no clone.
            if (!messageTemplate || string.IsNullOrEmpty(message))
            {
                return;
            }
            var text = Instantiate(messageTemplate, messageTemplate.transform.parent);
            text.gameObject.SetActive(true);
            text.text = message;
            text.color = GetColor(type);
            var rect = text.rectTransform;
            // Join runs both tweens together. With the defaults, over 1.2 seconds the text rises
            // 60 units from its anchored position and fades to alpha 0.
            DOTween.Sequence()
                .Join(rect.DOAnchorPosY(rect.anchoredPosition.y + messageRise, messageDuration))
                .Join(text.DOFade(0, messageDuration))
                .OnComplete(() =>
                {
                    // The clone may already be gone, for instance together with this widget, so it
                    // is checked before Destroy.
                    if (text)
                    {
                        Destroy(text.gameObject);
                    }
                });
        }

        private Color GetColor(MessageType type)
        {
            switch (type)
            {
                case MessageType.Critical:
                    return colorCritical;
                case MessageType.Heal:
                    return colorHeal;
                case MessageType.Mana:
                    return colorMana;
                case MessageType.Debuff:
                    return colorDebuff;
                // Any other message type gets the normal color.
                default:
                    return colorNormal;
            }
        }
    }
}
