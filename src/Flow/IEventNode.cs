namespace Fenratro.Flow
{
    /// <summary>
    /// A node that subscribes to an event when its graph registers its events.
    /// </summary>
    public interface IEventNode
    {
        void Register();

        void Unregister();
    }
}
