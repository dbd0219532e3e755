using System;

namespace Fenratro.Flow
{
    /// <summary>
    /// An action that takes time: it is started, can be paused, resumed and stopped, and calls
    /// Completed when it ends.
    /// </summary>
    public interface IRunnable
    {
        Action Completed { get; set; }

        void Start();

        void Stop();

        void Pause();

        void Resume();

        void OnComplete();
    }
}
