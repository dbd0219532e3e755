/*
 * Door-style node that rotates a target between a closed angle and one of two open angles by
 * tweening a single 0 to 1 progress value with DOTween. Open picks the forward or reverse open
 * angle from which side of the Collider object the Trigger's rigidbody stands. Close tweens
 * progress back to 0 and raises the close event matching the way the door opened. The editor
 * buttons capture the target's current local angles into the three angle fields.
 */
using DG.Tweening;
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  旋轉物件
    [Node("旋轉物件")]
    public class RotateObject : MonoBehaviour
    {
        ///  目標物件
        [Argument("目標物件")]   public Transform  target;
        ///  開啟角度(正向)
        [Argument("開啟角度(正向)")]   public Vector3  posOpenAngle;
        ///  開啟角度(逆向)
        [Argument("開啟角度(逆向)")]   public Vector3  revOpenAngle;
        ///  關閉角度
        [Argument("關閉角度")]   public Vector3  closeAngle;
        /// 開啟時間
        [Argument("開啟時間")] public float    openTime  = 0.25f;
        /// 關閉時間
        [Argument("關閉時間")] public float    closeTime = 2;
        /// 方向相反
        [Argument("方向相反")] public bool     negative;
        ///  開啟後
        [Output("開啟後")]
        public VoidEvent onOpenEnd;
        ///  正向關閉後
        [Output("正向關閉後")]
        public VoidEvent onPosCloseEnd;
        ///  逆向關閉後
        [Output("逆向關閉後")]
        public VoidEvent onRevCloseEnd;
        /// <summary>
        /// Only one tween runs at a time. A new Open or Close kills the running one without
        /// completing it, so its end event does not fire.
        /// </summary>
        Tweener          tweener;
        /// <summary>
        /// The open angle chosen by the last Open. Close rotates back from it and compares it with
        /// posOpenAngle to pick the close event.
        /// </summary>
        Vector3          angle;


        /// 偵測到的目標
        [Input("偵測到的目標")] public Collider   Trigger   { get; set; }
        /// 碰撞體
        [Input("碰撞體")]     public GameObject Collider  { get; set; }
        [Range(0, 1)]
        public float currentTime;

        ///  開啟
        [Input("開啟")]
        public void Open()
        {
            if (!enabled)
                return;
            // Without both inputs, the forward open angle is used.
            angle = posOpenAngle;
            if (Trigger != null && Collider != null)
            {
                Vector3 dir    = Collider.transform.forward;
                Vector3 center = Collider.transform.position;
                // 逆向
                if (Vector3.Dot(dir, (Trigger.attachedRigidbody.transform.position - center).normalized) < 0)
                {
                    angle = revOpenAngle;
                }
            }

            // The full duration is used however far progress has to travel, so opening from
            // half-open still takes openTime.
            DoTween(1, openTime, onOpenEnd);
        }

        ///  關閉
        [Input("關閉")]
        public void Close()
        {
            if (!enabled)
                return;

            VoidEvent voidEvent = onPosCloseEnd;
            // Before any Open, angle is zero, so unless posOpenAngle is also zero the reverse
            // close event is chosen.
            if (angle != posOpenAngle)
            {
                voidEvent = onRevCloseEnd;
            }

            DoTween(0, closeTime, voidEvent);
        }

        void DoTween(int endValue, float time, VoidEvent onEnd)
        {
            if (tweener != null)
                tweener.Kill(false);
            tweener = DOTween.To(() => currentTime, t =>
             {
                 currentTime = t;
                 // negative switches from Quaternion.Lerp's shortest path to the InverseLerp turn
                 // below.
                 if(negative)
                     target.localRotation = InverseLerp(Quaternion.Euler(closeAngle), Quaternion.Euler(angle), t);
                 else
                     target.localRotation = Lerp(Quaternion.Euler(closeAngle), Quaternion.Euler(angle), t);
                 },
                 endValue, time).OnComplete(() =>
             {
                 onEnd?.Invoke();
             });
        }

        Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            return Quaternion.Lerp(a, b, t);
        }

        Quaternion InverseLerp(Quaternion a, Quaternion b, float t)
        {
            // The complement of the shortest angle between the rotations. For example, rotations
            // 90° apart give 270°.
            float angle = 360 - Quaternion.Angle(a, b);
            // The step is negated, so progress t scales a turn away from b rather than toward it.
            return Quaternion.RotateTowards(a, b, -angle * t);
        }

        ///  設定正向開啟角度
        [Button("設定正向開啟角度")]
        public void SetPosOpenAngle()
        {
            if (target == null)
                target = transform;

            // Editor button that records the target's current local Euler angles as the forward
            // open angle, using this transform when no target is set.
            posOpenAngle = target.localEulerAngles;
        }

        ///  設定逆向開啟角度
        [Button("設定逆向開啟角度")]
        public void SetRevOpenAngle()
        {
            if (target == null)
                target = transform;

            revOpenAngle = target.localEulerAngles;
        }

        ///  設定關閉角度
        [Button("設定關閉角度")]
        public void SetCloseAnglee()
        {
            if (target == null)
                target = transform;

            // Same capture as the open-angle buttons, stored as the closed angle.
            closeAngle = target.localEulerAngles;
        }
    }
}
