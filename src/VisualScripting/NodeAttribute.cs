using System;

namespace Fenratro.VisualScripting
{
    /// <summary>
    /// Marks a component as a visual-scripting node with the name the node editor shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class NodeAttribute : Attribute
    {
        public string Name { get; }

        public NodeAttribute(string name)
        {
            Name = name;
        }
    }
}
