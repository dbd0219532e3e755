// Stand-in for Beautify (not the product): the camera effect the game turns on and off; only enabled is kept and nothing is drawn.
using UnityEngine;

namespace BeautifyEffect
{
    /// <summary>The Beautify effect on the camera.</summary>
    public class Beautify : MonoBehaviour
    {
    }
}
