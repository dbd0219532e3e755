using System;

namespace Fenratro.Animation
{
    /// <summary>
    /// Imports a custom animator event node.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class EventNodeAttribute : Attribute
    {
        /// <summary>
        /// node name
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// Imports a custom animator event node.
        /// </summary>
        public EventNodeAttribute()
        {
            // GetType() here is the attribute's own type, so this default is always
            // "EventNodeAttribute", not the decorated class's name.
            Name = GetType().Name;
        }

        /// <summary>
        /// Imports a custom animator event node.
        /// </summary>
        /// <param name="name">node name</param>
        public EventNodeAttribute(string name)
        {
            Name = name;
        }
    }
}
