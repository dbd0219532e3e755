using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// A sector in front of the caster: between MinRadius and MaxRadius, Degree wide in total,
    /// turned Direction degrees (clockwise) from the aimed direction.
    /// </summary>
    public class SegmentSelector : CircleSelector
    {
        public float Direction { get; set; }

        public float Degree { get; set; } = 90;

        public override int Collect(Vector3 from, Vector3 to, IList<BattleUnit> units, BattleUnit[] result, float add = 0)
        {
            var origin = GetOrigin(from, to);
            var forward = Quaternion.Euler(0, Direction, 0) * GetForward(from, to);
            var count = 0;
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!IsAlive(unit))
                {
                    continue;
                }
                var offset = Horizontal(unit.Position - origin);
                var distance = offset.magnitude;
                if (distance + unit.Radius < MinRadius || distance - unit.Radius > MaxRadius + add)
                {
                    continue;
                }
                // A unit standing on the caster is always inside; otherwise its edge must come
                // within half the sector's angle.
                if (distance > unit.Radius)
                {
                    var angle = Vector3.Angle(forward, offset);
                    var edgeAngle = Mathf.Asin(Mathf.Clamp01(unit.Radius / distance)) * Mathf.Rad2Deg;
                    if (angle - edgeAngle > Degree * 0.5f)
                    {
                        continue;
                    }
                }
                count = Put(result, count, unit);
            }
            return count;
        }
    }
}
