/*
 * Makes the widget bob up and down while enabled. One yoyo tween on local Y moves it to offset
 * over 0.5 seconds and back, looping without end; it is created once, paused on disable and
 * resumed on enable.
 */
using UnityEngine;
using DG;
using DG.Tweening;
namespace Fenratro.UI
{
    public class WgNext: UIWidget
    {
        #region Utility
        DG.Tweening.Tweener tweener;
        [SerializeField]
        private float offset;
        [SerializeField]
        private float defaulY;
        #endregion

        protected override void Start()
        {
            base.Start();
            defaulY = transform.position.y;
            // Whichever of Start and OnEnable runs first creates the tween; the null check keeps
            // it to one.
            if(tweener == null)
            {
                tweener = transform.DOLocalMoveY(offset,0.5f) .SetLoops(-1, LoopType.Yoyo);
            }
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            if (tweener == null)
            {
                tweener = transform.DOLocalMoveY(offset, 0.5f).SetLoops(-1, LoopType.Yoyo);
            }
            tweener.Play();
        }
        protected override void OnDisable()
        {
            tweener.Pause();
            base.OnDisable();
        }
    }
}
