/*
 * Turns the main camera controller on or off and fixes the main camera's field of view at 40.
 * Outside play mode, or outside a Performance state, it returns false and has no effect.
 */
using UnityEngine;
using UniRx.Async;
using DG.Tweening;
using MoreLinq;
using Fenratro.FSM.Main;

namespace Fenratro.Flow
{
    [Description("Movie/鎖攝影機")]
    public class LockCamera : GameAction
    {
        [InputField("解鎖鏡頭", true)]
        public bool unLock = true;

        public override bool GetValue()
        {
            //如果不是在執行中
            if (!Application.isPlaying) return false;

            var isPerformance = Game.FSM.enabledState is Performance;
            if (!isPerformance) return false;

            // The controller is disabled when unLock is true and enabled when it is false. The
            // field of view is set in both cases.
            Game.CameraController.enabled = !unLock;
            Camera.main.fieldOfView = 40f;

            return base.GetValue();
        }
    }
}
