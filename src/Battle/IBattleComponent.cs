using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// Anything that stands on the battlefield and can be measured against, e.g. by the AI.
    /// </summary>
    public interface IBattleComponent
    {
        Vector3 Position { get; }
    }
}
