/*
 * Builds a battle entity from three args in a fixed order: a BattleCreateInfo, a model GameObject
 * and the BattleStateMachine. It copies the model and gives it a layer, tag, collider and
 * kinematic rigidbody. It then creates a BattleUnit and fills its buffers from accessory
 * equipment, the saved normal buffer, the current inner skill and learned active skills. Finally
 * it wires animation and maps shortcut slots to skill indexes, keeping player mappings in playData
 * across battles. BattleTest is a separate MonoBehaviour that previews a move target under the
 * mouse and draws unit gizmos.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.FSM.Battle;
using Fenratro.Utility;
using Fenratro.Data;
using Artemis;
using Artemis.Interface;
using Artemis.Attributes;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Animation;

namespace Fenratro.Battle
{
    [ArtemisEntityTemplate("BattleTemplate")]
    public class BattleTemplate : IEntityTemplate
    {
        /// <summary>
        /// Layer name resolved once into npcLayer.
        /// </summary>
        const string NPC = "NPC";

        /// <summary>
        /// Fallback skill for units with no learned skills; the same instance is added to every
        /// such unit without cloning.
        /// </summary>
        readonly SkillNodeItem defaultSkill = new SkillNodeItem()
        {
            Name = "預設",
            ActionPointCost = 2,
            Type = SkillNodeType.Active,
            Selector = new SegmentSelector()
            {
                MaxRadius = 2,
                Degree = 30
            }
        };

        readonly SkillNodeItem defaultSkill2 = new SkillNodeItem()
        {
            Name = "預設2",
            ActionPointCost = 3,
            Type = SkillNodeType.Active,
            Selector = new SegmentSelector()
            {
                MaxRadius = 4,
                Degree = 20
            }
        };

        /// <summary>
        /// args[0] is cast directly and throws on a wrong type; args[1] and args[2] use "as" and
        /// turn null instead.
        /// </summary>
        [Sample]
        public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
        {

            var battleInfo = (BattleCreateInfo)args[0];
            var go = args[1] as GameObject;
            go = go.Instantiate();
            var battleFsm = args[2] as BattleStateMachine;

            // A model whose prefab is missing is a blank object: it gets the animator that every
            // character model holds.
            Animator animator = go.AddComponentIfNotExist<Animator>();
            // Without its asset the override controller is a blank one, as the model is.
            AnimatorOverrideController control = battleFsm.resource.Load<AnimatorOverrideController>(GameConfig.BattleAnimatorPath) ?? new AnimatorOverrideController();
            
            // The same "al" prefix check returns further down, where these models reuse the Hurt
            // clip for CritHurt.
            if (!battleInfo.Appearance.ModelName.StartsWith("al"))
            {
                var avatar = new AvatarComponent(go, false);
                entity.AddComponent(avatar);
            }

            // Lets code holding the GameObject find its entity.
            go.AddComponent<EntityBridge>().Entity = entity;
            
            // Sets the layer on the root and on every child transform, so queries on npcLayer hit
            // the whole model.
            go.transform.Traversal(t =>
            {
                t.gameObject.layer = npcLayer;
            });

            go.tag = "Battle";
            go.name = battleInfo.Id;
            var capsule = go.AddComponentIfNotExist<CapsuleCollider>();
            capsule.radius = GameConfig.NpcCapsuleRadius;
            capsule.height = GameConfig.NpcCapsuleHeight;
            // Lifts the capsule by half its height so its bottom sits at the object's origin; with
            // height 2, center y is 1 and the capsule spans 0 to 2.
            capsule.center = Vector3.up * capsule.height * 0.5f;
            Rigidbody rigidbody = go.AddComponentIfNotExist<Rigidbody>();
            // Frozen and kinematic, the body is moved only through its transform, never by physics
            // forces.
            rigidbody.constraints = RigidbodyConstraints.FreezeAll;
            rigidbody.isKinematic = true;


            // Player units share playData.PlayerInventory; all other units use the character's own
            // inventory.
            BattleUnit battleUnit = new BattleUnit(battleInfo.Character, battleFsm.data)
            {
                Id = battleInfo.NpcId,
                Name = battleInfo.Name,
                CreatureType = battleInfo.Character.CreatureType,
                Object = go,
                InitialPosition = battleInfo.Position,
                UnitParty = battleInfo.UnitParty,
                Portrait = battleInfo.Portrait,
                Inventory = battleInfo.UnitParty == Party.Player ? battleFsm.playData.PlayerInventory : battleInfo.Character.Inventory
            };

            // Skips null or empty lists and blank ids, and ignores buffs that are missing from
            // data or have no Lua code. Each kept buff is added as the result of Clone, not the
            // data item itself.
            void EquipAddListBuff(List<string> list)
            {
                if (!list.HasData()) return;
                for (var index = 0; index < list.Count; index++)
                {
                    if (!list[index].IsNullOrEmpty())
                    {
                        BufferItem bufferItem = battleFsm.data.Get<BufferItem>(list[index]);
                        if (bufferItem != null && !bufferItem.LuaCode.IsNullOrEmpty())
                        {
                            bufferItem = bufferItem.Clone() as BufferItem;
                            battleUnit.Buffer.Add(bufferItem);
                        }
                    }
                }
            }

            //設置NPC地區資訊
            battleUnit.Area = battleFsm.data.Get<NpcItem>(battleInfo.NpcId)?.Area;

            battleUnit.Voices = battleInfo.Voice;

            entity.AddComponent(battleUnit);

            // Gathers the data item for every clicked node across all learned trees. Ids missing
            // from data are dropped, and duplicates across trees are kept.
            List<SkillNodeItem> learnSkill = new List<SkillNodeItem>();
            if (battleUnit.Character.SkillTree.LearnedSkill.Count > 0)
            {
                foreach (var tree in battleUnit.Character.SkillTree.LearnedSkill)
                {
                    foreach (var s in tree.Value.ClickedNodes)
                    {
                        SkillNodeItem value = battleFsm.data.Get<SkillNodeItem>(s);

                        if (value != null)
                        {
                            learnSkill.Add(value);
                        }
                    }
                }
            }               


            // Walks every EquipType, but only slots at or after Accessory1 in enum order add
            // buffs, from both EffectId and QuenchEffect.
            IReadOnlyList<EnumCacheFor<EquipType>.Member> members = EnumCacheFor<EquipType>.Members;
            for (int i = 0; i < members.Count; i++)
            {
                EquipType key = members[i].value;
                if (battleUnit.Character.Equip[key] != null)
                {
                    if ((int)key < (int)EquipType.Accessory1)
                    {
                        continue;
                    }
                    EquipAddListBuff(battleUnit.Character.Equip[key].EffectId);
                    EquipAddListBuff(battleUnit.Character.Equip[key].QuenchEffect);
                }
            }

            // NormalBuffers maps a character id to a tuple whose Item1 is the buffer id. Unlike
            // equipment buffs, this item is added without Clone.
            var normalBuffers = battleFsm.playData.NormalBuffers;
            if (normalBuffers.HasData() && normalBuffers.ContainsKey(battleUnit.Character.Id))
            {
                var normalBuffer = battleFsm.data.Get<NormalBufferItem>(normalBuffers[battleUnit.Character.Id].Item1);
                if (normalBuffer != null && !normalBuffer.LuaCode.IsNullOrEmpty())
                {
                    battleUnit.Buffer.Add(normalBuffer);
                }
            }

            // Position and facing are set only inside this block, so they depend on the animator
            // check passing.
            if (animator)
            {      
                animator.runtimeAnimatorController = control; 
                var mappingInfo = battleFsm.data.Get<AnimationMappingItem>(battleInfo.Appearance.ModelName);
                // A mapping keyed by model name wins; otherwise the character's own mapping is
                // used.
                if (mappingInfo == null) mappingInfo = battleInfo.Character.AnimationMapping;
                var anim = new BattleAnimationComponent(animator, battleInfo.Character, battleFsm.resource, mappingInfo);
                // Keeps animation in step with later equipment changes on the unit.
                battleUnit.EquipChange += anim.OnEquipChange;
                if (battleInfo.Appearance.ModelName.StartsWith("al"))
                {
                    // Rebind is needed so the animator picks up the swapped CritHurt clip.
                    anim[BattleAnimationComponent.State.CritHurt] = anim[BattleAnimationComponent.State.Hurt];
                    anim.Animator.Rebind();
                }
                entity.AddComponent(anim);
                go.AddComponentIfNotExist<AnimatorEventPlayer>();
                go.transform.position = battleInfo.Position;
                go.transform.forward = battleInfo.Forward;
            }
            // The inner skill's first skill is cloned and stored on the unit; it becomes a buffer
            // only when it has Lua code.
            if (battleUnit.Character.CurrentNeiGong != null)
            {
                var skillItem = battleUnit.Character.CurrentNeiGong.FirstSkill;
                if (skillItem != null)
                {
                    skillItem = skillItem.Clone() as SkillNodeItem;
                    battleUnit.CurrentNeiGong = skillItem;
                    if (!skillItem.LuaCode.IsNullOrEmpty())
                    {
                        BattleBuffer bb = new BattleBuffer(skillItem);
                        battleUnit.Buffer.Add(bb);
                    }
                }
            }

            // Number of shortcut slots that every mapping below is built to.
            var skillCount = GameConfig.MaxSkillShortcutCount;
            if (learnSkill.HasData())
            {
                var battlerSkills = battleFsm.playData.SkillCounter;
                for (int i = 0; i < learnSkill.Count; i++)
                {
                    var skill = learnSkill[i];
					// Non-active learned skills are dropped entirely here, so they never become a
					// battle skill or a buffer.
					if (skill.Type != SkillNodeType.Active) continue;
                    var item = skill.Clone() as SkillNodeItem;
                    if (!item.LuaCode.IsNullOrEmpty())
                    {
                        BattleBuffer bb = new BattleBuffer(item);
                        Logger.Log($"{bb.Id} : {bb.LuaItem.Id}");
                        battleUnit.Buffer.Add(bb);
                    }

                    // The default UnitSelector is set on the clone, so the data item keeps its
                    // null selector.
                    if (item.Selector == null)
                    {
                        Logger.Log($"技能 {skill.Id}    {skill.Name} 使用預設選擇範圍 !!");
                        item.Selector = new UnitSelector();
                    }
                    // SkillCounter maps a character id to a chosen counter skill id.
                    if (battlerSkills.ContainsKey(battleUnit.Character.Id) && battlerSkills[battleUnit.Character.Id].Equals(item.Id))
                    {
                        battleUnit.CounterAttackSkill = item;
                    }

                    // Shortcut values are indexes into this Skills list, so its order matters.
                    battleUnit.Skills.Add(item);
                }

                //制定快捷鍵技能組
                if (battleUnit.UnitParty == Party.Player)
                {
                    // Saved player mappings hold skill ids per slot, which are turned into indexes
                    // on each build.
                    var skillShortcut = battleFsm.playData.SkillShortcut;
                    if (skillShortcut.ContainsKey(battleUnit.Character.Id))
                    {
                        // Copies slots 0 through Battle06Key into a skillCount-long array. The
                        // slots after that stay null and later map to -1.
                        if (skillShortcut[battleUnit.Character.Id].Length < skillCount)
                        {
                            //add empty strings
                            string[] fix = new string[skillCount];
                            for (int i = 0; i <= (int)(SkillSlot.Battle06Key); ++i)
                            {
                                fix[i] = skillShortcut[battleUnit.Character.Id][i];
                            }
                            skillShortcut[battleUnit.Character.Id] = fix;
                        }
                        var val = skillShortcut[battleUnit.Character.Id];
                        foreach (var id in val)
                        {
                            // FindIndex gives -1 for an empty, null or no-longer-learned id, which
                            // leaves that slot empty.
                            int value = battleUnit.Skills.FindIndex(x => x.Id.Equals(id));
                            battleUnit.Shortcut.Add(value);
                        }
                    }
                    else
                    {
                        // First battle for this character: with 3 skills and 8 slots, the slots
                        // get indexes 0, 1, 2 and then five -1 values. The ids are saved for the
                        // next build.
                        string[] shortcuts = new string[skillCount];
                        for (int i = 0; i != skillCount; ++i)
                        {
                            if (i < battleUnit.Skills.Count)
                            {
                                shortcuts[i] = battleUnit.Skills[i].Id;
                                battleUnit.Shortcut.Add(i);
                            }
                            else 
                            {
                                shortcuts[i] = string.Empty;
                                battleUnit.Shortcut.Add(-1);
                            }
                        }
                        skillShortcut.Add(battleUnit.Character.Id, shortcuts);
                    }                
                }
                else
                {
                    // Non-player units fill slots in skill order in the same way but save nothing.
                    for (int i = 0; i != skillCount; ++i)
                    {
                        int value = i < battleUnit.Skills.Count ? i : -1;
                        battleUnit.Shortcut.Add(value);
                    }
                    // Picks the counter skill with the highest AP cost; OrderByDescending is
                    // stable, so on a tie the earlier skill wins. This replaces any choice made
                    // from SkillCounter above.
                    var items = battleUnit.Skills.Where(node => node.IsCounter).OrderByDescending(node => node.ActionPointCost);
                    if (items.Count() > 0 && items.First() != null)
                    {
                        battleUnit.CounterAttackSkill = items.First();
                    }
                }
            }
			else
            {
                // Units with no learned skills get the two default skills and no shortcut entries.
                battleUnit.Skills.Add(defaultSkill);
                battleUnit.Skills.Add(defaultSkill2);
            }

            return entity;
        }

        /// <summary>
        /// NameToLayer returns -1 when no layer of that name exists.
        /// </summary>
        static int npcLayer = LayerMask.NameToLayer(NPC);
    }

    /// <summary>
    /// Test driver: in Move mode it places an indicator where the mouse ray meets walkable ground,
    /// limited to the current unit's move range.
    /// </summary>
    public class BattleTest : MonoBehaviour
    {
        public enum ActionType
        {
            None,
            Attack,
            Move
        }

        [SerializeField]
        float raycastDistance = 20f;

        [SerializeField]
        private LayerMask mask;

        [SerializeField]
        private GameObject indicator;

        private List<BattleUnit> unit;

        private BattleUnit current;

        BattleTest.ActionType type;

        void Awake()
        {
            unit = new List<BattleUnit>();
            for (int i = 0; i < unit.Count; i++)
            {
                var go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                go.name = $"Unit {i}";
                go.transform.position = Vector3.right * i * 1.5f;
                unit[i].Object = go;
            }
        }

        void Start()
        {

        }

        void FixedUpdate()
        {

        }

        void Update()
        {
            if(type == ActionType.Move)
            {
                var m = LayerMask.GetMask("Walkable");
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                hit = default;
                if(Physics.Raycast(ray, out hit, raycastDistance, m))
                {
                    if (!indicator.activeInHierarchy)
                    {
                        indicator.SetActive(true);
                    }
                    var value = hit.point - current.Object.transform.position;
                    // With a hit 5 units away and MoveRangePerAP 3, the indicator sits 3 units
                    // along that direction.
                    value = Vector3.ClampMagnitude(value, current.MoveRangePerAP);
                    indicator.transform.position = current.Object.transform.position + value;

                    // A left click ends Move mode and leaves the indicator at its last position.
                    if (Input.GetMouseButtonDown(0))
                    {
                        type = ActionType.None;
                        return;
                    }
                }
                else
                {
                    // Hides the indicator while the ray misses walkable ground.
                    if (indicator.activeInHierarchy)
                    {
                        indicator.SetActive(false);
                    }
                }
            }
        }

        void OnDrawGizmos()
        {
            // Gizmos can draw in the editor before Awake has created the list.
            if (unit == null)
                return;
            foreach (var item in unit)
            {
                Gizmos.DrawWireSphere(item.Object.transform.position, item.Radius);
            }

            if(current != null)
            {
                // Circle showing how far the current unit can move for one AP.
                Gizmos.DrawWireSphere(current.Object.transform.position, current.MoveRangePerAP);
            }
        }
    }
}
