using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Battle
{
    /// <summary>
    /// The default battle AI. It decides what the unit wants (GetStatus: attack, heal or rest),
    /// scores targets and skills, and picks one action: use a skill that reaches a target now, walk
    /// toward the best target, use a healing item, or rest. It also keeps hatred: units that hurt
    /// it are preferred as targets.
    /// Subclasses (LuaAI) replace the scoring hooks.
    /// </summary>
    public class MotivationalAI : IHatredAI, IDisposable
    {
        /// <summary> Below this share of MaxHP an ally is worth healing. </summary>
        protected const float HealThreshold = 0.5f;

        private const int PointAngleCount = 16;
        private const int PointRingCount = 3;

        /// <summary>
        /// How far inside the reach the outer ring of spots lies, so that a unit stopped a little
        /// short of a spot is still found in range, or a step away from one.
        /// </summary>
        private const float PointMargin = 0.25f;

        private static readonly BattleUnit[] buffer = new BattleUnit[BattleController.MaxUnitCount];

        protected IBattleComponent unit;

        protected BattleController controller;

        private readonly Dictionary<BattleUnit, float> hatred = new Dictionary<BattleUnit, float>();

        private readonly NavMeshPath path = new NavMeshPath();

        public IReadOnlyDictionary<BattleUnit, float> Hatred => hatred;

        /// <summary> The skill chosen by the last Evaluate that returned Attack. </summary>
        public ISkillNode DecisionSkill { get; protected set; }

        /// <summary> Where the chosen skill is aimed, or where to walk for Move. </summary>
        public Vector3 DecisionPosition { get; protected set; }

        /// <summary> The item chosen by the last Evaluate that returned UseItem. </summary>
        public InventoryEx DecisionItem { get; protected set; }

        protected BattleUnit Unit => unit as BattleUnit;

        public MotivationalAI(IBattleComponent unit, BattleController controller)
        {
            this.unit = unit;
            this.controller = controller;
        }

        #region Hatred
        public void AddHatred(BattleUnit target, float value)
        {
            if (target == null || target == unit)
            {
                return;
            }
            hatred.TryGetValue(target, out var current);
            hatred[target] = Mathf.Max(0, current + value);
        }

        public void AddHatredPercentage(float percentage)
        {
            var keys = hatred.Keys.ToArray();
            for (int i = 0; i < keys.Length; i++)
            {
                hatred[keys[i]] = Mathf.Max(0, hatred[keys[i]] * (1 + percentage / 100f));
            }
        }

        protected float GetHatred(IBattleComponent target)
        {
            return target is BattleUnit battleUnit && hatred.TryGetValue(battleUnit, out var value) ? value : 0;
        }
        #endregion

        #region Hooks
        /// <summary>
        /// Heal when an ally (the unit included) is below half its HP and a heal is at hand,
        /// attack while an enemy stands, otherwise rest.
        /// </summary>
        public virtual AIStatus GetStatus(IEnumerable<IBattleComponent> enemys, IEnumerable<IBattleComponent> allys)
        {
            var self = Unit;
            if (self == null || self.AP <= 0)
            {
                return AIStatus.Rest;
            }

            var wounded = allys.OfType<BattleUnit>().Any(ally => ally.HP < ally.MaxHP * HealThreshold);
            if (wounded && (GetSkills(GetHealSkillScore).Any() || FindHealItem() != null))
            {
                return AIStatus.Heal;
            }

            if (enemys.Any() && GetSkills(GetAttackSkillScore).Any())
            {
                return AIStatus.Attack;
            }

            return AIStatus.Rest;
        }

        /// <summary>
        /// Weaker and nearer enemies score higher, and hatred adds to the score.
        /// </summary>
        protected virtual float GetAttackScore(IBattleComponent enemy)
        {
            var score = 0f;
            if (enemy is BattleUnit target)
            {
                score += (1 - (float)target.HP / target.MaxHP) * 50;
            }
            var distance = Vector3.Distance(unit.Position, enemy.Position);
            score += 50f / (1 + distance);
            score += GetHatred(enemy);
            return score;
        }

        /// <summary>
        /// The more HP an ally lacks the higher it scores; a full ally scores 0.
        /// </summary>
        protected virtual float GetHealScore(IBattleComponent target)
        {
            if (!(target is BattleUnit ally) || ally.HP >= ally.MaxHP)
            {
                return 0;
            }
            return (1 - (float)ally.HP / ally.MaxHP) * 100;
        }

        /// <summary>
        /// Skills that hurt enemies, the stronger (base damage and AP) the better; others score 0.
        /// </summary>
        public virtual float GetAttackSkillScore(ISkillNode skill)
        {
            if (skill.AffectedType != Affected.Enemy)
            {
                return 0;
            }
            var basic = (skill as SkillNodeItem)?.BasicAttack ?? 0;
            return 1 + basic + Mathf.Max(0, skill.ActionPointCost);
        }

        /// <summary>
        /// Skills aimed at allies or the unit itself; others score 0.
        /// </summary>
        public virtual float GetHealSkillScore(ISkillNode skill)
        {
            if (skill.AffectedType == Affected.Enemy)
            {
                return 0;
            }
            var basic = (skill as SkillNodeItem)?.BasicAttack ?? 0;
            return 1 + Mathf.Abs(basic);
        }

        public virtual void OnEvent(BattleEventType eventType, params object[] args)
        {
        }

        public virtual void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// The skills the unit can use now (enough AP and MP, a fitting weapon), scoring above 0,
        /// best first.
        /// </summary>
        protected IEnumerable<ISkillNode> GetSkills(Func<ISkillNode, float> score)
        {
            var self = Unit;
            if (self == null)
            {
                return Enumerable.Empty<ISkillNode>();
            }
            return self.Skills
                .Where(skill => skill != null && skill.Selector != null && CanUse(self, skill))
                .Select(skill => (skill: (ISkillNode)skill, score: score(skill)))
                .Where(pair => pair.score > 0)
                .OrderByDescending(pair => pair.score)
                .Select(pair => pair.skill)
                .ToList();
        }

        /// <summary>
        /// A skill that costs no AP is left out: the AI would use it again and again.
        /// </summary>
        private static bool CanUse(BattleUnit self, ISkillNode skill)
        {
            if (skill.ActionPointCost == 0)
            {
                return false;
            }
            var ap = skill.ActionPointCost == -1 ? 1 : skill.ActionPointCost;
            return ap <= self.AP && skill.ManaCost <= self.MP && self.WeaponCheck(skill.HurtType);
        }

        /// <summary>
        /// Decides the unit's next action and sets DecisionSkill, DecisionPosition or DecisionItem
        /// for it.
        /// </summary>
        public Decision Evaluate()
        {
            DecisionSkill = null;
            DecisionItem = null;
            var self = Unit;
            if (self == null || self.HP <= 0 || self.AP <= 0)
            {
                return Decision.Rest;
            }
            DecisionPosition = self.Position;

            var enemies = controller.Unit.Where(other => other.HP > 0 && self.IsEnemy(other)).ToList();
            var allies = controller.Unit.Where(other => other.HP > 0 && !self.IsEnemy(other)).ToList();

            switch (GetStatus(enemies.Cast<IBattleComponent>(), allies.Cast<IBattleComponent>()))
            {
                case AIStatus.Heal:
                    // When no help can be given, the unit fights instead.
                    var heal = EvaluateHeal(self, allies);
                    return heal != Decision.Rest || enemies.Count == 0 ? heal : EvaluateAttack(self, enemies);
                case AIStatus.Attack:
                    return EvaluateAttack(self, enemies);
                default:
                    return Decision.Rest;
            }
        }

        private Decision EvaluateHeal(BattleUnit self, List<BattleUnit> allies)
        {
            var targets = allies
                .Select(ally => (ally, score: GetHealScore(ally)))
                .Where(pair => pair.score > 0)
                .OrderByDescending(pair => pair.score)
                .Select(pair => pair.ally)
                .ToList();

            var skills = GetSkills(GetHealSkillScore).ToList();
            foreach (var target in targets)
            {
                foreach (var skill in skills)
                {
                    // A self-only skill can only help the unit itself.
                    if (skill.AffectedType == Affected.Myself && target != self)
                    {
                        continue;
                    }
                    if (Reaches(self, skill, target))
                    {
                        DecisionSkill = skill;
                        DecisionPosition = target.Position;
                        return Decision.Attack;
                    }
                }
            }

            var item = FindHealItem();
            if (item != null && self.AP >= self.UseItemAP && targets.Contains(self))
            {
                DecisionItem = item;
                return Decision.UseItem;
            }

            // Go closer to the one who needs it most.
            foreach (var target in targets)
            {
                if (target == self)
                {
                    continue;
                }
                var skill = skills.FirstOrDefault(s => s.AffectedType != Affected.Myself);
                if (skill != null && TryApproach(self, skill, target))
                {
                    return Decision.Move;
                }
            }

            return Decision.Rest;
        }

        private Decision EvaluateAttack(BattleUnit self, List<BattleUnit> enemies)
        {
            var targets = enemies
                .OrderByDescending(enemy => GetAttackScore(enemy))
                .ToList();
            var skills = GetSkills(GetAttackSkillScore).ToList();

            foreach (var target in targets)
            {
                foreach (var skill in skills)
                {
                    if (Reaches(self, skill, target))
                    {
                        DecisionSkill = skill;
                        DecisionPosition = target.Position;
                        return Decision.Attack;
                    }
                }
            }

            // Nothing reaches: walk toward the best target, if the unit can still move.
            if (self.AP > 0 && skills.Count > 0)
            {
                foreach (var target in targets)
                {
                    if (TryApproach(self, skills[0], target))
                    {
                        return Decision.Move;
                    }
                }
            }

            return Decision.Rest;
        }

        private bool Reaches(BattleUnit self, ISkillNode skill, BattleUnit target)
        {
            if (skill.AffectedType == Affected.Myself)
            {
                return target == self;
            }
            var count = skill.Selector.Collect(self.Position, target.Position, controller.Unit, buffer, self.SkillRangeAdd);
            for (int i = 0; i < count; i++)
            {
                if (buffer[i] == target)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the reachable spot around the target, inside the skill's reach, that the unit can
        /// walk to with the shortest path (and, when none is in walking range, the spot the unit
        /// gets closest to), and sets it as DecisionPosition.
        /// </summary>
        private bool TryApproach(BattleUnit self, ISkillNode skill, BattleUnit target)
        {
            var reach = Mathf.Max(skill.Selector.Range + self.SkillRangeAdd, self.Radius + target.Radius);
            var points = GetPositionInfo((skill.Selector.MinRange, reach), target);
            if (points.Count == 0)
            {
                return false;
            }

            var best = points.OrderBy(point => point.pathLength).First();
            // Moving that does not get the unit closer is wasted AP.
            if (best.pathLength < 0.1f)
            {
                return false;
            }
            DecisionPosition = best.position;
            return true;
        }

        /// <summary>
        /// Free spots on the NavMesh around the target, between range.min and range.max from its
        /// edge, that the unit can reach by a complete path.
        /// </summary>
        public IList<PointInfo> GetPositionInfo((float min, float max) range, BattleUnit target)
        {
            var result = new List<PointInfo>();
            var self = Unit;
            if (self == null || target == null)
            {
                return result;
            }

            var inner = Mathf.Max(range.min, 0) + target.Radius + self.Radius;
            var outer = Mathf.Max(inner, range.max + target.Radius - PointMargin);
            for (int ring = 0; ring < PointRingCount; ring++)
            {
                var radius = PointRingCount == 1 ? outer : Mathf.Lerp(inner, outer, (ring + 1f) / PointRingCount);
                for (int i = 0; i < PointAngleCount; i++)
                {
                    var angle = i * Mathf.PI * 2 / PointAngleCount;
                    var candidate = target.Position + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * radius;
                    if (!NavMesh.SamplePosition(candidate, out NavMeshHit hit, self.Radius * 2, NavMesh.AllAreas))
                    {
                        continue;
                    }
                    if (IsOccupied(self, hit.position))
                    {
                        continue;
                    }
                    if (!NavMesh.CalculatePath(self.Position, hit.position, NavMesh.AllAreas, path)
                        || path.status != NavMeshPathStatus.PathComplete)
                    {
                        continue;
                    }
                    result.Add(new PointInfo
                    {
                        position = hit.position,
                        pathLength = path.corners.HorizontalMagnitude(),
                        targetDistance = hit.position.HorizontalDistance(target.Position),
                    });
                }
            }
            return result;
        }

        private bool IsOccupied(BattleUnit self, Vector3 position)
        {
            foreach (var other in controller.Unit)
            {
                if (other == self || other.HP <= 0)
                {
                    continue;
                }
                if (other.Position.HorizontalDistance(position) < other.Radius + self.Radius)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An item in the unit's bag that can be used in battle and restores HP.
        /// </summary>
        protected InventoryEx FindHealItem()
        {
            var inventory = Unit?.Inventory;
            if (inventory == null)
            {
                return null;
            }
            foreach (InventoryEx itemEx in inventory)
            {
                if (itemEx?.Item is NormalInventoryItem normal
                    && (normal.UseTIme == InventoryUseTime.Battle || normal.UseTIme == default(InventoryUseTime))
                    && GivesHP(normal))
                {
                    return itemEx;
                }
            }
            return null;
        }

        private static bool GivesHP(NormalInventoryItem item)
        {
            if (item.Property == null)
            {
                return false;
            }
            foreach (var property in item.Property)
            {
                if ((int)property.Key == (int)CharacterProperty.HP && property.Value > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
