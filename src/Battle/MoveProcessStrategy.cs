using System.Collections.Generic;
using System.Threading.Tasks;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Battle
{
    /// <summary>
    /// Resolves a lunge (MoveSelector): the attacker rushes to the target at the aimed point,
    /// stopping at its edge, and strikes it as an attack does. With nobody there it rushes to the
    /// point itself, within the skill's reach.
    /// </summary>
    public class MoveProcessStrategy : AttackProcessStrategy
    {
        public MoveProcessStrategy(BattleController controller, IDataProvider data) : base(controller, data)
        {
        }

        public override async Task Process(AttackEventArgs args)
        {
            bool isCounterAttack;
            if (!Begin(args, out isCounterAttack))
            {
                return;
            }
            var attacker = args.Attacker;
            var skill = args.Skill;
            var targets = CollectTargets(attacker, attacker.Position, args.Point, skill);
            var target = targets.Count > 0 ? targets[0] : null;

            var start = attacker.Position;
            Vector3 end;
            if (target != null)
            {
                var direction = target.Position - start;
                direction.y = 0;
                var stop = Mathf.Max(0, direction.magnitude - target.Radius - attacker.Radius);
                end = start + direction.normalized * stop;
            }
            else
            {
                var direction = args.Point - start;
                direction.y = 0;
                end = start + Vector3.ClampMagnitude(direction, skill.Selector.Range + attacker.SkillRangeAdd);
            }

            // The rush follows the ground and stops where the NavMesh ends.
            if (NavMesh.Raycast(start, end, out NavMeshHit hit, NavMesh.AllAreas))
            {
                end = hit.position;
            }
            else if (NavMesh.SamplePosition(end, out hit, attacker.Radius * 2, NavMesh.AllAreas))
            {
                end = hit.position;
            }

            var distance = Vector3.Distance(start, end);
            attacker.OnEvent(BattleEventType.BeginMove, 0, distance);
            await MoveTo(attacker, end, distance * GameConfig.BattleMoveSpeed * 0.5f);
            attacker.OnEvent(BattleEventType.EndMove, 0, distance);
            AfterMove(attacker);

            if (target != null)
            {
                await Strike(args, new List<BattleUnit> { target }, isCounterAttack);
            }
        }
    }
}
