using System;

namespace Fenratro.Flow
{
    /// <summary>
    /// An action that takes time; OnComplete reports its end through Completed.
    /// </summary>
    public abstract class RunnableAction : GameAction, IRunnable
    {
        public Action Completed { get; set; }

        public virtual void Start()
        {
            GetValue();
        }

        public virtual void Stop()
        {
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        public virtual void OnComplete()
        {
            Completed?.Invoke();
        }
    }
}
