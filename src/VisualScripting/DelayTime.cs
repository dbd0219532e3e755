/*
 * Timer node. StartDelay picks a timeout between the minimum and maximum delay, and Update
 * accumulates frame time until that timeout is reached, then raises onEnded once. ResetTime stops
 * the timer without firing.
 */
using System;
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [Node("延遲時間")]
    public class DelayTime : MonoBehaviour
    {
        [Argument("最小延遲")]
        public float minaTimeOut;
        [Argument("最大延遲")]
        public float maxTimeOut;
        [Output("結束後")]
        public VoidEvent onEnded;

        private float startTime;
        private float timeOut;
        private bool  start;

        [Input("開始")]
        public void StartDelay()
        {
            // A disabled component ignores the start request entirely rather than holding it.
            if (!enabled)
                return;
            
            ResetTime();
            start   = true;
            timeOut = maxTimeOut;
            // When both bounds are equal, the fixed maximum is used and the random generator is
            // left untouched. For example, min 1 and max 3 give a timeout anywhere from 1 to 3.
            if (maxTimeOut != minaTimeOut)
            {
                // Reseeds Unity's global random state from a fresh Guid hash, which also changes
                // the sequence any other UnityEngine.Random user sees.
                UnityEngine.Random.InitState(Guid.NewGuid().GetHashCode());
                timeOut = UnityEngine.Random.Range(minaTimeOut, maxTimeOut);
            }
        }

        [Input("重置時間")]
        public void ResetTime()
        {
            if (!enabled)
                return;
            
            startTime = 0;
            start     = false;
        }

        private void Update()
        {
            if (!start || !enabled)
                return;
            var dt = Time.deltaTime;
            // Uses scaled frame time, so the delay stretches or pauses with Time.timeScale.
            startTime += dt;
            if (startTime >= timeOut)
            {
                onEnded?.Invoke();
                start = false;
            }
        }
    }
}
