/*
 * Lists a character's learned skill trees for a scrolling view. UpdateTree reads the learned set
 * and pulls the tree matching CurrentNeiGongID and the one matching the equipped Book into their
 * own slots. It sorts the rest into in-progress and complete lists, and ShowList copies the
 * selected one into treeList. UpdateCell and UpdateCellAndReturn turn a list entry or a slot into
 * the value array a WgLearnNode cell shows. ChangeModel swaps the character and wires the learned
 * set's add and remove events so any change rebuilds the view.
 */
using Fenratro.Data;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Fenratro.UI.Skill
{
    public abstract class WgLearnedSkillController : NotifyPropertyChangedController<Character>
    {
        /// <summary>
        /// Model資料讀取完成後呼叫
        /// </summary>
        public Action<int> UpdateView;

        /// <summary>
        /// UpdateView receives treeList.Count after each rebuild; RefreshNavigation is invoked
        /// after every cell update.
        /// </summary>
        public Action RefreshNavigation;
        /// <summary>
        /// Entries of the list currently shown; indices in UpdateCell and ClickCell refer to this
        /// list.
        /// </summary>
        protected List<Item> treeList = new List<Item>();

        /// <summary>
        /// The learned tree matching CurrentNeiGongID, and below it the one matching the equipped
        /// Book. Both stay out of treeList and are drawn by UpdateCellAndReturn with indices -1 and
        /// -2.
        /// </summary>
        protected Item nCurrent;
        protected Item mCurrent;

        /// <summary>
        /// Rebuilt by each UpdateTree; a tree goes to completeList when every one of its nodes has
        /// been clicked.
        /// </summary>
        private List<Item> trainingList = new List<Item>();
        private List<Item> completeList = new List<Item>();

        /// <summary>
        /// 可視列表
        /// </summary>
        private int currentShowList;

        //点击显示列表
        public UILoopScrollRect scroll;

        //列表右侧滚动条
        public GameObject scrollBar;

        //技能种类
        public enum CellType
        {
            Ability,
            Martial,
            NeiGong,
            QingGong
        }

        // 技能种类图标
        protected Dictionary<CellType, Sprite> sprites = new Dictionary<CellType, Sprite>();

        /// <summary>
        /// Loads one sprite per CellType from a path built from the enum name, such as
        /// Btn_Skill_Martial.png. Event handlers are attached by ChangeModel, not here.
        /// </summary>
        public WgLearnedSkillController(Character model) : base(model)
        {
            foreach (CellType type in Enum.GetValues(typeof(CellType)))
            {
                var value = Game.Resource.Load<Sprite>("UI/Sprite/SkillTree/Btn_Skill_" + type.ToString() + ".png");
                sprites.Add(type, value);
            }
            currentShowList = 0;
        }

        /// <summary>
        /// Detaches from the current model's events when the controller is collected.
        /// </summary>
        ~WgLearnedSkillController()
        {
            RemoveEvent();
        }

        protected void RemoveEvent()
        {
            if (Model != null)
            {
                Model.SkillTree.LearnedSkill.ItemAdded -= ItemAdd;
                Model.SkillTree.LearnedSkill.ItemRemove -= ItemRemove;
            }
        }

        /// <summary>
        /// 刷新樹狀 & 當前心法武功狀態 view
        /// </summary>
        public virtual void UpdateModelView()
        {
            if (Model == null)
            {
                return;
            }

            UpdateTree(Model);

            UpdateView?.Invoke(treeList.Count);
        }

        /// <summary>
        /// Expects a model with a SkillTree, since the foreach would throw on a null learned set;
        /// UpdateModelView checks Model before calling.
        /// </summary>
        protected virtual void UpdateTree(Character model)
        {
            nCurrent = null;//->当前心法
            mCurrent = null;//->当前武功

            List<Item> martialList = new List<Item>();   // 武功樹狀
            List<Item> neiGongList = new List<Item>();   // 心法樹狀
            List<Item> qingGongList = new List<Item>();   // 轻功樹狀

            var currentSkillTreeList = model?.SkillTree?.LearnedSkill;

            bool isCurrentN;
            bool isCurrentM;
            foreach (var skill in currentSkillTreeList)
            {
                // Entries with no SkillTreeItem data under their key are skipped.
                var skillData = Game.Data.Get<SkillTreeItem>(skill.Key);
                isCurrentN = false;
                isCurrentM = false;

                if (skillData == null)
                {
                    continue;
                }

                if (model.CurrentNeiGongID == skillData.Id)//如果当前心法id相符则设为nCurrent
                {
                    nCurrent = skillData;
                    isCurrentN = true;
                }

                // A tree can match both slots; it is then stored in both, and IsNEqualToM reports
                // that case.
                if (model.Equip[EquipType.Book]?.ItemId == skillData.Id)//如果当前武功id相符则设为mCurrent
                {
                    mCurrent = skillData;
                    isCurrentM = true;
                }

                // Trees held in either current slot are left out of the lists.
                if (isCurrentN || isCurrentM)
                {
                    continue;
                }

                var invType = skillData.Type;
                // Anything that is neither Neigong_Book nor Qinggong_Book counts as martial.
                if (invType == InventoryType.Neigong_Book)//心法
                {
                    neiGongList.Add(skillData);
                }
                else if (invType == InventoryType.Qinggong_Book)//轻功
                {
                    qingGongList.Add(skillData);
                }
                else//武功
                {
                    martialList.Add(skillData);
                }
            }
            // 分類技能是否未完成
            trainingList.Clear();
            // The lists are refilled in NeiGong, martial, QingGong order, which becomes the
            // display order.
            completeList.Clear();
            //心法
            foreach (var skill in neiGongList)
            {
                var skillTreeItem = skill as SkillTreeItem;
                int state1 = skillTreeItem.GetNodes().Count();
                int state2 = Model.SkillTree[skillTreeItem.Id].ClickedNodes.Count();
                // Complete when the clicked count equals the node count, e.g. 5 of 5; 3 of 5 stays
                // in training.
                if (state1 == state2)
                {
                    completeList.Add(skill);
                }
                else
                {
                    trainingList.Add(skill);
                }
            }

            //武功
            foreach (var skill in martialList)
            {
                var skillTreeItem = skill as SkillTreeItem;
                int state1 = skillTreeItem.GetNodes().Count();
                int state2 = Model.SkillTree[skillTreeItem.Id].ClickedNodes.Count();
                if (state1 == state2)
                {
                    completeList.Add(skill);
                }
                else
                {
                    trainingList.Add(skill);
                }
            }

            //轻功
            foreach (var skill in qingGongList)
            {
                var skillTreeItem = skill as SkillTreeItem;
                int state1 = skillTreeItem.GetNodes().Count();
                int state2 = Model.SkillTree[skillTreeItem.Id].ClickedNodes.Count();
                if (state1 == state2)
                {
                    completeList.Add(skill);
                }
                else
                {
                    trainingList.Add(skill);
                }
            }

            // Refills treeList with the list chosen last, so event-driven rebuilds keep the view
            // the user picked.
            ShowList(currentShowList);

        }

        /// <summary>
        /// 改变视图
        /// </summary>
        /// <param name="list"></param>
        public void SelectList(int list)
        {
            // The scroll view refills from the first cell after the rebuild, because its indices
            // now point into a different list.
            currentShowList = list;
            UpdateModelView();
            scroll.RefillCells(0);
        }

        /// <summary>
        /// 方便点击切换视图
        /// </summary>
        /// <param name="list"></param>
        private void ShowList(int list)
        {
            treeList.Clear();

            switch (list)
            {
                //进行中->
                case 0:
                    treeList.AddRange(trainingList);
                    break;

                //已完成->
                case 1:
                    treeList.AddRange(completeList);
                    break;
                // Any other value logs an error and leaves treeList empty.
                default:
                    Debug.LogError("list error");
                    break;
            }

        }

        public virtual void UpdateCell(UIScrollCellBase cell, int index)
        {
            // Indices past the end of treeList are ignored.
            if (index >= treeList.Count)
            {
                return;
            }

            var viewData = treeList[index];

            Sprite cellIcon = null;
            Sprite skillIcon = null;
            string nameText = string.Empty;
            bool isLearning = false;
            bool isWorking = false;
            bool isComplete = false;
            Color color = Color.clear;

            // Entries that are not SkillTreeItem keep the defaults: empty name, no icons, clear
            // colour.
            if (viewData is SkillTreeItem learnSkill)
            {
                if (learnSkill.SkillTree != null)
                {
                    nameText = learnSkill.Name;
                    // If a lookup throws, the error is logged and the skill icon cleared, but
                    // fields set before the throw keep their values.
                    try
                    {
                        int state1 = learnSkill.GetNodes().Count();
                        int state2 = Model.SkillTree[learnSkill.Id].ClickedNodes.Count();
                        isComplete = state1 == state2;
                        skillIcon = learnSkill.FirstSkill?.Icon;
                        isLearning = learnSkill.Id == Model.SkillTree.CurrentSkillTreeId;
                        isWorking = learnSkill.Id == Model.CurrentNeiGongID;
                        color = learnSkill.YinYangColor;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("LearnSKill 找不到圖" + e);
                        skillIcon = null;
                    }
                }
                // The type icon is chosen even when SkillTree is null.
                if (learnSkill.Type == InventoryType.Neigong_Book)
                {
                    cellIcon = sprites[CellType.NeiGong];
                }
                else if (learnSkill.Type == InventoryType.Qinggong_Book)
                {
                    cellIcon = sprites[CellType.QingGong];
                }
                else
                {
                    cellIcon = sprites[CellType.Martial];
                }
            }

            if (cell is WgLearnNode skillNode)      //分辨阴阳气指定文字设置
            {
                skillNode.SetLearningText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState1").StringValue);
                skillNode.SetWorkingText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState2").StringValue);
            }

            // SetCellView2 reads the array in this order: a leading false, name, type icon, skill
            // icon, learning, working, complete and colour. The direct cast below throws if the
            // cell is not a WgLearnNode.
            var values = new object[] { false, nameText, cellIcon, skillIcon, isLearning, isWorking, isComplete, color };

            ((WgLearnNode)cell).SetCellView2(values);
            RefreshNavigation?.Invoke();
        }

        /// <summary>
        /// 刷新當前武功或心法
        /// </summary>
        /// <param name="index"> -2 武功; -1 內功; </param>
        public virtual bool UpdateCellAndReturn(UIScrollCellBase cell, int index)
        {
            if (treeList.Count < index)
            {
                return false;
            }
            Item viewData = null;
            // Only -2 (mCurrent, the Book slot) and -1 (nCurrent, the CurrentNeiGongID slot) map
            // to an item; other indices log an error and are treated as empty.
            switch (index)
            {
                case -2:
                    viewData = mCurrent;
                    break;

                case -1:
                    viewData = nCurrent;
                    break;
                default:
                    Debug.LogError("index : " + index);
                    break;
            }

            // The cell is hidden when its slot is empty, and false tells the caller nothing was
            // drawn.
            cell.gameObject.SetActive(viewData != null);
            if (viewData == null)
            {
                Debug.Log("UpdateCellAndReturn item為null");
                return false;
            }

            Sprite cellIcon = null;
            Sprite skillIcon = null;
            string nameText = string.Empty;
            bool isLearning = false;
            bool isWorking = false;
            bool isComplete = false;
            Color color = Color.clear;

            // From here the cell is filled the same way as in UpdateCell.
            if (viewData is SkillTreeItem learnSkill)
            {
                if (learnSkill.SkillTree != null)
                {
                    nameText = learnSkill.Name;
                    string verFail = "LearnSKill 找不到圖";
                    //已完成
                    try
                    {
                        int state1 = learnSkill.GetNodes().Count();
                        int state2 = Model.SkillTree[learnSkill.Id].ClickedNodes.Count();
                        isComplete = state1 == state2;
                        skillIcon = learnSkill.FirstSkill?.Icon;
                        isLearning = learnSkill.Id == Model.SkillTree.CurrentSkillTreeId;//是否为学习状态
                        isWorking = learnSkill.Id == Model.CurrentNeiGongID;
                        color = learnSkill.YinYangColor;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(verFail + e);
                        skillIcon = null;
                    }
                }
                if (learnSkill.Type == InventoryType.Neigong_Book)
                {
                    cellIcon = sprites[CellType.NeiGong];
                }
                else if (learnSkill.Type == InventoryType.Qinggong_Book)
                {
                    cellIcon = sprites[CellType.QingGong];
                }
                else
                {
                    cellIcon = sprites[CellType.Martial];
                }
            }

            if (cell is WgLearnNode skillNode)      //分辨阴阳气指定文字设置
            {
                skillNode.SetLearningText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState1").StringValue);
                skillNode.SetWorkingText(Game.Data.Get<StringTableItem>("UISkillTreeNodeState2").StringValue);
            }

            var values = new object[] { false, nameText, cellIcon, skillIcon, isLearning, isWorking, isComplete, color };

            ((WgLearnNode)cell).SetCellView2(values);
            RefreshNavigation?.Invoke();
            return true;
        }

        /// <summary>
        /// Any add or remove on the learned set rebuilds the whole view.
        /// </summary>
        protected virtual void ItemAdd(string id, LearnSkill data)
        {
            UpdateModelView();
        }

        protected virtual void ItemRemove(string id)
        {
            UpdateModelView();
        }

        /// <summary>
        /// Empty hooks; subclasses override the ones they need.
        /// </summary>
        public virtual void ClickCell(int index)
        {
        }

        public virtual void ClickNCurrent()
        {
        }

        public virtual void ClickMCurrent()
        {
        }

        public virtual void SelectCell(UIScrollCellBase cell, int idx)
        {
        }

        public virtual void DeselectCell()
        {
        }

        public virtual void OnBeginDragItem(int index)
        {
        }

        public virtual void OnDragItem(int index)
        {
        }

        public virtual void OnEndDragItem(int index)
        {
        }

        /// <summary>
        /// Handlers come off the old model before the swap, so it stops driving this view; with a
        /// null model nothing is attached and UpdateModelView returns early.
        /// </summary>
        public virtual void ChangeModel(Character model)
        {
            RemoveEvent();
            Model = model;
            if (Model != null)
            {
                Model.SkillTree.LearnedSkill.ItemAdded += ItemAdd;
                Model.SkillTree.LearnedSkill.ItemRemove += ItemRemove;
            }
            UpdateModelView();
        }

        /// <summary>
        /// True only when both slots hold the same tree, i.e. the CurrentNeiGongID tree is also the
        /// equipped Book; false when either slot is empty.
        /// </summary>
        public bool IsNEqualToM()
        {
            if (nCurrent == null || mCurrent == null)
            {
                return false;
            }
            return nCurrent.Equals(mCurrent);
        }
    }
}
