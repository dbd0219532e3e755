using System;
using UnityEngine;

namespace Fenratro
{
    /// <summary>
    /// Calls its action once, the given seconds of game time after Start; Stop cancels it.
    /// </summary>
    public class Timer
    {
        private readonly float seconds;
        private readonly Action action;
        private Coroutine running;

        public Timer(float seconds, Action action)
        {
            this.seconds = seconds;
            this.action = action;
        }

        public void Start()
        {
            Stop();
            running = Game.Updater.DelayInvoke(() =>
            {
                running = null;
                action();
            }, seconds);
        }

        public void Stop()
        {
            if (running != null)
                Game.Updater.StopCoroutine(running);
            running = null;
        }
    }
}
