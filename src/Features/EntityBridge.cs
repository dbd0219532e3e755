using Artemis;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// Leads from a scene object back to the entity it stands for.
    /// </summary>
    public class EntityBridge : MonoBehaviour
    {
        public Entity Entity { get; set; }
    }
}
