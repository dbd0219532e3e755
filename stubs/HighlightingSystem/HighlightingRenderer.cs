// Stand-in for the Highlighting System (not the product): the camera's highlight renderer that the game turns on and off; only enabled is kept and nothing is drawn.
using UnityEngine;

namespace HighlightingSystem
{
    /// <summary>Draws the highlights of highlighted objects on the camera it sits on.</summary>
    public class HighlightingRenderer : MonoBehaviour
    {
    }
}
