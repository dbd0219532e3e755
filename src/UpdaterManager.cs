using UnityEngine;

namespace Fenratro
{
    /// <summary>
    /// The game's frame driver on the root object: it runs coroutines for the objects that are not
    /// MonoBehaviours.
    /// </summary>
    public class UpdaterManager : MonoBehaviour, ICoroutineRunner
    {
    }
}
