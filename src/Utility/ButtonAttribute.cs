using System;

namespace Fenratro.Utility
{
    /// <summary>
    /// Marks a parameterless method that an inspector shows as a button to call it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public string Label { get; private set; }

        public ButtonAttribute()
        {
        }

        public ButtonAttribute(string label)
        {
            Label = label;
        }
    }
}
