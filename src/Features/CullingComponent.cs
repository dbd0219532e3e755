using System;
using Artemis;
using Artemis.Attributes;

namespace Fenratro.Features
{
    /// <summary>
    /// Places its owner on the culling levels around the player. The culling manager measures the
    /// player's distance to the owner's bounding sphere (Radius) and, when the distance falls into
    /// another level, raises OnCullingLevelIncrease (nearer) or OnCullingLevelDecrease (farther)
    /// with the distances of the levels left and entered.
    /// </summary>
    [ArtemisComponentPool(InitialSize = 5000, ResizeSize = 100, IsResizable = true)]
    public class CullingComponent : ComponentPoolable, IGameComponent
    {
        /// <summary>
        /// The level before the first measurement and beyond the farthest level.
        /// </summary>
        internal const int NoLevel = int.MaxValue;

        public CullingComponent()
        {
            CurrentLevelIndex = NoLevel;
        }

        public event Action<float, float> OnCullingLevelIncrease;

        public event Action<float, float> OnCullingLevelDecrease;

        public Entity Owner { get; private set; }

        /// <summary>
        /// Radius of the bounding sphere around the position; distances are measured to its surface.
        /// </summary>
        public float Radius { get; set; }

        /// <summary>
        /// Index of the current CullingLevel, or int.MaxValue when there is none.
        /// </summary>
        public int CurrentLevelIndex { get; internal set; }

        /// <summary>
        /// Whether the bounding sphere lies in the main camera's view at the last measurement.
        /// </summary>
        public bool Visible { get; internal set; }

        /// <summary>
        /// While set, the level is kept as it is and no event is raised.
        /// </summary>
        public bool StopUpdate { get; set; }

        public void OnEnabled(Entity e)
        {
            Owner = e;
        }

        /// <summary>
        /// A pooled instance is handed out again, so it drops its owner, handlers and level.
        /// </summary>
        public void OnDisabled(Entity e)
        {
            Owner = null;
            OnCullingLevelIncrease = null;
            OnCullingLevelDecrease = null;
            Radius = 0f;
            CurrentLevelIndex = NoLevel;
            Visible = false;
            StopUpdate = false;
        }

        /// <summary>
        /// Moves the component to another level and raises the matching event.
        /// </summary>
        internal void ChangeLevel(int index)
        {
            int previous = CurrentLevelIndex;
            if (previous == index)
            {
                return;
            }
            CurrentLevelIndex = index;
            float prevDistance = CullingManager.GetValueByIndex(previous);
            float currDistance = CullingManager.GetValueByIndex(index);
            if (index < previous)
            {
                OnCullingLevelIncrease?.Invoke(prevDistance, currDistance);
            }
            else
            {
                OnCullingLevelDecrease?.Invoke(prevDistance, currDistance);
            }
        }
    }
}
