using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// Something shown on the map: its id, its name and where it is.
    /// </summary>
    public interface IMapInfoBase
    {
        string Id { get; }

        string Name { get; }

        Vector3 Position { get; }
    }
}
