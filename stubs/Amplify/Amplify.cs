// Stand-in for Amplify Occlusion and Amplify Bloom (not the products): camera effects the game turns on and off; only enabled is kept and nothing is drawn.
using UnityEngine;

/// <summary>The ambient-occlusion effect on the camera.</summary>
public class AmplifyOcclusionBase : MonoBehaviour
{
}

namespace AmplifyBloom
{
    /// <summary>The bloom effect on the camera.</summary>
    public class AmplifyBloomBase : MonoBehaviour
    {
    }
}
