using DG.Tweening;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.Flow
{
    /// <summary>
    /// Fades the full-screen board (UI/Fieldboard.prefab) over the game: Out darkens the screen
    /// and leaves the board up, In clears it again and takes it away; complete when the fade
    /// ends. One board is shared, so an In ends the board an Out put up.
    /// </summary>
    [Description("Movie/畫面淡入淡出")]
    public class FieldboardFadeAction : RunnableAction
    {
        public enum FadeState
        {
            [DisplayName("淡入 (畫面出現)")]
            In,
            [DisplayName("淡出 (畫面變黑)")]
            Out
        }

        private const string BoardPath = "UI/Fieldboard.prefab";

        private static Image board;

        [InputField("淡入或淡出 (In = 畫面出現, Out = 畫面變黑)", true)]
        public FadeState state;

        [InputField("時間(秒)", true)]
        public float duration = 1f;

        private Tweener tween;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            var image = state == FadeState.Out ? ShowBoard() : board;
            if (image == null)
            {
                OnComplete();
                return false;
            }

            tween?.Kill();
            var fadeIn = state == FadeState.In;
            tween = image.DOFade(fadeIn ? 0f : 1f, duration).OnComplete(() =>
            {
                tween = null;
                if (fadeIn && board == image)
                {
                    board = null;
                    image.gameObject.Destroy();
                }
                OnComplete();
            });
            return base.GetValue();
        }

        /// <summary>
        /// The board, put up clear over the whole canvas if it is not up yet.
        /// </summary>
        private static Image ShowBoard()
        {
            if (board != null)
            {
                return board;
            }
            var prefab = Game.Resource.Load<Image>(BoardPath);
            if (prefab == null)
            {
                Logger.LogError("找不到 " + BoardPath);
                return null;
            }
            board = prefab.Instantiate();
            board.gameObject.SetActive(true);
            board.transform.SetParent(Game.UI.Canvas.transform);
            board.rectTransform.offsetMin = Vector2.zero;
            board.rectTransform.offsetMax = Vector2.zero;
            var color = board.color;
            color.a = 0f;
            board.color = color;
            return board;
        }

        public override void Pause()
        {
            tween?.Pause();
        }

        public override void Resume()
        {
            tween?.Play();
        }

        public override void Stop()
        {
            tween?.Kill();
            tween = null;
        }

        public override string ToString()
        {
            return "畫面" + state + " " + duration + " 秒";
        }
    }
}
