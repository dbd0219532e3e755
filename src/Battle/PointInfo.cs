using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// A reachable spot near a target, with what it costs the unit to get there.
    /// </summary>
    public class PointInfo
    {
        public Vector3 position;

        /// <summary> Length of the NavMesh path from the unit to the spot. </summary>
        public float pathLength;

        /// <summary> Horizontal distance from the spot to the target. </summary>
        public float targetDistance;
    }
}
