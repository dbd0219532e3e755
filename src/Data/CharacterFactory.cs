/*
 * Builds new Character objects from CharacterPropertyItem templates, setting base properties,
 * default skills, starting equipment and default talents. Create(string) resolves the template by
 * id and throws on an empty id or a missing template. Properties are set before equipment, because
 * equipping adds its bonuses onto character.Data. The factory also owns a default
 * CharacterFormulas built from the same data provider.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Utility;

namespace Fenratro.Data
{
    public class CharacterFactory
    {
        private IDataProvider data;

        public readonly CharacterFormulas defaultFormulas;

        public CharacterFactory(IDataProvider data)
        {
            this.data = data;
            defaultFormulas = new CharacterFormulas(data);
        }

        public Character Create(string id)
        {
            if (id.IsNullOrEmpty())
                throw new Exception($"建立 Character 時 ID 為空 !!");

            var model = data.Get<CharacterPropertyItem>(id);
            if (model == null)
                throw new Exception($"建立 Character 時找不到 ID = {id} 的 CharacterPropertyItem !!");
            
            return Create(model);
        }

        public Character Create(CharacterPropertyItem item)
        {
            Character character = new Character();
            character.Id = item.Id;
            character.Description = item.Desc;
            character.NicknameID = item.DefaultNicknameID;
            character.TakeWeaponMode = item.TakeWeaponMode;
            character.CharacteristicId = item.BattleCharacteristicId;
            character.SetLevel(item.Level);
            character.Inventory = new Inventory(item.Inventory);
            // Properties must exist before CreateEquip runs, since it adds equipment bonuses into
            // character.Data.
            character.Data = CreateProperty(character, item);
            character.SkillTree = CreateSkillTree(character, item);
            character.Equip = CreateEquip(character, item);
            character.TalentData = CreateTalent(character, item);
            return character;
        }

        /// <summary>
        /// Copies every template property value into Base, overwriting rather than adding. When the
        /// template has no Property table, the array keeps its defaults.
        /// </summary>
        private CharacterPropertyArray CreateProperty(Character character, CharacterPropertyItem item)
        {
            CharacterPropertyArray data = character.Data ?? new CharacterPropertyArray();
            if (item.Property != null)
            {
                var members = EnumCacheFor<CharacterProperty>.Members;
                for (int i = 0; i < members.Count; i++)
                {
                    CharacterProperty p = members[i].value;
                    data[p].Base = item.Property[p];
                }
            }
            return data;
        }

        private LearnedSkillTree CreateSkillTree(Character character, CharacterPropertyItem item)
        {
            // Each default skill book is added once, keyed by BookId; null nodes, empty book ids
            // and duplicates are skipped. When several default books are neigong books, the last
            // one becomes the current neigong.
            LearnedSkillTree skill = character.SkillTree ?? new LearnedSkillTree();
            if (item.DefaultSkill.HasData())
            {
                for (int i = 0; i < item.DefaultSkill.Count; i++)
                {
                    var node = item.DefaultSkill[i];
                    if (node == null)
                        continue;

                    if (node.BookId.IsNullOrEmpty())
                        continue;

                    if (skill.LearnedSkill.ContainsKey(node.BookId))
                        continue;

                    // The book id must resolve to a SkillTreeItem, since its MaxExp and Type are
                    // read directly.
                    var skillTreeItem = data.Get<SkillTreeItem>(node.BookId);
                    skill.LearnedSkill.Add(node.BookId, new LearnSkill(node, skillTreeItem.MaxExp, false));

                    if (skillTreeItem.Type == InventoryType.Neigong_Book)
                        character.CurrentNeiGongID = skillTreeItem.Id;
                }
            }
            return skill;
        }

        /// <summary>
        /// For each equip slot with an item id, an InventoryEx is built. If its Item resolves, the
        /// item's property bonuses are applied before it goes into the slot. MaxHP and MaxMP
        /// bonuses also raise HP and MP by the same amount; for example, a +20 MaxHP item moves
        /// Base MaxHP from 100 to 120 and HP from 100 to 120. Other properties go through
        /// AddProperty.
        /// </summary>
        private CharacterEquipArray CreateEquip(Character character, CharacterPropertyItem item)
        {
            CharacterEquipArray equip = character.Equip ?? new CharacterEquipArray();

            if (item.Equip != null)
            {
                var members = EnumCacheFor<EquipType>.Members;
                for (int i = 0; i < members.Count; i++)
                {
                    EquipType type = members[i].value;
                    string equipId = item.Equip[type];
                    if (equipId.IsNullOrEmpty() == false)
                    {
                        var inv = new InventoryEx
                        {
                            ItemId = equipId,
                            IsNew = false
                        };
                        // Ids whose Item does not resolve are dropped, and the slot stays empty.
                        if (inv.Item != null)
                        {
                            if (inv.Item is EquipInventoryItem eitem && eitem.Property != null)
                            {
                                var ps = EnumCacheFor<CharacterProperty>.Members;
                                for (int j = 0; j < ps.Count; j++)
                                {
                                    CharacterProperty p = ps[j].value;
                                    int v = eitem.Property[ps[j].value];
                                    if (v != 0)
                                    {
                                        if (p == CharacterProperty.MaxHP)
                                        {
                                            character.Data[p].Base += v;
                                            character.Data[CharacterProperty.HP].Base += v;
                                        }
                                        else if (p == CharacterProperty.MaxMP)
                                        {
                                            character.Data[p].Base += v;
                                            character.Data[CharacterProperty.MP].Base += v;
                                        }
                                        else
                                        {
                                            character.AddProperty(p, v, false);
                                        }
                                    }
                                }
                            }

                            equip[type] = inv;
                            // Called once for each slot as it is filled.
                            character.OnEquipChange(type, inv);
                        }
                    }
                }
            }

            return equip;
        }

        /// <summary>
        /// Sets the starting talent points and records each non-null default node as clicked. The
        /// node bonuses themselves are applied later by CharacterEventHandler.OnInitial.
        /// </summary>
        private TalentData CreateTalent(Character character, CharacterPropertyItem item)
        {
            TalentData talent = character.TalentData ?? new TalentData();

            if (item.DefaultTalent != null)
            {
                talent.NewPoint = item.DefaultTalent.Point;
                var nodes = item.DefaultTalent.TalentNodes;
                if (nodes.HasData())
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        if (nodes[i] != null)
                            talent.ClickedNodes.Add(nodes[i].Id);
                    }
                }
            }

            return talent;
        }
    }
}
