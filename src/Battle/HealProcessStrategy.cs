/*
 * Resolves a healing or supporting skill on allies or the caster. After the caster and cost
 * checks, it plays the skill on the targets picked around the caster. For each target still alive,
 * it works out an amount with GetHeal. Scripts may change that amount through the Heal event
 * before HP is given, and the skill's buffs are added either way. The HP changes are gathered as
 * Damage records and handed to EndAttack.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// Resolves a skill on allies or on the caster: pays AP and MP, plays the skill, gives each
    /// target the HP of the skill's formula (or its base value; none when both are 0) and adds the
    /// skill's buffs.
    /// </summary>
    public class HealProcessStrategy : BattleProcessStrategy
    {
        public HealProcessStrategy(BattleController controller, IDataProvider data) : base(controller, data)
        {
        }

        public override async Task Process(AttackEventArgs args)
        {
            var caster = args.Attacker;
            var skill = args.Skill;
            // The counter-attack flag is taken before any check and later passed to PayCost.
            var isCounterAttack = controller.TakeCounterAttack(args);
            // The caster must still be alive and must still be in the controller's unit list.
            if (caster == null || skill == null || caster.HP <= 0 || caster.IsDead || !controller.Unit.Contains(caster))
            {
                return;
            }
            if (!PayCost(args, isCounterAttack))
            {
                return;
            }

            Face(caster, args.Point);
            // Targets are collected around the caster's own position, not around the aimed point.
            var targets = CollectTargets(caster, caster.Position, args.Point, skill);

            controller.Print(caster, "MsgLaunch", skill.Name);
            caster.OnEvent(BattleEventType.BeginAttack, args);
            controller.OnEvent(BattleEventType.BeginAttack, caster, args);

            // Effect targets are set before PlaySkill so the playback can use them.
            SetEffectTargets(targets);
            await PlaySkill(caster, skill);

            var damages = new List<Damage>();
            foreach (var target in targets)
            {
                // A target that died before its turn is skipped: it gets neither HP nor buffs.
                if (target.HP <= 0 || target.IsDead)
                {
                    continue;
                }
                var info = new DamageInfo
                {
                    Attacker = caster,
                    Target = target,
                    Skill = skill,
                    Value = Mathf.Abs(Mathf.RoundToInt(GetHeal(caster, target, skill))),
                };
                target.OnEvent(BattleEventType.Heal, info);

                // Only a positive Value is applied. A script that sets it to 0 cancels the HP
                // gain, but the buffs below are still added.
                if (info.Value > 0)
                {
                    var gained = GiveHP(target, info.Value, skill.Name);
                    // The record stores the HP actually gained, as a negative number, following
                    // the Damage convention.
                    damages.Add(new Damage { Target = target, Value = -gained, Type = MessageType.Heal });
                }
                ApplySkillBuffers(skill, target);
            }

            caster.OnEvent(BattleEventType.EndAttack, args, damages.ToArray());
            controller.OnEvent(BattleEventType.EndAttack, caster, args);
            await Wait(HurtDelay);
        }

        private static float GetHeal(BattleUnit caster, BattleUnit target, ISkillNode skill)
        {
            // Only a SkillNodeItem has a base value. For other skills it is 0.
            var basic = (skill as SkillNodeItem)?.BasicAttack ?? 0;
            if (skill.AttackFormula == null)
            {
                return basic;
            }
            // Both units are written into the shared formula script right before Evaluate: the
            // caster without a prefix and the target under "T".
            Helper.ApplyBattleUnitProperties(Formula.SharedScript, caster, string.Empty);
            Helper.ApplyBattleUnitProperties(Formula.SharedScript, target, "T");
            // The base value is passed to the formula as BasicAttack.
            return skill.AttackFormula.Evaluate(("BasicAttack", basic));
        }
    }
}
