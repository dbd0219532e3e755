using System;

namespace Fenratro.Utility
{
    /// <summary>
    /// Marks a method whose run is a profiler sample, as Extensions.Sample marks a block.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public class SampleAttribute : Attribute
    {
    }
}
