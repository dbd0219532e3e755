using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The game's scroll view: a ScrollRect that makes its content object when it has none and
    /// can bring an item of the content into view.
    /// </summary>
    public class UIScrollRect : ScrollRect, IScrollHandler
    {
        /// <summary>The wheel step, in normalized positions.</summary>
        private const float ScrollStep = 0.1f;

        protected override void Awake()
        {
            base.Awake();
            if (content == null)
            {
                var go = new GameObject("content", typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(transform, false);
                content = (RectTransform)go.transform;
            }
        }

        /// <summary>
        /// Scrolls so that the item (a child of the content) is in view: the first item at the top
        /// (1), the last at the bottom (0).
        /// </summary>
        public void SlideToViewport(RectTransform item)
        {
            if (item == null || content == null || item.parent != content)
            {
                return;
            }
            int count = content.childCount;
            verticalNormalizedPosition = count <= 1 ? 1f : 1f - (float)item.GetSiblingIndex() / (count - 1);
        }

        /// <summary>A wheel turn moves the view one step down (the stand-in's pointer has no wheel delta).</summary>
        public virtual void OnScroll(PointerEventData eventData)
        {
            verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition - ScrollStep);
        }
    }
}
