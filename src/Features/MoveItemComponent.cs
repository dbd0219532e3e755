using System.Collections.Generic;
using Artemis;
using Artemis.Attributes;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The walking strategy of an NPC (its MoveTypeItem), read by the NPC's state machine and its
    /// steering strategies.
    /// </summary>
    [ArtemisComponentPool(InitialSize = 5000, ResizeSize = 100, IsResizable = true)]
    public class MoveItemComponent : ComponentPoolable, IGameComponent
    {
        private static readonly List<Vector3> NoPoints = new List<Vector3>();

        public MoveTypeItem Item { get; set; }

        /// <summary>
        /// Sets the vehicle walking by the strategy's kind; without a strategy it stands.
        /// </summary>
        internal void Walk(NpcMoveComponent move)
        {
            switch (Item != null ? Item.Type : NpcMoveType.Stand)
            {
                case NpcMoveType.OrderWalk:
                    move.OrderWalk();
                    break;
                case NpcMoveType.RandomPoint:
                    move.RandomPoint();
                    break;
                case NpcMoveType.RandomRange:
                    move.RandomRange();
                    break;
                case NpcMoveType.Reverse:
                    move.Reverse();
                    break;
                default:
                    move.Stand();
                    break;
            }
        }

        /// <summary>
        /// The way points of the strategy, in walking order.
        /// </summary>
        internal List<Vector3> Points => Item != null && Item.Points != null ? Item.Points : NoPoints;

        /// <summary>
        /// How far from its first position the NPC may wander.
        /// </summary>
        internal float Range => Item != null ? Item.Range : 0f;

        public void OnEnabled(Entity e)
        {
        }

        public void OnDisabled(Entity e)
        {
            Item = null;
        }
    }
}
