using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// The area a skill reaches. This base picks a single unit: the one standing at the aimed
    /// point, when its edge lies between MinRange and Range from the caster.
    /// Subclasses describe other shapes; each collects the living units inside it.
    /// </summary>
    public class UnitSelector
    {
        /// <summary>
        /// Offset of the area's origin from the caster, in the caster's facing frame (x right, z
        /// forward).
        /// </summary>
        public Vector3 Position { get; set; }

        public float MinRange { get; set; }

        /// <summary>
        /// How far from the caster the skill reaches.
        /// </summary>
        public virtual float Range { get; set; } = 1.5f;

        /// <summary>
        /// Fills result with the units in the area cast from "from" toward "to" and returns how many
        /// there are (at most result.Length). add widens the reach, e.g. SkillRangeAdd.
        /// </summary>
        public virtual int Collect(Vector3 from, Vector3 to, IList<BattleUnit> units, BattleUnit[] result, float add = 0)
        {
            var origin = GetOrigin(from, to);
            BattleUnit best = null;
            var bestDistance = float.MaxValue;
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!IsAlive(unit))
                {
                    continue;
                }
                // The aimed point must touch the unit.
                var aimDistance = Horizontal(unit.Position - to).magnitude;
                if (aimDistance > unit.Radius)
                {
                    continue;
                }
                // A unit standing on the origin (the caster itself) is at reach 0.
                var reach = Mathf.Max(0, Horizontal(unit.Position - origin).magnitude - unit.Radius);
                if (reach < MinRange || reach > Range + add)
                {
                    continue;
                }
                if (aimDistance < bestDistance)
                {
                    bestDistance = aimDistance;
                    best = unit;
                }
            }

            if (best == null || result.Length == 0)
            {
                return 0;
            }
            result[0] = best;
            return 1;
        }

        /// <summary>
        /// The caster's facing toward the aimed point, flat on the ground; forward when both
        /// points coincide.
        /// </summary>
        protected static Vector3 GetForward(Vector3 from, Vector3 to)
        {
            var forward = Horizontal(to - from);
            return forward.sqrMagnitude < 0.0001f ? Vector3.forward : forward.normalized;
        }

        protected Vector3 GetOrigin(Vector3 from, Vector3 to)
        {
            if (Position == Vector3.zero)
            {
                return from;
            }
            var forward = GetForward(from, to);
            var right = new Vector3(forward.z, 0, -forward.x);
            return from + right * Position.x + Vector3.up * Position.y + forward * Position.z;
        }

        protected static Vector3 Horizontal(Vector3 v)
        {
            v.y = 0;
            return v;
        }

        protected static bool IsAlive(BattleUnit unit)
        {
            return unit != null && unit.HP > 0 && !unit.IsDead;
        }

        /// <summary>
        /// Adds the unit when there is room and returns the new count.
        /// </summary>
        protected static int Put(BattleUnit[] result, int count, BattleUnit unit)
        {
            if (count < result.Length)
            {
                result[count++] = unit;
            }
            return count;
        }
    }
}
