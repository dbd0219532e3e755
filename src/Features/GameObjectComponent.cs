using Artemis.Interface;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The scene object that stands for an entity.
    /// </summary>
    public class GameObjectComponent : IComponent
    {
        public GameObject Object { get; set; }
    }
}
