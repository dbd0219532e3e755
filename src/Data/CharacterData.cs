/*
 * Wraps a saved Character as an entity component and forwards most properties straight to it.
 * SurName, Name and AppearanceID are the exception: they are answered from an attached NpcItem
 * when one is present. The npc field is filled only in OnEnabled, from the entity's
 * NpcObjectComponent, and is also handed to Character.SetNpc. Until the component is enabled, the
 * name-related getters fall back to the saved Character values. Setters always write to Character,
 * even while the getters read from the NPC.
 */
using MessagePack;
using Newtonsoft.Json;
using Fenratro.Data.Converter;
using UnityEngine;
using Fenratro.Features;
using Fenratro.Utility;

namespace Fenratro.Data
{
    public class CharacterData : IGameComponent
    {
        /// <summary>
        /// Set by OnEnabled. It is null when the entity has no NpcObjectComponent or that
        /// component's Npc is null, which makes the name getters read the saved Character.
        /// </summary>
        private NpcItem npc;
        
        /// <summary>
        /// Save Data
        /// </summary>
        public Character Character { get; private set; }
        public int Level => Character.Level;
        public string Id
        {
            get => Character.Id;
            set => Character.Id = value;
        }

        [JsonIgnore]
        public string SurName
        {
            get
            {
                // With an NPC attached the surname is always reported as empty, whatever is stored
                // in Character.
                if (npc != null)
                {
                    return string.Empty;
                }
                return Character.SurName;
            }
            set => Character.SurName = value;
        }
        [JsonIgnore]
        public string Name
        {
            get
            {
                if (npc != null)
                {
                    return npc.Name;
                }
                return Character.Name;
            }
            // Writes go to the saved data, but while an NPC is attached the getter keeps returning
            // npc.Name, so a set value only shows once npc is null.
            set => Character.Name = value;
        }

        [JsonIgnore]
        public string AppearanceID
        {
            get
            {
                if (npc != null)
                {
                    return npc?.Appearance.Id;
                }
                return Character.AppearanceID;
            }
            set => Character.AppearanceID = value;
        }
        [JsonIgnore]
        public string Description
        {
            get => Character.Description;
            set => Character.Description = value;
        }
        [JsonIgnore]
        public Sprite HeadSprite => Character.HeadSprite;

        public EventBasedEnumArray<EquipType, InventoryEx> Equip => Character.Equip;
        public TakeWeaponMode TakeWeaponMode
        {
            get => Character.TakeWeaponMode;
            set => Character.TakeWeaponMode = value;
        }
        public CreatureType CreatureType => Character.CreatureType;
        /// <summary>
        /// 稱號名稱
        /// </summary>
        public string NicknameID
        {
            get => Character.NicknameID;
            set => Character.NicknameID = value;
        }
        /// <summary>
        /// 稱號名稱
        /// </summary>
        [JsonIgnore]
        public NicknameItem Nickname
        {
            get
            {
                return Character.Nickname;
            }
            set
            {
                Character.Nickname = value;
            }
        }
        /// <summary>
        /// 天賦
        /// </summary>
        public TalentData TalentData => Character.TalentData;
        /// <summary>
        /// 正在使用的內功
        /// </summary>
        [JsonIgnore]
        public ISkillTree CurrentNeiGong => Character.CurrentNeiGong;
        public string CurrentNeiGongID
        {
            get => Character.CurrentNeiGongID;
            set => Character.CurrentNeiGongID = value;
        }
        /// <summary>
        /// 正在使用的青功
        /// </summary>
        public string CurrentQingGongID
        {
            get => Character.CurrentQingGongID;
            set => Character.CurrentQingGongID = value;
        }

        /// <summary>
        /// 主角, 盟友, 敵人等所有跟角色有關的數值
        /// </summary>
        public CharacterPropertyArray Data => Character.Data;
        /// <summary>
        /// NPC 取得的武學 (不包含正在學習的腳本)
        /// </summary>
        public LearnedSkillTree SkillTree => Character.SkillTree;
        [JsonIgnore]
        public ILearningSkillNode LearningSkillNode => Character.LearningSkillNode;
        /// <summary>
        /// 只有主角, 同伴有 (之所以不寫在 PlayerData 內是避免同伴被忘記而不能使用道具)
        /// </summary>
        public Inventory Inventory => Character.Inventory;
        /// <summary>
        /// Logic
        /// </summary>
        [JsonIgnore]
        public (int min, int max) ResetTime => Character.ResetTime;
        [JsonIgnore]
        public int ReplenushInterval => Character.ReplenushInterval;
        public int MaxWeight => Character.MaxWeight;
        /// <summary>
        /// Carried weight comes from the equipment array only; Inventory contents are not counted
        /// here.
        /// </summary>
        public int Weight => Character.Equip.Weight;
        /// <summary>
        /// The talent data itself serves as the radar view; no separate object is built.
        /// </summary>
        public ITalnetRadar TalnetRadar => TalentData;
        /// <summary>
        /// Recomputed on every read through Character.GetExpFactor.
        /// </summary>
        public float ExpFactor => Character.GetExpFactor();

        public CharacterData(Character character)
        {
            Character = character;
        }

        /// <summary>
        /// Does nothing when Character is null; otherwise delegates to Character.AddExp with fixed
        /// flag arguments.
        /// </summary>
        public void AddExp(int value)
        {
            if (Character != null)
            {
                Character.AddExp(value, true, false);
            }
        }

        /// <summary>
        /// Nothing is undone on disable, so npc keeps its last value.
        /// </summary>
        public void OnDisabled(Artemis.Entity e)
        {

        }

        [Sample]
        public void OnEnabled(Artemis.Entity e)
        {
            // GetComponent may return null, so the null-conditional leaves npc null for entities
            // without an NPC component, and SetNpc then receives that null as well.
            npc = e.GetComponent<NpcObjectComponent>()?.Npc;
            Character.SetNpc(npc);
        }
    }
}
