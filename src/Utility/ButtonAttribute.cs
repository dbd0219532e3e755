using System;

namespace Fenratro.Utility
{
    /// <summary>
    /// Marks a parameterless method that an inspector shows as a button to call it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
    }
}
