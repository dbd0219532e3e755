/*
 * Turns the distance reports of an entity's CullingComponent into one-shot enter and leave events
 * for subclasses. OnEnabled looks up the culling component and subscribes both handlers, and
 * OnDisabled removes the same handlers, so the two calls must come in pairs. Enter fires only when
 * the distance drops to or below EnterDistance, and leave fires only when it rises past
 * LeaveDistance.
 */
using Artemis;
using Artemis.Interface;

namespace Fenratro.Features
{
    public abstract class CullingEventComponent : IGameComponent, IComponent
    {
        public readonly float EnterDistance;
        public readonly float LeaveDistance;

        private CullingComponent culling;

        public CullingEventComponent(float enter, float leave)
        {
            this.EnterDistance = enter;
            this.LeaveDistance = leave;
        }

        public virtual void OnEnabled(Entity e)
        {
            culling = e.GetComponent<CullingComponent>();
            if (culling != null)
            {
                culling.OnCullingLevelIncrease += OnCullingLevelIncrease;
                culling.OnCullingLevelDecrease += OnCullingLevelDecrease;
            }
        }

        public virtual void OnDisabled(Entity e)
        {
            if (culling != null)
            {
                culling.OnCullingLevelIncrease -= OnCullingLevelIncrease;
                culling.OnCullingLevelDecrease -= OnCullingLevelDecrease;
            }
        }

        internal void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            // With EnterDistance 30, going from 35 to 30 fires enter because 35 > 30 >= 30. Going
            // from 30 to 25 does not, because the previous distance was already inside.
            if (prevDistance > EnterDistance && EnterDistance >= currDistance)
            {
                OnCullingEnter();
            }
        }

        internal void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            // With LeaveDistance 40, going from 40 to 45 fires leave. Going from 45 to 50 does
            // not, because the previous distance was already outside.
            if (prevDistance <= LeaveDistance && LeaveDistance < currDistance)
            {
                OnCullingLeave();
            }
        }

        protected abstract void OnCullingEnter();

        protected abstract void OnCullingLeave();
    }
}
