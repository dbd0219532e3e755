using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// Keeps culling components at their positions and sorts them onto the culling levels by the
    /// player's distance (CullingManager).
    /// </summary>
    public interface ICullingManager
    {
        /// <summary>
        /// While false the levels stay as they are (for example during a battle).
        /// </summary>
        bool Enabled { get; set; }

        void Add(CullingComponent component, Vector3 position);

        void Remove(CullingComponent component);

        void Update(CullingComponent component, Vector3 position);

        /// <summary>
        /// Measures every component against the player once; called each frame by the boot.
        /// </summary>
        void Update();

        /// <summary>
        /// The components at the level or nearer.
        /// </summary>
        IEnumerable<CullingComponent> Query(CullingLevel level);
    }
}
