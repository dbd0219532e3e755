/*
 * Builds an NPC entity from three positional arguments: the NpcItem data, optional save data, and
 * an updater handed to the scheduler. It takes pooled position, culling, interaction, move-item
 * and NPC object components and fills them from the data. Before adding them to the entity, it
 * wires the NPC object and interaction handlers to the culling component's distance events.
 * Behaviour setup then depends on the save's removed flag. After that, save data is loaded and a
 * CharacterData component is added when the item carries character data.
 */
using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using UnityEngine;

namespace Fenratro.Features
{
    [ArtemisEntityTemplate("NpcTemplate")]
    public class NpcTemplate : IEntityTemplate
    {
        public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
        {
            NpcItem npcData = args[0] as NpcItem;
            Vector3 position = npcData.Position;
            // Rotation is a yaw in degrees, so a value of 90 turns Vector3.forward (0,0,1) into
            // about (1,0,0).
            Vector3 forward = Quaternion.Euler(0, npcData.Rotation, 0) * Vector3.forward;

            // A null second argument means there is no save. The as-cast also yields null for an
            // argument of another type.
            EntitySaveData saveData = args[1] != null ? args[1] as EntitySaveData : null;

            UpdaterManager.Updater handler = args[2] as UpdaterManager.Updater;

            PositionComponent pos = entityWorld.GetComponentFromPool<PositionComponent>();
            CullingComponent cull = entityWorld.GetComponentFromPool<CullingComponent>();
            InteractiveComponent inter = entityWorld.GetComponentFromPool<InteractiveComponent>();
            MoveItemComponent moveItem = entityWorld.GetComponentFromPool<MoveItemComponent>();
            NpcObjectComponent npc = entityWorld.GetComponentFromPool<NpcObjectComponent>();
            SchedulerComponent scheduler = new SchedulerComponent(handler)
            {
                NextIndex = 0,
                SchedulerId = npcData.DefScheduleId
            };

            pos.Position = position;
            pos.Forward = forward;
            moveItem.Item = npcData.MoveItem;
            npc.Npc = npcData;

            cull.OnCullingLevelIncrease += npc.OnCullingIncreaseDelegate;
            cull.OnCullingLevelDecrease += npc.OnCullingDecreaseDelegate;
            cull.OnCullingLevelIncrease += inter.OnCullingIncreaseDelegate;
            cull.OnCullingLevelDecrease += inter.OnCullingDecreaseDelegate;

            inter.ReSetBehaviour(npcData.Behaviour);

            entity.AddComponent(npc);
            entity.AddComponent(cull);
            entity.AddComponent(pos);
            entity.AddComponent(inter);
            entity.AddComponent(moveItem);
            entity.AddComponent(scheduler);

            bool IsRemove = false;
            if (saveData != null)
            {
                IsRemove = saveData.IsRemove;
            }

            // Behaviour nodes are registered and updated only for an NPC not flagged as removed.
            // Otherwise an NPC with a talk item only gets its target component initialised, and
            // one with neither gets no setup here.
            if (!IsRemove && npcData.BehaviourNodes.HasData())
            {
                npc.RegisterBehavior();
                npc.UpdateBehavior();
            }
            else if (npcData.TalkItem != null)
            {
                npc.InitialTargetComponent();
            }

            if (saveData != null)
            {
                entity.Load(saveData);
            }

            try
            {
                string CharacterId = npcData.CharacterId;
                if (npcData.CharacterItem != null)
                {
                    try
                    {
                        // The lookup is keyed by CharacterId. Any exception from the lookup or the
                        // constructor is logged, and the entity is still returned, just without
                        // CharacterData.
                        CharacterData CharacterData = new CharacterData(Game.Character[CharacterId]);
                        entity.AddComponent(CharacterData);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("NpcItem 中的 CharacterId  發生問題: " + ex);
            }
            return entity;

        }
    }
}
