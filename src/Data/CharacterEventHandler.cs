/*
 * Supplies the callbacks that CharacterManager attaches to each Character's events, and replays
 * saved progress when a character is registered. The delegates are created once in the constructor
 * and exposed through read-only properties, so the same instances are used for both += and -=.
 * OnInitial re-applies the current neigong, clicked talent nodes and clicked skill nodes to the
 * character's properties before calling Initialized. Head icons are cached per character id in
 * iconCache, which OnNpcDataChange also writes. Once an NPC's head image is stored there,
 * OnIconCreate returns it without loading from resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.Data
{
    public class CharacterEventHandler
    {
        private Action<Character, string> neigongChangeDelegate;
        private Action<Character, string> skillLearnedDelegate;
        private Action<Character, string> nicknameChangeDelegate;
        private Action<Character, NpcItem> npcDataChangeDelegate;
        private Func<Character, Sprite> iconCreateDelegate;
        private Func<Character, int, int> expGainDelegate;

        public Action<Character, string> NeigongChangeDelegate => neigongChangeDelegate;

        public Action<Character, string> SkillLearnedDelegate => skillLearnedDelegate;

        public Action<Character, string> NicknameChangeDelegate => nicknameChangeDelegate;

        public Action<Character, NpcItem> NpcDataChangeDelegate => npcDataChangeDelegate;

        public Func<Character, Sprite> IconCreateDelegate => iconCreateDelegate;

        public Func<Character, int, int> ExpGainDelegate => expGainDelegate;

        private readonly IDataProvider data;
        private readonly IResourceProvider resource;
        private readonly Sprite defaultIcon;

        /// <summary>
        /// Keyed by character id with the default case-sensitive comparison, unlike
        /// CharacterDictionary. A null sprite from a failed load is cached too, so that load is not
        /// retried.
        /// </summary>
        private readonly Dictionary<string, Sprite> iconCache = new Dictionary<string, Sprite>();

        public CharacterEventHandler(IDataProvider data, IResourceProvider resource)
        {
            this.data = data;
            this.resource = resource;
            neigongChangeDelegate = OnNeigongChange;
            skillLearnedDelegate = OnSkillLearned;
            nicknameChangeDelegate = OnEquipNickName;
            npcDataChangeDelegate = OnNpcDataChange;
            iconCreateDelegate = OnIconCreate;
            expGainDelegate = OnAddExp;
        }

        /// <summary>
        /// Rebuilds bonuses that are derived rather than stored: neigong passives, talent node
        /// values and property bonuses, and passive or property-add skill nodes.
        /// CharacterManager.AddEvent calls this before subscribing the handlers.
        /// </summary>
        internal void OnInitial(Character character)
        {
            if (!string.IsNullOrEmpty(character.CurrentNeiGongID))
            {
                // Uses the same path as a live switch, so CurrentNeiGong is resolved from the id
                // and its passive properties are applied.
                OnNeigongChange(character, character.CurrentNeiGongID);
            }

            using (Extensions.Sample("OnTalentChange"))
            {
                TalentData talentData = character.TalentData;
                if (talentData.ClickedNodes.HasData())
                {
                    for (int i = 0; i < talentData.ClickedNodes.Count; i++)
                    {
                        // Talent node ids that do not resolve to a TalentItem are skipped without
                        // an error.
                        TalentItem item = data.Get<TalentItem>(talentData.ClickedNodes[i]);
                        if (item != null)
                        {
                            if (item.Values != null)
                                talentData.AddValues(item.Values);

                            if (item.PropertyValues != null)
                                character.PropertiesChange(item.PropertyValues, true, false);
                        }
                    }
                }
            }

            using (Extensions.Sample("OnSkillChange"))
            {
                foreach (LearnSkill learn in character.SkillTree.LearnedSkill.Values)
                {
                    if (learn.ClickedNodes.HasData())
                    {
                        for (int i = 0; i < learn.ClickedNodes.Count; i++)
                        {
                            string nodeID = learn.ClickedNodes[i];
                            SkillNodeItem item = data.Get<SkillNodeItem>(nodeID);
                            if (item != null)
                            {
                                // Only property-add and passive nodes carry stat bonuses; other
                                // node types add nothing here, matching OnSkillLearned.
                                if (item.Type == SkillNodeType.PropertyAdd || item.Type == SkillNodeType.Passive)
                                {
                                    if (item.PropertyAddValue != null)
                                        character.PropertiesChange(item.PropertyAddValue, true, false);
                                }
                            }
                        }
                    }
                }
            }

            // The character is marked initialized only after all bonuses have been applied.
            character.Initialized();
        }

        /// <summary>
        /// A cache hit is returned directly. A miss formats GameConfig.HeadImagePath with the id,
        /// loads that sprite and caches the result, even if it is null. A null icon is replaced by
        /// defaultIcon before returning.
        /// </summary>
        internal Sprite OnIconCreate(Character character)
        {
            Sprite icon = null;
            if (iconCache.ContainsKey(character.Id))
            {
                icon = iconCache[character.Id];
            }
            else
            {
                string headImage = string.Format(GameConfig.HeadImagePath, character.Id);
                icon = resource.Load<Sprite>(headImage);
                iconCache.Add(character.Id, icon);
            }

            if (icon == null)
            {
                icon = defaultIcon;
            }

            return icon;
        }

        [Sample]
        internal void OnNeigongChange(Character character, string neigongId)
        {
            // Passed by ref so that GetNeigongPassiveProperties can fill it, for the old neigong
            // and then for the new one.
            var passiveProperties = new EnumDictionary<CharacterProperty, int>(false);
            if (character.CurrentNeiGong != null)
            {
                character.CurrentNeiGong.GetNeigongPassiveProperties(character.SkillTree, ref passiveProperties);
                character.PropertiesChange(passiveProperties, true, true);
                character.CurrentNeiGong = null;
            }
            var item = data.Get<SkillTreeItem>(neigongId);
            // An unknown id leaves the character with no neigong, because the old one has already
            // been removed above.
            if (item == null)
            {
                Debug.LogError($"找不到 ID = {neigongId} 的技能 !!");
                return;
            }
            // Assigned before the FirstSkill check, so a tree without a starting skill still
            // becomes current but gives no passive bonuses.
            character.CurrentNeiGong = item;

            if (item.FirstSkill == null)
            {
                Debug.LogError($"技能 {item.Name} ({item.Id}) 找不到起始技能 !!");
                return;
            }

            item.GetNeigongPassiveProperties(character.SkillTree, ref passiveProperties);
            character.PropertiesChange(passiveProperties, true, false);
        }

        /// <summary>
        /// Stat bonuses apply to every character. The rest runs only for current teammates and for
        /// nodes of type Skill: it places the skill on the shortcut bar and possibly in the counter
        /// slot.
        /// </summary>
        internal void OnSkillLearned(Character character, string skillId)
        {
            SkillNodeItem item = data.Get<SkillNodeItem>(skillId);
            if (item != null)
            {
                if (item.Type == SkillNodeType.PropertyAdd || item.Type == SkillNodeType.Passive)
                {
                    if (item.PropertyAddValue != null)
                        character.PropertiesChange(item.PropertyAddValue, true, false);
                }
            }

            if (!Game.Teammates.ContainsCharacterId(character.Id))
                return;

            if (item == null || item.Type != SkillNodeType.Skill)
                return;

            Dictionary<string, string[]> skillShortcut = Game.PlayData.SkillShortcut;

            // Ensures the character's shortcut array exists and has at least MaxSkillShortcutCount
            // slots. A shorter saved array is copied into a new full-length one, keeping entries
            // at their indices. Example: with a maximum of 8 and a saved array of 6, entries 0–5
            // are copied and slots 6–7 start null.
            if (!skillShortcut.ContainsKey(character.Id))
            {
                skillShortcut.Add(character.Id, new string[GameConfig.MaxSkillShortcutCount]);
            }
            else if (skillShortcut[character.Id].Length < GameConfig.MaxSkillShortcutCount)
            {
                string[] newArray = new string[GameConfig.MaxSkillShortcutCount];
                for (int i = 0; i < skillShortcut[character.Id].Length; i++)
                {
                    newArray[i] = skillShortcut[character.Id][i];
                }
                skillShortcut[character.Id] = newArray;
            }

            // A skill already on the bar is not added again. Otherwise it takes the first null or
            // empty slot, and it is not placed at all when every slot is taken.
            if (Array.IndexOf(skillShortcut[character.Id], skillId) == -1)
            {
                int index = Array.FindIndex(skillShortcut[character.Id], str => str == null || string.IsNullOrEmpty(str));
                if (index != -1)
                {
                    skillShortcut[character.Id][index] = skillId;
                }
            }

            if (item.IsCounter)
            {
                Dictionary<string, string> skillCounter = Game.PlayData.SkillCounter;

                // The counter slot is filled only when an entry for this character already exists
                // and is empty; a missing key is not created here.
                if (skillCounter.ContainsKey(character.Id) && skillCounter[character.Id].IsNullOrEmpty())
                {
                    skillCounter[character.Id] = skillId;
                }
            }
        }

        /// <summary>
        /// A non-empty id removes the current title's bonuses and equips the new one; an empty id
        /// takes the title and its bonuses off.
        /// </summary>
        internal void OnEquipNickName(Character character, string nicknameId)
        {
            // 取消裝備稱號
            if (!string.IsNullOrEmpty(nicknameId))
            {
                // Before the swap, the old title's nonzero effects are subtracted from Extra.
                // Effect is indexed by property position, so entry i applies to character.Data[i].
                if (character.Nickname != null)
                {
                    // 值為 false 的時候, 該稱號還是看得到, 只是顯示成灰色
                    character.Nickname.isAvailable = true;
                    character.Nickname.isNew = false;

                    // 有資料的話才執行
                    if (character.Nickname.Effect != null)
                    {
                        for (int i = 0; i < character.Nickname.Effect.Count; i++)
                        {
                            if (character.Nickname.Effect[i] != 0)
                            {
                                character.Data[i].Extra -= character.Nickname.Effect[i];
                            }
                        }
                    }
                }
                // The old id and title are cleared first, so a failed lookup below leaves the
                // character with no title rather than the old one.
                character.NicknameID = string.Empty;
                character.Nickname = null;
                character.Nickname = data.Get<NicknameItem>(nicknameId);
                if (character.Nickname != null)
                {
                    character.NicknameID = nicknameId;
                    // Only the character whose id is exactly "Player" (case-sensitive comparison)
                    // records a newly equipped title in AvailableNicknames, and only when that id
                    // is not already listed.
                    if (!Game.PlayData.AvailableNicknames.Exists(id => id == character.Nickname.Id) && character.Id.Equals("Player"))
                    {
                        // 主角目前才能夠取得稱號, 敵方, 盟友目前沒有稱號這功能, 記得在取得稱號時要將 Character.Nickname 進行初始化
                        Game.PlayData.AvailableNicknames.Add(character.Nickname.Id);
                        character.Nickname.isAvailable = true;
                    }

                    // 有資料的話
                    if (character.Nickname.Effect != null)
                    {
                        for (int i = 0; i < character.Nickname.Effect.Count; i++)
                        {
                            if (character.Nickname.Effect[i] != 0)
                            {
                                character.Data[i].Extra += character.Nickname.Effect[i];
                            }
                        }
                        return;
                    }
                }
                else
                {
                    Debug.LogError($"找不到ID = {nicknameId}的稱號");
                    return;
                }
            }
            else
            {
                // Every effect entry is subtracted here; zero entries change nothing.
                if (character.Nickname?.Effect != null)
                {
                    for (int i = 0; i < character.Nickname.Effect.Count; i++)
                    {
                        character.Data[i].Extra -= character.Nickname.Effect[i];
                    }
                }
                character.Nickname = null;
                character.NicknameID = string.Empty;
            }
        }

        /// <summary>
        /// With an NpcItem, display data and behaviour settings are copied from it and its
        /// CharacterItem, and the NPC's head image replaces any cached icon. Without one, only the
        /// player id (compared ignoring case) is reset to the configured player name, gender,
        /// animation mapping and level formula. Any other id is left untouched.
        /// </summary>
        internal void OnNpcDataChange(Character character, NpcItem item)
        {
            if (item != null)
            {
                character.SurName = string.Empty;
                character.Name = item.Name;

                character.AppearanceID = item.AppearanceId;
                character.ResetTime = item.CharacterItem.ResetRange;
                character.ReplenushInterval = item.CharacterItem.ReplenushInterval;
                character.AnimationMapping = item.CharacterItem.AnimationMapping;
                character.CreatureType = item.CharacterItem.CreatureType;
                character.Gender = item.Gender;
                character.CharacteristicId = item.CharacterItem.BattleCharacteristicId;
                character.levelFormula = item.CharacterItem.LevelFormula;

                if (iconCache.ContainsKey(character.Id))
                {
                    iconCache[character.Id] = item.HeadImage;
                }
                else
                {
                    iconCache.Add(character.Id, item.HeadImage);
                }
            }
            else if (character.Id.Equals(GameConfig.PlayerTag, StringComparison.InvariantCultureIgnoreCase))
            {
                var characterProperty = data.Get<CharacterPropertyItem>(GameConfig.PlayerTag);
                string animationMapping = Game.PlayData.PlayerAnimationMapping;
                character.AnimationMapping = data.Get<AnimationMappingItem>(animationMapping);
                character.levelFormula = characterProperty.LevelFormula;
                character.Gender = GameConfig.Gender;
                character.SurName = GameConfig.PlayerSurname;
                character.Name = GameConfig.PlayerName;
            }
        }

        /// <summary>
        /// Scales raw exp by the character's factor and rounds up. For example, 10 exp with a
        /// factor of 1.25 gives 12.5, returned as 13.
        /// </summary>
        internal int OnAddExp(Character character, int exp)
        {
            float fEXP = exp * character.GetExpFactor();
            return Mathf.CeilToInt(fEXP);
        }
    }
}
