/*
 * Base for pooled components that own a scene GameObject whose life follows the entity's culling
 * distance. The constructor binds both culling delegates to the abstract handlers, so a template
 * can subscribe them to a CullingComponent before the component is enabled. OnEnabled records the
 * owner and sets player enter and leave callbacks that forward to Game.PlayerFSM when it is
 * non-null. OnDisabled destroys the object and clears the per-entity state so the pooled instance
 * can be reused.
 */
using Artemis;
using Artemis.Interface;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Features
{
    public abstract class ObjectComponent : ComponentPoolable, IGameComponent, ICullingEventComponent
    {
        public Entity Owner { private set; get; }
        public GameObject Object { protected set; get; }
        public bool InCulling { protected set; get; }
        public System.Action<float, float> OnCullingIncreaseDelegate;
        public System.Action<float, float> OnCullingDecreaseDelegate;

        internal System.Action<string, Entity> OnCreated;
        internal System.Action<string, Entity> OnDestroy;
        protected bool objLoading = false;
        internal System.Action<Entity> PlayerEnter;
        internal System.Action<Entity> PlayerLeave;
        protected Fenratro.Utility.Preloader loader;
        public ObjectComponent()
        {
            // Storing the delegates keeps one instance per component, so the same reference can be
            // added to and later removed from the culling events.
            OnCullingIncreaseDelegate = OnCullingLevelIncrease;
            OnCullingDecreaseDelegate = OnCullingLevelDecrease;
        }
        public abstract void OnCullingLevelIncrease(float prevDistance, float currDistance);
        public abstract void OnCullingLevelDecrease(float prevDistance, float currDistance);
        protected float CullValue(CullingLevel level) =>
            CullingManager.GetValueByLevel(level);
        public virtual void OnEnabled(Entity e)
        {
            Owner = e;
            PlayerEnter = entity => Game.PlayerFSM?.OnPlayerEnter(entity);
            PlayerLeave = entity => Game.PlayerFSM?.OnPlayerLeave(entity);
        }

        public virtual void OnDisabled(Entity e)
        {
            ObjectDestroy();

            Owner = null;
            Object = null;
            InCulling = false;
            objLoading = false;
            PlayerEnter = null;
            PlayerLeave = null;
            OnCreated = null;
            OnDestroy = null;
            loader = null;
        }

        public virtual void ObjectReset()
        {
            Logger.Log("重整Oobject");
            // Brings the object in line with CheckCondition. An existing object whose condition no
            // longer holds is destroyed, and a missing object is created when the condition holds.
            // In every other case nothing changes.
            if (Object != null)
            {
                if (!CheckCondition())
                {
                    ObjectDestroy();
                }
            }
            else
            {
                if (CheckCondition())
                {
                    CreateObject();
                }
            }
        }

        protected abstract bool CheckCondition();

        public abstract void CreateObject();

        internal virtual void ObjectDestroy()
        { }

    }
}
