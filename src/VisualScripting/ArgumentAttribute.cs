using System;

namespace Fenratro.VisualScripting
{
    /// <summary>
    /// Marks a field of a node that the node editor shows as a setting.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class ArgumentAttribute : Attribute
    {
        public string Name { get; }

        public ArgumentAttribute(string name)
        {
            Name = name;
        }
    }
}
