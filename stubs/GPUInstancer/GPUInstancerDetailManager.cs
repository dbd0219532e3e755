// Stand-in for GPU Instancer (not the product): the detail manager the game turns on and off for far vegetation; only enabled is kept and nothing is drawn.
using UnityEngine;

namespace GPUInstancer
{
    /// <summary>Draws the terrain's detail objects (far vegetation) by instancing.</summary>
    public class GPUInstancerDetailManager : MonoBehaviour
    {
    }
}
