using System.Collections.Generic;
using Artemis;
using Fenratro.Features;

namespace Fenratro.Battle
{
    /// <summary>
    /// Builds the roster of a battle: who takes part, on which side and where.
    /// </summary>
    public interface IBattleFactory
    {
        IEnumerable<BattleCreateInfo> GenerateBattleCreateInfo(BattleConfig config, IEnumerable<CullingComponent> culling);

        BattleCreateInfo GenerateBattleCreateInfo(Entity entity);
    }
}
