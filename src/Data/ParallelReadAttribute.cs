using System;

namespace Fenratro.Data
{
    /// <summary>
    /// Marker for structs only; not inherited, and it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    sealed class ParallelReadAttribute : Attribute
    {
        public ParallelReadAttribute()
        {
        }
    }
}
