using System;

namespace Fenratro.VisualScripting
{
    /// <summary>
    /// Marks an output port of a node: a UnityEvent field whose listeners are the inputs wired to
    /// it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class OutputAttribute : Attribute
    {
        public string Name { get; }

        public OutputAttribute(string name)
        {
            Name = name;
        }
    }
}
