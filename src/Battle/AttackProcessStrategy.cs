using System.Collections.Generic;
using System.Threading.Tasks;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// Resolves a skill against enemies: pays AP and MP, plays the skill, then for each target
    /// works out the blow (dodge, feint, critical, release of force, debuffs, difficulty), applies
    /// it with the skill's buffs and knock-back, rolls a combo and the target's counter-attack,
    /// and lets the dead leave.
    /// </summary>
    public class AttackProcessStrategy : BattleProcessStrategy
    {
        /// <summary> A critical blow deals this many times the damage. </summary>
        protected const float CriticalFactor = 1.5f;

        /// <summary> Releasing the force keeps this share of the damage. </summary>
        protected const float ReleaseFactor = 0.5f;

        /// <summary> Distance a forced knock-back pushes when the skill has none. </summary>
        protected const float ForcedPushDistance = 1f;

        public AttackProcessStrategy(BattleController controller, IDataProvider data) : base(controller, data)
        {
        }

        /// <summary>
        /// Takes the counter-attack mark; answers whether the attacker, alive and on the field,
        /// paid the skill's cost, and then turns it to the aimed point.
        /// </summary>
        protected bool Begin(AttackEventArgs args, out bool isCounterAttack)
        {
            var attacker = args.Attacker;
            isCounterAttack = controller.TakeCounterAttack(args);
            if (attacker == null || args.Skill == null || attacker.HP <= 0 || attacker.IsDead || !controller.Unit.Contains(attacker))
            {
                return false;
            }
            if (!PayCost(args, isCounterAttack))
            {
                return false;
            }

            Face(attacker, args.Point);
            return true;
        }

        public override async Task Process(AttackEventArgs args)
        {
            bool isCounterAttack;
            if (!Begin(args, out isCounterAttack))
            {
                return;
            }
            var targets = CollectTargets(args.Attacker, args.Attacker.Position, args.Point, args.Skill);
            await Strike(args, targets, isCounterAttack);
        }

        /// <summary>
        /// Plays the skill and hits the targets (already chosen), with the events before and after.
        /// </summary>
        protected async Task Strike(AttackEventArgs args, List<BattleUnit> targets, bool isCounterAttack)
        {
            var attacker = args.Attacker;
            var skill = args.Skill;

            controller.Print(attacker, "MsgLaunch", skill.Name);
            attacker.OnEvent(BattleEventType.BeginAttack, args);
            controller.OnEvent(BattleEventType.BeginAttack, attacker, args);

            SetEffectTargets(targets);
            await PlaySkill(attacker, skill);

            var damages = new List<Damage>();
            foreach (var target in targets)
            {
                if (target.HP <= 0 || target.IsDead)
                {
                    continue;
                }
                var info = await Hit(args, target, isCounterAttack, false, damages);

                // A combo strikes once more, unless the first blow was dodged or killed.
                if (!info.IsDodge && target.HP > 0 && RollCombo(attacker))
                {
                    PrintOutcome(attacker, MessageType.Combo);
                    await PlaySkill(attacker, skill);
                    await Hit(args, target, isCounterAttack, true, damages);
                }

                if (args.NeedCounterAttack && !isCounterAttack && !info.IsTrick)
                {
                    TryCounterAttack(attacker, target);
                }
            }

            // Fighting while injured reopens the wound.
            LoseHPByInjury(attacker, skill);

            attacker.OnEvent(BattleEventType.EndAttack, args, damages.ToArray());
            controller.OnEvent(BattleEventType.EndAttack, attacker, args);

            await RemoveDead(targets);
            await RemoveDead(new[] { attacker });
        }

        /// <summary>
        /// Works out and applies one blow on one target.
        /// </summary>
        private async Task<DamageInfo> Hit(AttackEventArgs args, BattleUnit target, bool isCounterAttack, bool isCombo, List<Damage> damages)
        {
            var attacker = args.Attacker;
            var skill = args.Skill;
            var info = new DamageInfo
            {
                Attacker = attacker,
                Target = target,
                Skill = skill,
                IsCombo = isCombo,
                IsCounterAttack = isCounterAttack,
            };

            Face(target, attacker.Position);

            // The faster side feints the slower, and the slower may be dodged by the faster.
            var speedGap = (target.Qinggong - attacker.Qinggong) / 5f;
            info.IsDodge = controller.isForceDodge || Roll(Mathf.Clamp(speedGap, 0, 30));
            if (info.IsDodge)
            {
                PrintOutcome(target, MessageType.Dodge);
                var dodge = GetAnimation(target);
                if (dodge != null)
                {
                    dodge.Dodge = true;
                }
                await Wait(HurtDelay);
                return info;
            }
            info.IsTrick = controller.isForceTrick || Roll(Mathf.Clamp(-speedGap, 0, 30));
            if (info.IsTrick)
            {
                PrintOutcome(attacker, MessageType.Trick);
            }

            // A blow that lands always hurts a little.
            info.Value = Mathf.Max(1, Mathf.RoundToInt(GetDamage(attacker, target, skill)));

            // Sprained all the way, the attacker cannot land a critical blow.
            if (attacker.GetDebufferAccumulate(BattleProperty.Sprained) != Accumulate.All
                && (controller.isForceCritical || Roll(Value(attacker, BattleProperty.Critical))))
            {
                info.IsCritical = true;
                info.Value = Mathf.RoundToInt(info.Value * CriticalFactor);
            }

            // Confused all the way, the target cannot release the force; a feint gets past it.
            if (!info.IsTrick && target.GetDebufferAccumulate(BattleProperty.Confused) != Accumulate.All
                && (controller.isForceRelease || Roll(Value(target, BattleProperty.Release))))
            {
                info.IsRelease = true;
                info.Value = Mathf.RoundToInt(info.Value * ReleaseFactor);
                PrintOutcome(target, MessageType.Release);
            }

            attacker.OnEvent(BattleEventType.Attack, info);
            target.OnEvent(BattleEventType.Hurt, info);

            var type = info.IsCritical ? MessageType.Critical : MessageType.Normal;
            var lost = TakeHP(target, info.Value, type, skill.Name);
            damages.Add(new Damage { Target = target, Value = lost, Type = type });

            var animation = GetAnimation(target);
            if (animation != null)
            {
                if (info.IsCritical)
                {
                    animation.CritHurt = true;
                }
                else
                {
                    animation.Hurt = true;
                }
            }

            // The one hurt hates the one who hurt it.
            target.AddHate(attacker, lost);

            if (target.HP > 0)
            {
                ApplySkillBuffers(skill, target);
                var push = (skill as SkillNodeItem)?.PushDistance ?? 0;
                if (push <= 0 && controller.isForcePushing)
                {
                    push = ForcedPushDistance;
                }
                await Push(attacker, target, push);
            }

            await Wait(HurtDelay);
            return info;
        }

        /// <summary>
        /// The blow before critical and release: the skill's formula (or its base damage plus the
        /// attacker's ATK), lowered by the attacker's poison and sprain, raised by the target's
        /// confusion, and scaled by the difficulty for the target's side.
        /// </summary>
        protected float GetDamage(BattleUnit attacker, BattleUnit target, ISkillNode skill)
        {
            var basic = (skill as SkillNodeItem)?.BasicAttack ?? 0;
            var gap = Mathf.RoundToInt(Helper.GetHurtTypeGap(attacker, target, skill.HurtType));

            Helper.ApplyBattleUnitProperties(Formula.SharedScript, attacker, string.Empty);
            Helper.ApplyBattleUnitProperties(Formula.SharedScript, target, "T");

            float value;
            if (skill.AttackFormula != null)
            {
                value = skill.AttackFormula.Evaluate(("BasicAttack", basic), ("HurtGap", gap));
            }
            else
            {
                value = basic + Value(attacker, BattleProperty.ATK) + Helper.GetWeaponHurt(attacker, skill.HurtType);
            }

            value *= 1 - attacker.PoisonedFactor / 100f;

            var sprained = attacker.GetDebufferAccumulate(BattleProperty.Sprained);
            if (sprained != Accumulate.None)
            {
                var formula = data.Get<FormulaItem>("fm_sprained_damage" + (int)sprained);
                if (formula != null)
                {
                    value *= 1 - formula.Evaluate(("Sprained", attacker.Sprained));
                }
            }

            var confused = target.GetDebufferAccumulate(BattleProperty.Confused);
            if (confused != Accumulate.None)
            {
                var formula = data.Get<FormulaItem>("fm_confused_damage" + (int)confused);
                if (formula != null)
                {
                    value *= 1 + formula.Evaluate(("Confused", target.Confused), ("TConfused", target.Confused));
                }
            }

            value *= IsPlayerSide(target) ? controller.playerDifficultyFactor : controller.enemyDifficultyFactor;
            return value;
        }

        /// <summary>
        /// The attacker's combo chance, lowered by cramps ("fm_cramped") and none when fully
        /// cramped.
        /// </summary>
        private bool RollCombo(BattleUnit attacker)
        {
            if (controller.isForceCombo)
            {
                return true;
            }
            var cramped = attacker.GetDebufferAccumulate(BattleProperty.Cramped);
            if (cramped == Accumulate.All)
            {
                return false;
            }
            var chance = (float)Value(attacker, BattleProperty.Combo);
            if (cramped != Accumulate.None)
            {
                var formula = data.Get<FormulaItem>("fm_cramped");
                if (formula != null)
                {
                    chance *= 1 - formula.Evaluate(("Cramped", attacker.Cramped));
                }
            }
            return Roll(chance);
        }

        /// <summary>
        /// A living target that reaches the attacker with its counter skill may strike back,
        /// unless fully dazed.
        /// </summary>
        private void TryCounterAttack(BattleUnit attacker, BattleUnit target)
        {
            if (target.HP <= 0 || attacker.HP <= 0 || target.CounterAttackSkill == null)
            {
                return;
            }
            if (target.GetDebufferAccumulate(BattleProperty.Dazed) == Accumulate.All)
            {
                return;
            }
            if (!target.IsInCounterAttackRange(attacker))
            {
                return;
            }
            if (controller.isForceCounterAttack || Roll(Value(target, BattleProperty.CounterAttack)))
            {
                controller.CreateCounterAttackEvent(target, attacker, target.CounterAttackSkill);
            }
        }

        /// <summary>
        /// An injured attacker loses HP by "fm_injured1" or "fm_injured2" for its accumulate level.
        /// </summary>
        private void LoseHPByInjury(BattleUnit attacker, ISkillNode skill)
        {
            var injured = attacker.GetDebufferAccumulate(BattleProperty.Injured);
            if (injured == Accumulate.None || attacker.HP <= 0)
            {
                return;
            }
            var formula = data.Get<FormulaItem>("fm_injured" + (int)injured);
            if (formula == null)
            {
                return;
            }
            var loss = formula.EvaluateToInt(("Injured", attacker.Injured), ("MaxHP", attacker.MaxHP));
            if (loss > 0)
            {
                TakeHP(attacker, loss, MessageType.Debuff, data.GetString("CharacterProperty" + (int)BattleProperty.Injured));
            }
        }
    }
}
