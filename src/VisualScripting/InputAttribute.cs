using System;

namespace Fenratro.VisualScripting
{
    /// <summary>
    /// Marks an input port of a node: a method that an output event calls, or a property it sets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class InputAttribute : Attribute
    {
        public string Name { get; }

        public InputAttribute(string name)
        {
            Name = name;
        }
    }
}
