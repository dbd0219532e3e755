using System;
using Artemis;
using Artemis.Attributes;
using Fenratro.Flow;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The events an NPC's behaviour graph listens to (its event nodes find them by name: Click,
    /// PlayerEnter, PlayerLeave, StealFail, StealSuccess, Weather, Time, Quest). The graph given to
    /// ReSetBehaviour gets the owner as its "Entity" variable and is hooked while the player is
    /// within NpcVisible range, so only NPCs near the player react.
    /// </summary>
    [ArtemisComponentPool(InitialSize = 5000, ResizeSize = 100, IsResizable = true)]
    public class InteractiveComponent : ComponentPoolable, IGameComponent, ICullingEventComponent
    {
        public Action<float, float> OnCullingIncreaseDelegate;
        public Action<float, float> OnCullingDecreaseDelegate;

        private BaseFlowGraph behaviour;
        private bool registered;
        private bool inCulling;
        private bool playerEntered;

        public InteractiveComponent()
        {
            // Kept once, so the handler added to a culling component can be removed again.
            OnCullingIncreaseDelegate = OnCullingLevelIncrease;
            OnCullingDecreaseDelegate = OnCullingLevelDecrease;
        }

        public event Action<GameObject> ClickEvent;

        public event Action PlayerEnterEvent;

        public event Action PlayerLeaveEvent;

        public event Action StealFailEvent;

        public event Action StealSuccessEvent;

        public event Action<int> WeatherEvent;

        public event Action<DateTime> TimeEvent;

        public event Action QuestEvent;

        private Entity owner;

        /// <summary>
        /// Swaps the behaviour graph: the old one is unhooked, the new one hooked at once when the
        /// owner is already in range.
        /// </summary>
        public void ReSetBehaviour(BaseFlowGraph graph)
        {
            if (ReferenceEquals(behaviour, graph))
            {
                return;
            }
            Unregister();
            behaviour = graph;
            if (inCulling)
            {
                Register();
            }
        }

        public void OnClick(GameObject target)
        {
            ClickEvent?.Invoke(target);
        }

        public void OnPlayerEnter()
        {
            playerEntered = true;
            PlayerEnterEvent?.Invoke();
        }

        public void OnPlayerLeave()
        {
            playerEntered = false;
            PlayerLeaveEvent?.Invoke();
        }

        public void OnSteal(bool success)
        {
            (success ? StealSuccessEvent : StealFailEvent)?.Invoke();
        }

        public void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            float visible = CullingManager.GetValueByLevel(CullingLevel.NpcVisible);
            if (prevDistance > visible && visible >= currDistance)
            {
                inCulling = true;
                Register();
            }
        }

        public void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            float visible = CullingManager.GetValueByLevel(CullingLevel.NpcVisible);
            if (prevDistance <= visible && visible < currDistance)
            {
                inCulling = false;
                // A player still counted as near is let go before the graph stops listening.
                if (playerEntered)
                {
                    OnPlayerLeave();
                }
                Unregister();
            }
        }

        public void OnEnabled(Entity e)
        {
            owner = e;
            if (inCulling)
            {
                Register();
            }
        }

        /// <summary>
        /// The pooled instance is handed out again, so it lets go of the graph and every listener.
        /// </summary>
        public void OnDisabled(Entity e)
        {
            Unregister();
            owner = null;
            behaviour = null;
            inCulling = false;
            playerEntered = false;
            ClickEvent = null;
            PlayerEnterEvent = null;
            PlayerLeaveEvent = null;
            StealFailEvent = null;
            StealSuccessEvent = null;
            WeatherEvent = null;
            TimeEvent = null;
            QuestEvent = null;
        }

        private void Register()
        {
            // The event nodes look this component up through the graph's Entity variable.
            if (registered || behaviour == null || behaviour.Output == null || owner == null)
            {
                return;
            }
            behaviour.AddVariableIfNotFound<Entity>().SetValue(owner);
            behaviour.RegisterEvent();
            registered = true;
        }

        private void Unregister()
        {
            if (!registered)
            {
                return;
            }
            registered = false;
            behaviour.UnregisterEvent();
        }
    }
}
