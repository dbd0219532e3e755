/*
 * Counts down on a Timer and completes through OnComplete when it fires. Pause stops the timer and
 * keeps the time left, Resume waits out that rest on a new timer, and Stop drops the timer.
 */
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Waits: complete after the given seconds of game time; a pause holds the time left.
    /// </summary>
    [Description("Movie/等待時間")]
    public class TimerAction : RunnableAction
    {
        [InputField("等待時間(秒)", true)]
        public float time;

        private Timer timer;
        private float remaining;
        private float startedAt;
        private bool paused;

        public override bool GetValue()
        {
            Wait(time);
            return base.GetValue();
        }

        private void Wait(float seconds)
        {
            // A running timer is stopped before the new one replaces it.
            timer?.Stop();
            remaining = seconds;
            startedAt = Time.time;
            timer = new Timer(seconds, () =>
            {
                // Clearing the field first lets a later Pause find nothing to stop.
                timer = null;
                OnComplete();
            });
            timer.Start();
        }

        public override void Pause()
        {
            if (timer == null)
            {
                return;
            }
            timer.Stop();
            timer = null;
            paused = true;
            // A 10 s wait paused after 4 s keeps 6 s; the rest is never below 0.
            remaining = Mathf.Max(0f, remaining - (Time.time - startedAt));
        }

        public override void Resume()
        {
            if (paused)
            {
                paused = false;
                Wait(remaining);
            }
        }

        public override void Stop()
        {
            timer?.Stop();
            timer = null;
            paused = false;
        }

        public override string ToString()
        {
            return "等待 " + time + " 秒";
        }
    }
}
