using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// A ring around the caster: every unit whose edge lies between MinRadius and MaxRadius.
    /// The aimed point does not matter.
    /// </summary>
    public class CircleSelector : UnitSelector
    {
        public float MinRadius { get; set; }

        public float MaxRadius { get; set; } = 1.5f;

        public override float Range
        {
            get => MaxRadius;
            set => MaxRadius = value;
        }

        public override int Collect(Vector3 from, Vector3 to, IList<BattleUnit> units, BattleUnit[] result, float add = 0)
        {
            return CollectRing(GetOrigin(from, to), units, result, add);
        }

        protected int CollectRing(Vector3 centre, IList<BattleUnit> units, BattleUnit[] result, float add)
        {
            var count = 0;
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!IsAlive(unit))
                {
                    continue;
                }
                var distance = Horizontal(unit.Position - centre).magnitude;
                // The unit counts when any part of it lies in the ring.
                if (distance + unit.Radius < MinRadius || distance - unit.Radius > MaxRadius + add)
                {
                    continue;
                }
                count = Put(result, count, unit);
            }
            return count;
        }
    }
}
