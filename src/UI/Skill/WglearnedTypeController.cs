/*
 * Lists a character's learned skills for one CellType and applies the player's choice. UpdateTree
 * fills the inherited treeList, and UpdateModelView reports its count through UpdateView.
 * UpdateCell, SelectCell and ClickCell read entries back by index, so the list must be rebuilt
 * before cells are drawn. For NeiGong a click sets the character's CurrentNeiGongID to the skill's
 * tree; for Martial it stores the skill as the character's counter in Game.PlayData.SkillCounter.
 * Other cell types produce an empty list.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI.Skill
{
    public class WglearnedTypeController : WgLearnedSkillController
    {
        private WgLearnedSkillController.CellType type;

        private Character character;

        #region Event
        public Action<Sprite, string, Color> OnCellCkick;

        public Action<RectTransform, SkillNodeItem> OnCellSelect;

        public Action OnCellDeselect;
        #endregion

        #region UIWidget
        /// <summary>
        /// The parameterless constructor leaves character null and type at its default until
        /// ChangeCharacter supplies them.
        /// </summary>
        public WglearnedTypeController() : base(null) { }

        public WglearnedTypeController(Character model, CellType cellType) : base(model)
        {
            character = model;
            type = cellType;
        }
        #endregion

        /// <summary>
        /// Rebuilds treeList from the character's learned trees; trees missing from the data are
        /// logged and skipped. NeiGong adds at most one node per Neigong_Book tree, and only when
        /// its first skill is learned. Martial adds every learned node, from any tree, whose
        /// GetNodeAfterLua result is a counter.
        /// </summary>
        protected override void UpdateTree(Character model)
        {
            if (model == null) return;

            treeList.Clear();

            foreach (var learnSkill in model.SkillTree.LearnedSkill)
            {
                SkillTreeItem skillTreeItem = Game.Data.Get<SkillTreeItem>(learnSkill.Key);
                if (skillTreeItem == null)
                {
                    Logger.LogError($"找不到ID={learnSkill.Key}的技能樹");
                    continue;
                }
                
                if (type == CellType.NeiGong && skillTreeItem.Type == InventoryType.Neigong_Book)
                {
                    SkillNodeItem firstSkillNode = skillTreeItem.FirstSkill;//內功（初級）
                    if (model.SkillTree.HasSkill(firstSkillNode.Id))
                    {
                        SkillNodeItem nodeItem = firstSkillNode.GetNodeAfterLua(model);//指定內功（中級或高級）
                        treeList.Add(nodeItem);
                    }
                }
                else if (type == CellType.Martial)
                { 
                    foreach (SkillNodeItem node in skillTreeItem.GetNodes())//拿武功所有技能（及高、中、初級武功）
                    {
                        if (model.SkillTree.HasSkill(node.Id))//查武功的有沒有在已學武功中
                        {
                            var skillNode = node.GetNodeAfterLua(model);
                            if (skillNode.IsCounter)
                            {
                                treeList.Add(skillNode);
                            }
                        }
                    }
                }
            }
        }

        #region Callback
        public override void UpdateModelView()
        {
            if (Model == null) return;

            UpdateTree(Model);

            UpdateView?.Invoke(treeList.Count);
        }

        /// <summary>
        /// index must be within treeList, and nothing happens unless Model has learned the listed
        /// node. Each label key is nameof(CharacterProperty) followed by the enum's integer value;
        /// a value of 5 would read CharacterProperty5.
        /// </summary>
        public override void ClickCell(int index)
        {
            SkillNodeItem skillNodeItem = treeList[index] as SkillNodeItem;
            if (skillNodeItem != null)
            {
                if (!Model.SkillTree.HasSkill(skillNodeItem.Id)) return;
                
                IDataProvider provider = Game.Data;
                if (type == CellType.NeiGong) //更換當前使用心法
                {
                    // The tree id, not the node id, is what gets stored.
                    ApplyNeigong(skillNodeItem.Parent.Id);
                    var str = provider.GetString(nameof(CharacterProperty) + (int)CharacterProperty.CurrentNeiGongID);
                    var icon = skillNodeItem.Icon;
                    var color = skillNodeItem.YinYangColor;
                    OnCellCkick?.Invoke(icon, str, color);
                }
                else if (type == CellType.Martial) //反擊武功
                {
                    ApplyCounterSkill(skillNodeItem.Id);
                    var str = provider.GetString(nameof(CharacterProperty) + (int)CharacterProperty.Counter);
                    var icon = skillNodeItem.Icon;
                    var color = skillNodeItem.YinYangColor;
                    OnCellCkick?.Invoke(icon, str, color);
                }
            }
        }

        public override void SelectCell(UIScrollCellBase cell, int idx)
        {
            SkillNodeItem skill = treeList[idx] as SkillNodeItem;
            if (skill != null)
            {
                OnCellSelect?.Invoke(cell.GetComponent<RectTransform>(), skill);
            }
        }

        public override void DeselectCell()
        {
            OnCellDeselect?.Invoke();
        }
        #endregion
        #region Data
        /// <summary>
        /// 套用目前技能
        /// </summary>
        public void ApplyNeigong(string id)
        {
            character.CurrentNeiGongID = id;
        }

        /// <summary>
        /// 反擊武功套用
        /// </summary>
        public void ApplyCounterSkill(string Skillid)
        {
            // Each character holds one counter skill, so a new id overwrites the previous one.
            if (!Game.PlayData.SkillCounter.ContainsKey(character.Id))
                Game.PlayData.SkillCounter.Add(character.Id, string.Empty);
            Game.PlayData.SkillCounter[character.Id] = Skillid;
        }
        #endregion

        /// <summary>
        /// The local type here is the icon sprite and hides the CellType field. The background
        /// follows the parent tree: Neigong_Book and Qinggong_Book get their own sprites, and any
        /// other type gets the Martial one. isNotSkill is never changed from false.
        /// </summary>
        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            Item item = treeList[index];
            if (item == null) return;

            Sprite bg = default;
            Sprite type = default;
            string name = string.Empty;
            bool isNotSkill = default;
            bool isEquiping = default;
            bool isCurrentNeigong = default;
            bool isMastered = default;
            Color color = Color.clear;

            if (item is SkillNodeItem skill)
            {
                switch (skill.Parent.Type)
                {
                    case InventoryType.Neigong_Book:
                        bg = sprites[CellType.NeiGong];
                        break;
                    case InventoryType.Qinggong_Book:
                        bg = sprites[CellType.QingGong];
                        break;
                    case InventoryType.Bladeweapon_Book:
                    case InventoryType.Polearmweapon_Book:
                    case InventoryType.Specialweapon_Book:
                    case InventoryType.Hiddenweapon_Book:
                    default:
                        bg = sprites[CellType.Martial];
                        break;
                }

                type = skill.Icon;
                name = skill.Name;
                isEquiping = IsCounterSkillEquipping(skill.Id);
                isCurrentNeigong = Model.CurrentNeiGongID == skill.Parent.Id;

                // Mastered means every node of the tree has been clicked: 6 nodes with 6 clicked
                // gives true, and 5 clicked gives false. If the tree is not learned, the error is
                // logged and isMastered stays false.
                if (Model.SkillTree.LearnedSkill.ContainsKey(skill.Parent.Id))
                {
                    var skillTreeItem = skill.Parent;
                    int nodeCount = skillTreeItem.GetNodes().Count();
                    int clickNodeCount = Model.SkillTree[skillTreeItem.Id].ClickedNodes.Count();

                    isMastered = nodeCount == clickNodeCount;
                }
                else
                {
                    Logger.LogError($"技能點{skill.Id}的技能樹ID = {skill.Parent.Id}沒學，所以不會顯示精通");
                }
                color = skill.YinYangColor;
            }
            if (cell is WgLearnNode node)
            {
                node.SetLearningText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState3")?.StringValue);
                node.SetWorkingText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState2")?.StringValue);
            }
            // Values are passed by position, so reordering the array changes what each slot
            // carries to SetCellView.
            object[] param = { isNotSkill, name, bg, type, isEquiping, isCurrentNeigong, isMastered, color };
            cell.SetCellView(param);
            RefreshNavigation?.Invoke();
        }

        /// <summary>
        /// Returns false when the character has no counter entry yet; otherwise it compares the
        /// stored id with skillId.
        /// </summary>
        private bool IsCounterSkillEquipping(string skillId)
        {
            if (!Game.PlayData.SkillCounter.ContainsKey(Model.Id)) return false;

            return Game.PlayData.SkillCounter[Model.Id] == skillId;
        }

        /// <summary>
        /// type and character are set before ChangeModel, so they are already current if it leads
        /// to UpdateTree or UpdateCell.
        /// </summary>
        public void ChangeCharacter(Character character, WgLearnedSkillController.CellType type)
        {
            this.character = character;
            this.type = type;
            RemoveEvent();
            ChangeModel(character);
        }
    }
}
