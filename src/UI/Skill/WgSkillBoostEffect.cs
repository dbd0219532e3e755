using DG.Tweening;
using UnityEngine;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// The flash on a skill node that a newly learned node boosts: it grows, then removes itself.
    /// </summary>
    public class WgSkillBoostEffect : MonoBehaviour
    {
        [SerializeField]
        private float duration = 0.5f;

        [SerializeField]
        private float endScale = 1.5f;

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public void Play()
        {
            gameObject.SetActive(true);
            transform.localScale = Vector3.one;
            transform.DOScale(endScale, duration).OnComplete(() => Destroy(gameObject));
        }
    }
}
