/*
 * Node that, while started, reports each frame the distance between the Trigger's transform and
 * the Collider object's transform through onDistanceChange. StartDetection and EndDetection gate
 * this per-frame output.
 */
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  距離偵測
    [Node("距離偵測")]
    public class DistanceDetection : MonoBehaviour
    {
        /// 偵測到的目標
        [Input("偵測到的目標")] public Collider Trigger { get; set; }
        /// 碰撞體
        [Input("碰撞體")]     public GameObject Collider { get; set; }
        [Output("距離改變")]
        public FloatEvent onDistanceChange;
        bool start;

        ///  開始偵測距離
        [Input("開始偵測距離")]
        public void StartDetection()
        {
            start = true;
        }

        ///  結束偵測距離
        [Input("結束偵測距離")]
        public void EndDetection()
        {
            start = false;
        }

        private void Update()
        {    
            // Nothing is emitted until both inputs are set, even after StartDetection.
            if (!start || Trigger == null || Collider == null)
                return;
            var distance = Vector3.Distance(Trigger.transform.position, Collider.transform.position);
            onDistanceChange?.Invoke(distance);
        }
    }
}
