using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro
{
    /// <summary>
    /// The game's frame driver on the root object: it runs actions in the next frame and after a
    /// delay, and coroutines for the objects that are not MonoBehaviours.
    /// </summary>
    public class UpdaterManager : MonoBehaviour, ICoroutineRunner
    {
        /// <summary>
        /// Actions waiting for the next frame, each run once.
        /// </summary>
        public class Updater
        {
            private readonly List<Action> pending = new List<Action>();

            public void RunOnce(Action action)
            {
                pending.Add(action);
            }

            public void Remove(Action action)
            {
                pending.Remove(action);
            }

            internal void Run()
            {
                var actions = pending.ToArray();
                pending.Clear();
                foreach (var action in actions)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }
                }
            }
        }

        public Updater Frame { get; } = new Updater();

        private void Update()
        {
            Frame.Run();
        }

        public Coroutine Delay(Action action, float seconds)
        {
            return DelayInvoke(action, seconds);
        }

        public Coroutine DelayInvoke(Action action, float seconds)
        {
            return StartCoroutine(Invoking(action, seconds));
        }

        private IEnumerator Invoking(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
