// Stand-in for Deluxe Eye Adaptation (not the product): the camera effect the game turns on and off; only enabled is kept and nothing is drawn.
using UnityEngine;

/// <summary>The eye-adaptation effect on the camera.</summary>
public class DeluxeEyeAdaptation : MonoBehaviour
{
}
