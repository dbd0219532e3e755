using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// A mark on the big map: what it marks (its id and name), its kind and where it stands in the
    /// world.
    /// </summary>
    public interface IMapIcon
    {
        string Id { get; }

        string Name { get; }

        QuestMapIconType IconType { get; }

        Vector3 Position { get; }
    }
}
