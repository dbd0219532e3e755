using Artemis.Interface;

namespace Fenratro.Features
{
    /// <summary>
    /// A component that follows the culling level of its entity. Both distances are those of the
    /// levels left and entered: Increase when the player comes nearer, Decrease when the player
    /// moves away.
    /// </summary>
    public interface ICullingEventComponent : IComponent
    {
        void OnCullingLevelIncrease(float prevDistance, float currDistance);

        void OnCullingLevelDecrease(float prevDistance, float currDistance);
    }
}
