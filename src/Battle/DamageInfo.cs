using Fenratro.Data;
using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
    /// <summary>
    /// One blow of a skill on one target while it is worked out. Scripts get it with the Attack
    /// (attacker) and Hurt or Heal (target) events, before it is applied, and may change Value or
    /// the flags.
    /// </summary>
    [MoonSharpUserData]
    public class DamageInfo
    {
        public BattleUnit Attacker { get; set; }

        public BattleUnit Target { get; set; }

        public ISkillNode Skill { get; set; }

        /// <summary> HP taken (or given back, for a heal). </summary>
        public int Value { get; set; }

        public bool IsCritical { get; set; }

        public bool IsDodge { get; set; }

        /// <summary> A feint: the target can neither release the force nor counter. </summary>
        public bool IsTrick { get; set; }

        /// <summary> The target released the force and took half. </summary>
        public bool IsRelease { get; set; }

        /// <summary> The second blow of a combo. </summary>
        public bool IsCombo { get; set; }

        public bool IsCounterAttack { get; set; }

        public override string ToString()
        {
            return $"{Attacker} -> {Target} {Skill} {Value}";
        }
    }
}
