using System;
using Artemis;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    public static class NodeExtensions
    {
        /// <summary>
        /// The entity a node means by an NPC id: an empty id is the entity of the node's graph (its
        /// "Entity" variable), the player tag is the player's entity, any other id the entity of
        /// that id. Null when there is none.
        /// </summary>
        public static Entity GetEntityByNode(this OutputNode node, string npcId)
        {
            if (npcId.IsNullOrEmpty())
            {
                return node.Graph?.GetVariable<Entity>();
            }
            if (npcId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                return Game.EntityManager.GetPlayerEntity();
            }
            return Game.EntityManager.GetEntity(npcId);
        }
    }
}
