using Artemis;
using Artemis.Attributes;
using Artemis.System;
using Bnoerj.AI.Steering;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// Steers the NPC vehicles: gives each new NpcMoveComponent its proximity token and updates
    /// it with the frame time on every world update.
    /// </summary>
    [ArtemisEntitySystem]
    public class NpcMoveSystem : EntityComponentProcessingSystem<NpcMoveComponent>
    {
        /// <summary>
        /// The vehicle's entry in the proximity records: the position it reported last.
        /// </summary>
        private class ProximityToken : ITokenForProximityDatabase<IVehicle>
        {
            public Vector3 Position { get; private set; }

            public void UpdateForNewPosition(Vector3 position)
            {
                Position = position;
            }
        }

        public override void OnAdded(Entity entity)
        {
            GiveToken(entity.GetComponent<NpcMoveComponent>());
        }

        /// <summary>
        /// A vehicle that replaced the entity's former one gets its own token too.
        /// </summary>
        public override void OnChange(Entity entity)
        {
            NpcMoveComponent move = entity.GetComponent<NpcMoveComponent>();
            if (move != null && move.token == null)
            {
                GiveToken(move);
            }
        }

        public override void Process(Entity entity, NpcMoveComponent component)
        {
            component.Update(Time.time, Time.deltaTime);
        }

        private static void GiveToken(NpcMoveComponent move)
        {
            var token = new ProximityToken();
            token.UpdateForNewPosition(move.Position);
            move.token = token;
        }
    }
}
