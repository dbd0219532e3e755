/*
 * Ends a running camera shake early by completing the tween stored under "_ShakeCamera". When no
 * shake is stored, it does nothing and returns base.GetValue().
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
    [Description("Movie/鏡頭停止震動")]
    public class StopShakingCamera : GameAction
    {
        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            var entry = Game.Blackboard.
                GetEntry<Tweener>("_ShakeCamera");
            if (entry != null)
            {
                entry.Complete();
            }

            return base.GetValue();
        }
    }
}
