using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using UniRx.Async;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Battle
{
    /// <summary>
    /// What the action processes share: paying AP and MP, facing, collecting targets, animations,
    /// buffs from skills, messages, pushing and dying.
    /// </summary>
    public abstract class BattleProcessStrategy : IBattleProcessStrategy
    {
        /// <summary> Time from the start of a skill animation to its blow. </summary>
        protected const float SkillHitDelay = 0.6f;

        /// <summary> Time for a hit reaction to play. </summary>
        protected const float HurtDelay = 0.4f;

        protected readonly BattleController controller;

        protected readonly IDataProvider data;

        protected readonly BattleUnit[] overlaps = new BattleUnit[BattleController.MaxUnitCount];

        protected BattleProcessStrategy(BattleController controller, IDataProvider data)
        {
            this.controller = controller;
            this.data = data;
        }

        public abstract Task Process(AttackEventArgs args);

        protected static async Task Wait(float seconds)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(seconds));
        }

        protected static bool Roll(float percent)
        {
            return percent > 0 && UnityEngine.Random.value * 100 < percent;
        }

        protected static bool IsPlayerSide(BattleUnit unit)
        {
            return BattleUnit.IsPlayerSide(unit.UnitParty);
        }

        /// <summary>
        /// The unit's value with what its buffs add.
        /// </summary>
        protected static int Value(BattleUnit unit, BattleProperty property)
        {
            return unit[property] + unit.Buffer.GetBattleProperty(property);
        }

        /// <summary>
        /// Pays the action's AP and the skill's MP. Counter-attacks are free; the debug locks skip
        /// the costs. False, with a message, when the unit cannot pay.
        /// </summary>
        protected bool PayCost(AttackEventArgs args, bool isCounterAttack)
        {
            if (isCounterAttack)
            {
                return true;
            }

            var unit = args.Attacker;
            var mana = args.Skill?.ManaCost ?? 0;
            if (unit.AP < args.ApCost)
            {
                controller.Print(unit, "MsgAPNotEnough");
                return false;
            }
            if (unit.MP < mana)
            {
                controller.Print(unit, "MsgMPNotEnough");
                return false;
            }
            if (!controller.isLockAP)
            {
                unit.AP -= args.ApCost;
            }
            if (!controller.isLockMP)
            {
                unit.MP -= mana;
            }
            return true;
        }

        protected static void Face(BattleUnit unit, Vector3 point)
        {
            if (!unit.Object)
            {
                return;
            }
            var direction = point - unit.Object.transform.position;
            direction.y = 0;
            if (direction.sqrMagnitude > 0.0001f)
            {
                unit.Object.transform.forward = direction.normalized;
            }
        }

        protected static BattleAnimationComponent GetAnimation(BattleUnit unit)
        {
            return unit.Owner?.GetComponent<BattleAnimationComponent>();
        }

        /// <summary>
        /// The living units in the skill's area cast from the attacker toward the point: enemies
        /// for a skill against enemies, only the attacker for a self skill, allies otherwise.
        /// </summary>
        protected List<BattleUnit> CollectTargets(BattleUnit attacker, Vector3 from, Vector3 point, ISkillNode skill)
        {
            var result = new List<BattleUnit>();
            if (skill.AffectedType == Affected.Myself)
            {
                result.Add(attacker);
                return result;
            }

            var count = skill.Selector.Collect(from, point, controller.Unit, overlaps, attacker.SkillRangeAdd);
            for (int i = 0; i < count; i++)
            {
                var unit = overlaps[i];
                overlaps[i] = null;
                if (unit == null || unit.HP <= 0 || unit.IsDead)
                {
                    continue;
                }
                var enemy = attacker.IsEnemy(unit);
                if (skill.AffectedType == Affected.Enemy ? enemy : !enemy)
                {
                    result.Add(unit);
                }
            }
            return result;
        }

        /// <summary>
        /// Points the effects of the coming animation at the targets.
        /// </summary>
        protected void SetEffectTargets(IEnumerable<BattleUnit> targets)
        {
            controller.EffectTargets.Clear();
            foreach (var target in targets)
            {
                if (target.Object)
                {
                    controller.EffectTargets.Add(target.Object);
                }
            }
        }

        /// <summary>
        /// Takes the weapon out as the skill needs, plays the skill animation (or the skill's own
        /// clip) and waits for the blow.
        /// </summary>
        protected async Task PlaySkill(BattleUnit attacker, ISkillNode skill)
        {
            attacker.WeaponCheckPose(skill.HurtType);
            var animationName = (skill as SkillNodeItem)?.AnimationName;
            if (!animationName.IsNullOrEmpty())
            {
                attacker.PlayAnimation(animationName);
            }
            else
            {
                var animation = GetAnimation(attacker);
                if (animation != null)
                {
                    animation.Skill = true;
                }
            }
            await Wait(SkillHitDelay);
        }

        /// <summary>
        /// Adds the skill's buffs (copies of the table entries) to the target.
        /// </summary>
        protected static void ApplySkillBuffers(ISkillNode skill, BattleUnit target)
        {
            var buffers = (skill as SkillNodeItem)?.Buffer;
            if (!buffers.HasData())
            {
                return;
            }
            foreach (var buffer in buffers)
            {
                if (buffer != null)
                {
                    target.Buffer.Add(buffer.Clone() as BufferItem);
                }
            }
        }

        /// <summary>
        /// Takes HP from the unit (none from the player's side while HP is locked) and shows it.
        /// Returns the HP actually lost.
        /// </summary>
        protected int TakeHP(BattleUnit target, int value, MessageType type, string source)
        {
            value = Mathf.Max(0, value);
            if (controller.isLockHP && IsPlayerSide(target))
            {
                value = 0;
            }
            var before = target.HP;
            target.HP -= value;
            var lost = before - target.HP;
            var prop = data.GetString("CharacterProperty" + (int)BattleProperty.HP);
            target.Print(type, "MsgReduceDueTo", target, source, prop, value);
            return lost;
        }

        /// <summary>
        /// Gives HP back to the unit and shows it; returns the HP actually gained.
        /// </summary>
        protected int GiveHP(BattleUnit target, int value, string source)
        {
            value = Mathf.Max(0, value);
            var before = target.HP;
            target.HP += value;
            controller.PrintProp(target, source, BattleProperty.HP, value);
            return target.HP - before;
        }

        /// <summary>
        /// Shows an outcome with no number (dodge, feint, release, combo) over the unit.
        /// </summary>
        protected void PrintOutcome(BattleUnit unit, MessageType type)
        {
            unit.Print(type, "MsgLaunch", data.GetString("Battle" + type));
        }

        /// <summary>
        /// Pushes the target away from the attacker by the distance, along the NavMesh, stopping at
        /// its edge.
        /// </summary>
        protected static async Task Push(BattleUnit attacker, BattleUnit target, float distance)
        {
            if (distance <= 0 || !target.Object)
            {
                return;
            }
            var direction = target.Position - attacker.Position;
            direction.y = 0;
            if (direction.sqrMagnitude < 0.0001f)
            {
                direction = attacker.Object ? attacker.Object.transform.forward : Vector3.forward;
            }
            var end = target.Position + direction.normalized * distance;
            if (NavMesh.Raycast(target.Position, end, out NavMeshHit hit, NavMesh.AllAreas))
            {
                end = hit.position;
            }
            await MoveTo(target, end, HurtDelay);
        }

        /// <summary>
        /// Moves the unit's object to the point in the given time.
        /// </summary>
        protected static async Task MoveTo(BattleUnit unit, Vector3 point, float duration)
        {
            if (!unit.Object)
            {
                return;
            }
            var transform = unit.Object.transform;
            if (duration <= 0)
            {
                transform.position = point;
                return;
            }
            transform.DOMove(point, duration).SetEase(Ease.Linear);
            await Wait(duration);
            transform.position = point;
        }

        /// <summary>
        /// Lets every dead unit among the targets die and leave the battle.
        /// </summary>
        protected async Task RemoveDead(IEnumerable<BattleUnit> units)
        {
            foreach (var unit in units)
            {
                if (unit.HP > 0 || unit.IsDead || !controller.Unit.Contains(unit))
                {
                    continue;
                }
                await unit.Die();
                controller.Remove(unit);
                controller.Print("MsgUnitDead", unit);
            }
        }

        /// <summary>
        /// After a move, tells areas and the other units where the unit now stands.
        /// </summary>
        protected void AfterMove(BattleUnit unit)
        {
            controller.CheckInArea(unit);
            foreach (var item in controller.Unit.ToArray())
            {
                if (item == unit)
                {
                    continue;
                }
                item.OnEvent(BattleEventType.OtherEndMove, unit);
            }
        }
    }
}
