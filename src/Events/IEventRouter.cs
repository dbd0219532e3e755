using System;

namespace Fenratro.Events
{
    /// <summary>
    /// Delivers game events to the listeners of their event-args type.
    /// </summary>
    public interface IEventRouter
    {
        void Send<T>(T e, bool queued = false) where T : EventArgs;

        void AddListener(IEventListener listener);

        void RemoveListener(IEventListener listener);
    }
}
