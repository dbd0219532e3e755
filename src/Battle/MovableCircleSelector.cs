using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// A ring placed at the aimed point: the point is kept within reach of the caster (MaxRadius
    /// plus the range bonus), and every unit whose edge lies between MinRadius and MaxRadius of it
    /// is hit.
    /// </summary>
    public class MovableCircleSelector : CircleSelector
    {
        public override int Collect(Vector3 from, Vector3 to, IList<BattleUnit> units, BattleUnit[] result, float add = 0)
        {
            var origin = GetOrigin(from, to);
            var offset = Horizontal(to - origin);
            var reach = MaxRadius + add;
            if (offset.magnitude > reach)
            {
                offset = offset.normalized * reach;
            }
            return CollectRing(origin + offset, units, result, add);
        }
    }
}
