/*
 * Node that tweens a target transform's local position to a stored end point with DOTween after an
 * optional delay, and raises onMoveEnd when the move completes.
 */
using DG.Tweening;
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  移動物件
    [Node("移動物件")]
    public class MoveObject : MonoBehaviour
    {
        ///  目標物件
        [Argument("目標物件")]   public Transform  target;
        ///  結束位置
        [Argument("結束位置")] public Vector3    endValue;
        ///  持續時間
        [Argument("持續時間")] public float      duration;
        ///  延遲時間
        [Argument("延遲時間")] public float      delay;
        [Output("移動後")]
        public VoidEvent onMoveEnd;

        ///  開始移動
        [Input("開始移動")]
        public void StartMove()
        {
            // Killing the target's tweens first, without completing them, keeps a second StartMove
            // from fighting an earlier one. The killed tween's onMoveEnd does not fire.
            target.DOKill(false);
            target.DOLocalMove(endValue, duration)
                  .SetDelay(delay)
                  .OnComplete(() => { onMoveEnd?.Invoke(); })
                  .SetAutoKill();
        }

        ///  設定結束位置
        [Button("設定結束位置")]
        public void SetStartPosition()
        {
            if (target == null)
                target = transform;

            // Editor button that stores the target's current local position as the end point,
            // falling back to this transform when no target is set.
            endValue = target.transform.localPosition;
        }
    }
}
