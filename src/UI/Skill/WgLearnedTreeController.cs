/*
 * Turns clicks on the learned-skill list and on the two current-tree slots into an
 * UpdataTreeAction call with the chosen SkillTreeItem.
 */
using Fenratro.Data;
using System;


namespace Fenratro.UI.Skill
{
    public class WgLearnedTreeController : WgLearnedSkillController
    {
        //选择武功or心法
        public Action<SkillTreeItem> UpdataTreeAction;
        public WgLearnedTreeController(Character model) : base(model)
        {
        }

        public override void ClickCell(int idx)
        {
            // idx indexes treeList, so it must be below its count; entries that are not
            // SkillTreeItem raise nothing.
            var data = treeList[idx];
            if (data is SkillTreeItem learningSkillItem)
            {
                UpdataTreeAction?.Invoke(learningSkillItem);
            }
        }

        public override void ClickNCurrent()
        {
            if (nCurrent is SkillTreeItem learningSkillItem)    //武功还是心法
            {
                UpdataTreeAction?.Invoke(learningSkillItem);
            }
        }
        public override void ClickMCurrent()
        {
            if (mCurrent is SkillTreeItem learningSkillItem)    //武功还是心法
            {
                UpdataTreeAction?.Invoke(learningSkillItem);
            }
        }
    }
}
