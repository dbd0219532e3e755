// Stand-in for the Artemis entity-component-system library (not the library): the attributes that InitializeAll scans for.
using System;

namespace Artemis.Attributes
{
    /// <summary>Marks an IEntityTemplate that EntityWorld.CreateEntityFromTemplate finds by this name.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ArtemisEntityTemplate : Attribute
    {
        public ArtemisEntityTemplate(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Marks an EntitySystem (with a parameterless constructor) that InitializeAll creates and adds.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ArtemisEntitySystem : Attribute
    {
    }

    /// <summary>Sizes the pool of a ComponentPoolable: filled with InitialSize on first use, then grown by ResizeSize.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ArtemisComponentPool : Attribute
    {
        public int InitialSize { get; set; } = 10;

        public int ResizeSize { get; set; } = 10;

        public bool IsResizable { get; set; } = true;
    }
}
