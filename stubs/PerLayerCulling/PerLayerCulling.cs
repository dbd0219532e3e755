// Stand-in for the per-layer camera culling asset (not the product): the distance multiplier the game sets is kept; nothing is culled.
using UnityEngine;

namespace UmbraEvolution
{
    /// <summary>Per-layer cull distances on the camera, all scaled by distanceMultiplier.</summary>
    public class PerLayerCulling : MonoBehaviour
    {
        public float distanceMultiplier = 1f;
    }
}
