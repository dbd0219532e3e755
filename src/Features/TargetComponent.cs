using System.Collections.Generic;
using Artemis.Interface;
using Fenratro.Data;

namespace Fenratro.Features
{
    /// <summary>
    /// What the player can do to an entity when targeting it, one action per click type.
    /// </summary>
    public class TargetComponent : IComponent
    {
        public Dictionary<MouseClickType, ITargetAction> ActionList { get; set; } = new Dictionary<MouseClickType, ITargetAction>();
    }
}
