using Artemis;
using Artemis.Interface;

namespace Fenratro.Features
{
    /// <summary>
    /// A component that hears when it joins and leaves an entity: the entity calls OnEnabled when
    /// the component is added and OnDisabled when it is removed (also when the entity is deleted),
    /// so it can keep its owner and, if pooled, clear its state before reuse.
    /// </summary>
    public interface IGameComponent : IComponent
    {
        void OnEnabled(Entity e);

        void OnDisabled(Entity e);
    }
}
