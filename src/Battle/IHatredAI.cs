using System.Collections.Generic;

namespace Fenratro.Battle
{
    /// <summary>
    /// An AI that keeps a hatred score per unit and prefers the most hated target.
    /// </summary>
    public interface IHatredAI
    {
        IReadOnlyDictionary<BattleUnit, float> Hatred { get; }

        void AddHatred(BattleUnit target, float value);

        /// <summary>
        /// Scales every hatred value by the percentage, e.g. -10 keeps 90% of each.
        /// </summary>
        void AddHatredPercentage(float percentage);
    }
}
