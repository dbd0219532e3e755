/*
 * Resolves a charge along a straight strip. It checks the action with Begin and picks its targets
 * from the starting spot, then works out where the dash ends: the strip's far end, cut short by
 * the NavMesh edge and pulled back so the attacker does not overlap a living unit. It walks the
 * attacker there between BeginMove and EndMove events and only then strikes the targets chosen at
 * the start.
 */
using System.Threading.Tasks;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Battle
{
    /// <summary>
    /// Resolves a charge (ChargeSelector): the attacker dashes along the strip to its far end (or
    /// the NavMesh edge, or short of a unit standing there) and strikes everyone the strip held.
    /// </summary>
    public class ChargeProcessStrategy : AttackProcessStrategy
    {
        public ChargeProcessStrategy(BattleController controller, IDataProvider data) : base(controller, data)
        {
        }

        public override async Task Process(AttackEventArgs args)
        {
            bool isCounterAttack;
            // When Begin refuses the action, nothing moves and nothing is struck.
            if (!Begin(args, out isCounterAttack))
            {
                return;
            }
            var attacker = args.Attacker;
            var skill = args.Skill;
            var start = attacker.Position;
            // Targets are fixed here, before the dash, so units met along the way are not added
            // later.
            var targets = CollectTargets(attacker, start, args.Point, skill);

            var selector = skill.Selector as RectangleSelector;
            // Without a RectangleSelector, the direction is simply the normalized line toward the
            // aimed point.
            var direction = selector != null ? selector.GetDirection(start, args.Point) : (args.Point - start).normalized;
            // The y part is zeroed, and the next lines normalize again, so the dash stays level
            // whatever the height of the aimed point.
            direction.y = 0;
            // The dash covers the strip's full length plus the attacker's SkillRangeAdd, not just
            // the distance to the aimed point.
            var length = (selector != null ? selector.MaxLength : skill.Selector.Range) + attacker.SkillRangeAdd;
            var end = start + direction.normalized * length;

            // NavMesh.Raycast returns true when it meets an edge before reaching end, and
            // hit.position is where it stopped.
            if (NavMesh.Raycast(start, end, out NavMeshHit hit, NavMesh.AllAreas))
            {
                end = hit.position;
            }
            end = StopBeforeUnits(attacker, start, end);

            var distance = Vector3.Distance(start, end);
            attacker.OnEvent(BattleEventType.BeginMove, 0, distance);
            await MoveTo(attacker, end, distance * GameConfig.BattleMoveSpeed * 0.5f);
            attacker.OnEvent(BattleEventType.EndMove, 0, distance);
            AfterMove(attacker);

            // The strike waits for the move to finish.
            await Strike(args, targets, isCounterAttack);
        }

        /// <summary>
        /// Pulls the end back until the attacker does not stand inside another unit there.
        /// </summary>
        private Vector3 StopBeforeUnits(BattleUnit attacker, Vector3 start, Vector3 end)
        {
            var direction = end - start;
            var length = direction.magnitude;
            // A zero-length dash returns at once, so the division below never divides by zero.
            if (length < 0.0001f)
            {
                return end;
            }
            direction /= length;
            // Each blocked step pulls the end back by the attacker's radius, for at most 20 steps.
            // For example, length 2 and radius 0.5 reach 0 after 4 steps, and the attacker stays
            // at start.
            for (int step = 0; step < 20 && length > 0; step++)
            {
                var blocked = false;
                foreach (var unit in controller.Unit)
                {
                    // The attacker itself and units with no HP never block.
                    if (unit == attacker || unit.HP <= 0)
                    {
                        continue;
                    }
                    // The unit is lifted to end's height, so only horizontal distance counts. It
                    // blocks when its distance to end is below the two radii added together.
                    if (Vector3.Distance(new Vector3(unit.Position.x, end.y, unit.Position.z), end) < unit.Radius + attacker.Radius)
                    {
                        blocked = true;
                        break;
                    }
                }
                if (!blocked)
                {
                    return end;
                }
                length = Mathf.Max(0, length - attacker.Radius);
                end = start + direction * length;
            }
            return end;
        }
    }
}
