/*
 * Picks every living unit that overlaps a strip laid out from the area's origin along the aimed
 * direction. Each unit's offset is split into a distance along that direction and a distance
 * across it. The unit's radius is allowed on both, so a unit only partly inside still counts.
 * Range maps to MaxLength, so code that reads Selector.Range, such as the AI's approach, treats
 * the strip's far end as the skill's reach.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// A strip in front of the caster: from MinLength to MaxLength along the aimed direction
    /// (turned Direction degrees clockwise), Width across.
    /// </summary>
    public class RectangleSelector : UnitSelector
    {
        public float MinLength { get; set; }

        public float MaxLength { get; set; } = 3;

        public float Direction { get; set; }

        public float Width { get; set; } = 1;

        public override float Range
        {
            get => MaxLength;
            set => MaxLength = value;
        }

        /// <summary>
        /// The aimed direction of the strip, flat on the ground.
        /// </summary>
        public Vector3 GetDirection(Vector3 from, Vector3 to)
        {
            return Quaternion.Euler(0, Direction, 0) * GetForward(from, to);
        }

        public override int Collect(Vector3 from, Vector3 to, IList<BattleUnit> units, BattleUnit[] result, float add = 0)
        {
            var origin = GetOrigin(from, to);
            var forward = GetDirection(from, to);
            // This is perpendicular to forward on the ground; only the absolute dot product with
            // it is used, so which side it points to does not matter.
            var right = new Vector3(forward.z, 0, -forward.x);
            var count = 0;
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!IsAlive(unit))
                {
                    continue;
                }
                var offset = Horizontal(unit.Position - origin);
                var along = Vector3.Dot(offset, forward);
                var across = Mathf.Abs(Vector3.Dot(offset, right));
                // With MinLength 0, MaxLength 3, add 0.5 and radius 0.5, a unit centred at along
                // 3.9 is still hit (3.4 ≤ 3.5), while one at 4.1 is not; add widens only the far
                // end.
                if (along + unit.Radius < MinLength || along - unit.Radius > MaxLength + add)
                {
                    continue;
                }
                if (across - unit.Radius > Width * 0.5f)
                {
                    continue;
                }
                count = Put(result, count, unit);
            }
            return count;
        }
    }
}
