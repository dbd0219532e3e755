// Stand-in for Awesome Technologies' Touch React (not the product): grass bending that the game turns on and off; only enabled is kept and nothing bends.
using UnityEngine;

namespace AwesomeTechnologies.TouchReact
{
    /// <summary>The scene's touch-react system.</summary>
    public class TouchReactSystem : MonoBehaviour
    {
    }

    /// <summary>A collider that bends the grass it touches (the player carries one).</summary>
    public class TouchReactCollider : MonoBehaviour
    {
    }
}
