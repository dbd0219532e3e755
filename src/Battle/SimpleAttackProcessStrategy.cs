/*
 * Applies a fixed damage value to each living target of a SimpleAttackEventArgs. Each target gets
 * a Hurt event with a DamageInfo, then TakeHP reads info.Value from it. One shared delay follows
 * after all targets, and then the dead are removed together.
 */
using System.Threading.Tasks;
using Fenratro.Data;

namespace Fenratro.Battle
{
    /// <summary>
    /// Resolves a scripted blow: each living target loses exactly the given HP, with no skill,
    /// cost or roll; the dead leave the battle.
    /// </summary>
    public class SimpleAttackProcessStrategy : BattleProcessStrategy
    {
        public SimpleAttackProcessStrategy(BattleController controller, IDataProvider data) : base(controller, data)
        {
        }

        public override async Task Process(AttackEventArgs args)
        {
            // Any other argument type, or a missing target list, ends the process at once, with no
            // delay and no removal.
            if (!(args is SimpleAttackEventArgs simple) || simple.Target == null)
            {
                return;
            }

            var source = simple.Attacker != null ? simple.Attacker.Name : string.Empty;
            foreach (var target in simple.Target)
            {
                // Units already dead are skipped, so they get no event, HP change or hate.
                if (target == null || target.HP <= 0 || target.IsDead)
                {
                    continue;
                }
                var info = new DamageInfo
                {
                    Attacker = simple.Attacker,
                    Target = target,
                    Value = simple.Value,
                };
                target.OnEvent(BattleEventType.Hurt, info);
                TakeHP(target, info.Value, MessageType.Normal, source);
                var animation = GetAnimation(target);
                if (animation != null)
                {
                    animation.Hurt = true;
                }
                if (simple.Attacker != null)
                {
                    // The attacker gains hate equal to the value dealt; a blow with no attacker
                    // adds none.
                    target.AddHate(simple.Attacker, info.Value);
                }
            }

            await Wait(HurtDelay);
            await RemoveDead(simple.Target);
        }
    }
}
