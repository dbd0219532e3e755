using System;

namespace Fenratro.Data
{
    /// <summary>
    /// An Item type that is not a table of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class Hidden : Attribute
    {
    }

    /// <summary>
    /// An Item type whose table is the JSON file Config/{type name}.json, a map from Id to row.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class JsonConfig : Attribute
    {
    }
}
