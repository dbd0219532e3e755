// Stand-in for NGSS contact shadows (not the product): the screen-space shadow effect the game turns on and off; only enabled is kept and nothing is drawn.
using UnityEngine;

/// <summary>The screen-space contact shadows on the camera.</summary>
public class NGSS_ContactShadows : MonoBehaviour
{
}
