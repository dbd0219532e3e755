using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// An edge of the skill tree: a line from one node to the next, cut short by nodeSize at each
    /// end, with an arrow at the far end when shown.
    /// </summary>
    public class WgSkillEdge : WgTreeEdge
    {
        [SerializeField]
        private GameObject arrow;

        /// <summary>How far each end stops short of its node's centre.</summary>
        public float nodeSize;

        /// <summary>Lays the edge from one node position to the other.</summary>
        public void Calculate(Vector3 from, Vector3 to)
        {
            var direction = to - from;
            float length = Mathf.Max(0f, direction.magnitude - nodeSize * 2f);
            var middle = (from + to) * 0.5f;
            transform.localPosition = middle;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            transform.localEulerAngles = new Vector3(0f, 0f, angle);
            if (transform is RectTransform rect)
            {
                rect.sizeDelta = new Vector2(length, rect.sizeDelta.y);
            }
        }

        public void ShowArrow(bool isShow)
        {
            if (arrow != null)
            {
                arrow.SetActive(isShow);
            }
        }
    }
}
