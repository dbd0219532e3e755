using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Fenratro.Utility;
using MessagePack;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// A character of a game, what a save keeps of it: who it is, level and experience, stats,
    /// bag, equipment, learned skills and talents. CharacterFactory makes it from its
    /// CharacterPropertyItem and CharacterManager subscribes CharacterEventHandler to its events,
    /// which carry out what a change means (switching the inner art, equipping a title, learning a
    /// node, taking over an NPC's data, the portrait, scaling experience).
    /// </summary>
    public class Character : Upgradeable, ICharacter
    {
        // A save keeps the properties; their fields are left out.
        [IgnoreMember] private string id;
        [IgnoreMember] private string name;
        [IgnoreMember] private string surName;
        [IgnoreMember] private string description;
        [IgnoreMember] private string appearanceID;
        [IgnoreMember] private string nicknameID;
        [IgnoreMember] private TakeWeaponMode takeWeaponMode;
        [IgnoreMember] private Gender gender;
        [IgnoreMember] private CreatureType creatureType;
        [IgnoreMember] private string currentNeiGongID;
        [IgnoreMember] private string currentQingGongID;
        [IgnoreMember] private NicknameItem nickname;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the new id when CurrentNeiGongID changes.
        /// </summary>
        public event Action<Character, string> NeigongChange;

        /// <summary>
        /// Raised with the node id when a skill node is learned.
        /// </summary>
        public event Action<Character, string> SkillLearned;

        /// <summary>
        /// Raised by EquipNickName with the title id (empty to take the title off).
        /// </summary>
        public event Action<Character, string> NicknameChange;

        /// <summary>
        /// Raised by SetNpc with the NPC that now plays this character, or null.
        /// </summary>
        public event Action<Character, NpcItem> NpcDataChange;

        /// <summary>
        /// Gives the portrait, read by HeadSprite.
        /// </summary>
        public event Func<Character, Sprite> IconCreate;

        /// <summary>
        /// Scales experience before AddExp applies it.
        /// </summary>
        public event Func<Character, int, int> ExpGain;

        public string Id
        {
            get { return id; }
            set { Set(ref id, value); }
        }

        public string Name
        {
            get { return name; }
            set { Set(ref name, value); }
        }

        public string SurName
        {
            get { return surName; }
            set { Set(ref surName, value); }
        }

        public string Description
        {
            get { return description; }
            set { Set(ref description, value); }
        }

        public string AppearanceID
        {
            get { return appearanceID; }
            set { Set(ref appearanceID, value); }
        }

        /// <summary>
        /// The title worn; CharacterEventHandler sets it together with Nickname.
        /// </summary>
        public string NicknameID
        {
            get { return nicknameID; }
            set { Set(ref nicknameID, value); }
        }

        [IgnoreMember, JsonIgnore]
        public NicknameItem Nickname
        {
            get { return nickname; }
            set { Set(ref nickname, value); }
        }

        public TakeWeaponMode TakeWeaponMode
        {
            get { return takeWeaponMode; }
            set { Set(ref takeWeaponMode, value); }
        }

        public Gender Gender
        {
            get { return gender; }
            set { Set(ref gender, value); }
        }

        public CreatureType CreatureType
        {
            get { return creatureType; }
            set { Set(ref creatureType, value); }
        }

        /// <summary>
        /// The battle AI script of the character.
        /// </summary>
        public string CharacteristicId { get; set; }

        [IgnoreMember, JsonIgnore]
        public AnimationMappingItem AnimationMapping { get; set; }

        /// <summary>
        /// The level-up, experience and weight formulas; taken from the template when an NPC (or,
        /// for the player, the player's template) is attached.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public CharacterFormulas levelFormula;

        /// <summary>
        /// Hours before the character comes back once defeated: a random value in min to max.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public (int min, int max) ResetTime { get; set; }

        /// <summary>
        /// Hours before an item taken from the character is restocked.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public int ReplenushInterval { get; set; }

        [IgnoreMember, JsonIgnore]
        public Sprite HeadSprite => IconCreate?.Invoke(this);

        public Inventory Inventory { get; set; } = new Inventory();

        public CharacterPropertyArray Data { get; set; } = new CharacterPropertyArray();

        public LearnedSkillTree SkillTree { get; set; } = new LearnedSkillTree();

        public CharacterEquipArray Equip { get; set; } = new CharacterEquipArray();

        public TalentData TalentData { get; set; } = new TalentData();

        /// <summary>
        /// The book being studied (SkillTree.CurrentSkillTreeId), or null.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public ILearningSkillNode LearningSkillNode => SkillTree?[SkillTree.CurrentSkillTreeId];

        /// <summary>
        /// The inner art in use; CharacterEventHandler keeps it in step with CurrentNeiGongID.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public SkillTreeItem CurrentNeiGong { get; set; }

        [IgnoreMember]
        ISkillTree ICharacter.CurrentNeiGong => CurrentNeiGong;

        /// <summary>
        /// Setting another inner art raises NeigongChange.
        /// </summary>
        public string CurrentNeiGongID
        {
            get { return currentNeiGongID; }
            set
            {
                if (Set(ref currentNeiGongID, value))
                {
                    NeigongChange?.Invoke(this, value);
                }
            }
        }

        public string CurrentQingGongID
        {
            get { return currentQingGongID; }
            set { Set(ref currentQingGongID, value); }
        }

        [IgnoreMember, JsonIgnore]
        public int MaxWeight => levelFormula != null ? levelFormula.GetMaxWeight(this) : 9999;

        public float GetExpFactor()
        {
            return levelFormula != null ? levelFormula.GetExpFactor(this) : 1f;
        }

        /// <summary>
        /// The MaxHP a level adds.
        /// </summary>
        public int GetMaxHpByLevel()
        {
            return levelFormula != null ? levelFormula.GetMaxHpByLevel(this) : 0;
        }

        /// <summary>
        /// The MaxMP a level adds.
        /// </summary>
        public int GetMaxMpByLevel()
        {
            return levelFormula != null ? levelFormula.GetMaxMpByLevel(this) : 0;
        }

        /// <summary>
        /// Adds experience. With useFactor it is first scaled by ExpGain (the character's
        /// experience factor, rounded up). Unless onlyCharacter, the book being studied takes
        /// GameData.SkillExpDistributionRate of it (rounded up, up to the book's MaxExp), and the
        /// character the rest. Each level gained adds GetMaxHpByLevel to MaxHP and GetMaxMpByLevel
        /// to MaxMP and fills HP and MP; a level lost takes the same amounts back.
        /// </summary>
        public void AddExp(int exp, bool useFactor, bool onlyCharacter)
        {
            if (useFactor && ExpGain != null)
            {
                exp = ExpGain(this, exp);
            }
            if (!onlyCharacter && exp > 0 && LearningSkillNode is LearnSkill book && book.CurrentExp < book.MaxExp)
            {
                var rate = Game.PlayData != null ? Game.PlayData.SkillExpDistributionRate : 0.5f;
                var share = Mathf.Min(Mathf.CeilToInt(exp * rate), book.MaxExp - book.CurrentExp);
                book.CurrentExp += share;
                exp -= share;
            }
            if (exp == 0)
            {
                return;
            }
            var lastLevel = Level;
            AddExp(exp);
            if (Level != lastLevel)
            {
                OnLevelChanged(lastLevel);
            }
        }

        /// <summary>
        /// Adds value to a stat, to its Base or, with isExtra, to its Extra. HP and MP stay within
        /// 0 and their maximum.
        /// </summary>
        public void AddProperty(CharacterProperty property, int value, bool isExtra = false)
        {
            if (value == 0)
            {
                return;
            }
            if (isExtra)
            {
                Data[property].Extra += value;
            }
            else
            {
                Data[property].Base += value;
            }
            ClampHpMp();
        }

        /// <summary>
        /// Adds every value (to Extra when isExtra), or takes them away when reverse.
        /// </summary>
        public void PropertiesChange(IEnumerable<KeyValuePair<CharacterProperty, int>> values, bool isExtra, bool reverse)
        {
            if (values == null)
            {
                return;
            }
            foreach (var pair in values)
            {
                if (pair.Value == 0)
                {
                    continue;
                }
                if (isExtra)
                {
                    Data[pair.Key].Extra += reverse ? -pair.Value : pair.Value;
                }
                else
                {
                    Data[pair.Key].Base += reverse ? -pair.Value : pair.Value;
                }
            }
            ClampHpMp();
        }

        /// <summary>
        /// Follows a change of equipment: a book put in the Book slot becomes the book being
        /// studied (learned from now on if it was not), and taking it off stops the study.
        /// </summary>
        public void OnEquipChange(EquipType type, InventoryEx equip)
        {
            if (type != EquipType.Book)
            {
                return;
            }
            var book = equip?.Item as SkillTreeItem;
            if (book == null)
            {
                SkillTree.CurrentSkillTreeId = string.Empty;
                return;
            }
            if (!SkillTree.LearnedSkill.ContainsKey(book.Id))
            {
                SkillTree.LearnedSkill.Add(book.Id, new LearnSkill { BookId = book.Id, MaxExp = book.MaxExp, IsNew = true });
            }
            SkillTree.CurrentSkillTreeId = book.Id;
        }

        /// <summary>
        /// Learns a node of a book the character has: records it and raises SkillLearned, whose
        /// handler applies its stats. Returns false when the book is not learned or the node
        /// already is.
        /// </summary>
        public bool LearnSkillNode(string bookId, string nodeId)
        {
            var learn = SkillTree[bookId];
            if (learn == null || nodeId.IsNullOrEmpty() || learn.ClickedNodes.Contains(nodeId))
            {
                return false;
            }
            learn.ClickedNodes.Add(nodeId);
            SkillLearned?.Invoke(this, nodeId);
            return true;
        }

        /// <summary>
        /// Puts on the title of that id, or takes the title off with an empty id.
        /// </summary>
        public void EquipNickName(string nicknameId)
        {
            NicknameChange?.Invoke(this, nicknameId ?? string.Empty);
        }

        /// <summary>
        /// The NPC that now plays this character (null for none); the NpcDataChange handler copies
        /// its data in.
        /// </summary>
        public void SetNpc(NpcItem npcItem)
        {
            NpcDataChange?.Invoke(this, npcItem);
        }

        /// <summary>
        /// Called once the stored effects are replayed: the worn title, which a save keeps by id
        /// only, is looked up again and its Effect added.
        /// </summary>
        public void Initialized()
        {
            if (nickname != null || nicknameID.IsNullOrEmpty() || Game.Data == null)
            {
                return;
            }
            Nickname = Game.Data.Get<NicknameItem>(nicknameID);
            if (Nickname?.Effect != null)
            {
                for (int i = 0; i < Nickname.Effect.Count; i++)
                {
                    Data[i].Extra += Nickname.Effect[i];
                }
            }
        }

        private void OnLevelChanged(int lastLevel)
        {
            var levels = Level - lastLevel;
            Data[CharacterProperty.MaxHP].Base += levels * GetMaxHpByLevel();
            Data[CharacterProperty.MaxMP].Base += levels * GetMaxMpByLevel();
            if (levels > 0)
            {
                var hp = Data[CharacterProperty.HP];
                var mp = Data[CharacterProperty.MP];
                hp.Base = Data[CharacterProperty.MaxHP].Value - hp.Extra;
                mp.Base = Data[CharacterProperty.MaxMP].Value - mp.Extra;
            }
            ClampHpMp();
            OnPropertyChanged(nameof(Level));
        }

        private void ClampHpMp()
        {
            Clamp(CharacterProperty.HP, CharacterProperty.MaxHP);
            Clamp(CharacterProperty.MP, CharacterProperty.MaxMP);
        }

        private void Clamp(CharacterProperty current, CharacterProperty max)
        {
            var property = Data[current];
            var value = Mathf.Clamp(property.Value, 0, Mathf.Max(0, Data[max].Value));
            property.Base += value - property.Value;
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return $"{Id} {SurName}{Name} Lv{Level}";
        }
    }
}
