using System;

namespace Fenratro.Events
{
    /// <summary>
    /// The one handler of T that the router always calls: creating it makes it the router's handler
    /// of T, in place of any earlier one.
    /// </summary>
    public abstract class GlobalEventHandler<T> : IEventListener<T> where T : EventArgs
    {
        protected GlobalEventHandler(EventRouter router)
        {
            router.SetGlobalHandler(typeof(T), this);
        }

        public abstract void OnEvent(T e);

        void IEventListener.OnEvent(EventArgs e)
        {
            OnEvent(e as T);
        }
    }
}
