// Stand-in for the Artemis entity-component-system library (not the library): pooled components and component types.
using System;
using System.Collections.Generic;
using System.Reflection;
using Artemis.Attributes;
using Artemis.Interface;

namespace Artemis
{
    /// <summary>
    /// A component handed out by EntityWorld.GetComponentFromPool; once removed from its entity it
    /// goes back to its pool and is handed out again.
    /// </summary>
    public abstract class ComponentPoolable : IComponent
    {
        internal ComponentPool Pool;
        internal bool InPool;
    }

    /// <summary>The identity of a component type, as given by ComponentTypeManager.</summary>
    public sealed class ComponentType
    {
        internal ComponentType(int id, Type type)
        {
            Id = id;
            Type = type;
        }

        public int Id { get; }

        public Type Type { get; }
    }

    internal sealed class ComponentPool
    {
        private readonly Type type;
        private readonly ArtemisComponentPool settings;
        private readonly Stack<ComponentPoolable> free = new Stack<ComponentPoolable>();
        private int created;

        internal ComponentPool(Type type)
        {
            this.type = type;
            settings = type.GetCustomAttribute<ArtemisComponentPool>() ?? new ArtemisComponentPool();
        }

        internal ComponentPoolable Get()
        {
            while (true)
            {
                while (free.Count > 0)
                {
                    // An instance re-added to an entity without the pool stays on the stack but is
                    // no longer InPool, so it is skipped.
                    ComponentPoolable component = free.Pop();
                    if (component.InPool)
                    {
                        component.InPool = false;
                        return component;
                    }
                }
                Grow();
            }
        }

        internal void Return(ComponentPoolable component)
        {
            if (component.InPool)
            {
                return;
            }
            component.InPool = true;
            free.Push(component);
        }

        private void Grow()
        {
            if (created > 0 && !settings.IsResizable)
            {
                throw new InvalidOperationException("The component pool of " + type.FullName + " is empty and not resizable (InitialSize " + settings.InitialSize + ").");
            }
            int count = Math.Max(1, created == 0 ? settings.InitialSize : settings.ResizeSize);
            for (int i = 0; i < count; i++)
            {
                var component = (ComponentPoolable)Activator.CreateInstance(type);
                component.Pool = this;
                created++;
                Return(component);
            }
        }
    }
}

namespace Artemis.Manager
{
    /// <summary>Gives each component type one ComponentType, numbered in order of first request.</summary>
    public static class ComponentTypeManager
    {
        private static readonly Dictionary<Type, ComponentType> types = new Dictionary<Type, ComponentType>();

        public static ComponentType GetTypeFor(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (!typeof(IComponent).IsAssignableFrom(type))
            {
                throw new ArgumentException(type.FullName + " is not an IComponent.", nameof(type));
            }
            lock (types)
            {
                ComponentType componentType;
                if (!types.TryGetValue(type, out componentType))
                {
                    componentType = new ComponentType(types.Count, type);
                    types.Add(type, componentType);
                }
                return componentType;
            }
        }
    }
}
