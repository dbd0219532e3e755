/*
 * Node that outputs Time.time multiplied by a serialized factor every frame. For example, factor 2
 * at 3 seconds emits 6.
 */
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  系統時間
    [Node("系統時間")]
    public class SystemTime : MonoBehaviour
    {
        [Output("時間輸出")]
        public FloatEvent onTime;
        [SerializeField] float factor = 1;

        void Update()
        {
            onTime?.Invoke(Time.time * factor);
        }
    }
}
