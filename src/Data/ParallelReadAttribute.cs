using System;

namespace Fenratro.Data
{
    /// <summary>
    /// Marks a table whose rows are read in parallel; not inherited, and it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    sealed class ParallelReadAttribute : Attribute
    {
        public ParallelReadAttribute()
        {
        }
    }
}
