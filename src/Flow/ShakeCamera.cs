/*
 * Shakes the camera controller's camera with a DOTween shake tween, but only during a Performance
 * state in play mode. The tween is stored on the blackboard under "_ShakeCamera" so that another
 * action can end it early. When the tween completes, the entry is removed and OnComplete is called
 * to finish this runnable action. Start only calls GetValue, while Pause, Resume and Stop do
 * nothing.
 */
using Fenratro.Animation;
using DG.Tweening;
using Fenratro.FSM.Main;
using UniRx.Async;
using Fenratro.Utility;
using UnityEngine;
using Fenratro.Data;

namespace Fenratro.Flow
{
    /// <summary>
    /// 鏡頭震動效果
    /// </summary>
    [Description("Movie/鏡頭震動效果")]
    public class ShakeCamera : RunnableAction
    {
        [InputField("震動持續時間(秒)", true)]
        public float shakeTime;

        [InputField("震動強度(晃動距離)", true)]
        public float shakeLevel = 1f;

        [InputField("震動速度", true)]
        public int vibrato = 10;

        /// <summary>
        /// The randomness value passed to DOShakePosition stays fixed at 90.
        /// </summary>
        private float random = 90f;

        [InputField("是否淡出", true)]
        public bool fadeOut = true;

        /// <summary>
        /// This field is never assigned, so the shake always runs with snapping false.
        /// </summary>
        private bool snapping;

        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            var isPerformance = Game.FSM.enabledState is Performance;
            // Outside a Performance state no tween is created, so OnComplete is never called.
            if (!isPerformance) return false;

            var shake = Game.CameraController.Camera.transform.
                    DOShakePosition(shakeTime, shakeLevel, vibrato, random, snapping, fadeOut).
                    OnComplete(() =>
                    {
                        Game.Blackboard.RemoveEntry("_ShakeCamera");
                        OnComplete();
                    });

            Game.Blackboard.SetEntry<Tweener>("_ShakeCamera", shake);
            return base.GetValue();
        }

        public override void Pause()
        {
        }
        public override void Resume()
        {
        }
        public override void Start()
        {
            GetValue();
        }
        public override void Stop()
        {
        }
    }
}
