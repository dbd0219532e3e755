using System;

namespace Fenratro.Events
{
    /// <summary>
    /// A receiver of the events that the EventRouter sends.
    /// </summary>
    public interface IEventListener
    {
        void OnEvent(EventArgs e);
    }

    /// <summary>
    /// A receiver of one event-args type; EventRouter.AddListener routes each T to it.
    /// </summary>
    public interface IEventListener<T> : IEventListener where T : EventArgs
    {
        void OnEvent(T e);
    }
}
