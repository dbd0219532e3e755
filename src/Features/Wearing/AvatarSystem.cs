using System.Collections.Generic;
using Artemis;
using Artemis.Attributes;
using Artemis.System;

namespace Fenratro.Features.Wearing
{
    /// <summary>
    /// While enabled (battles and performances) with ForceOverride, every avatar gets the system's
    /// dynamic-bone and IK settings, also avatars made meanwhile. It starts disabled, as in
    /// exploration each avatar's culling decides its dynamic bones.
    /// </summary>
    [ArtemisEntitySystem]
    public class AvatarSystem : EntityComponentProcessingSystem<AvatarComponent>
    {
        /// <summary>
        /// The settings last given to each entity's avatar.
        /// </summary>
        private readonly Dictionary<Entity, (AvatarComponent avatar, bool dynamicBone, bool ik)> applied
            = new Dictionary<Entity, (AvatarComponent, bool, bool)>();

        public AvatarSystem()
        {
            IsEnabled = false;
        }

        /// <summary>
        /// Whether the settings below are forced on the avatars.
        /// </summary>
        public bool ForceOverride { get; set; }

        public bool DynamicBoneEnabled { get; set; }

        public bool IKEnabled { get; set; }

        public override void Process(Entity entity, AvatarComponent component)
        {
            if (!ForceOverride || component == null)
            {
                return;
            }
            (AvatarComponent avatar, bool dynamicBone, bool ik) last;
            if (applied.TryGetValue(entity, out last) && ReferenceEquals(last.avatar, component)
                && last.dynamicBone == DynamicBoneEnabled && last.ik == IKEnabled)
            {
                return;
            }
            component.SetDynaminBone(DynamicBoneEnabled);
            component.SetIK(IKEnabled);
            applied[entity] = (component, DynamicBoneEnabled, IKEnabled);
        }

        public override void OnRemoved(Entity entity)
        {
            applied.Remove(entity);
        }

        /// <summary>
        /// Once the system is switched off, the next switch-on applies its settings afresh.
        /// </summary>
        public override void OnDisabled(Entity entity)
        {
            applied.Remove(entity);
        }
    }
}
