/*
 * Extends the learned-skill list with two pinned nodes above it, both filled by the controller,
 * and shrinks the scroll area to make room for them. Clicked items are raised as SkillTreeItem
 * through OnTreeNodeClicked.
 */
using System;
using UnityEngine;
using Fenratro.Data;
using UnityEngine.UI;
using Fenratro.Data.Graph;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// 屬於功法，可學習與運作功法集
    /// </summary>
    public class WgLearnedTree : WgLearnedSkill
    {
        [SerializeField]
        private Text title = default;
        [SerializeField]
        private WgLearnNode nCurrent = default;
        [SerializeField]
        private WgLearnNode mCurrent = default;
        [SerializeField]
        private GameObject scrollBar = default;

        public event Action<SkillTreeItem> OnTreeNodeClicked;

        public override void UpdateView(int count)
        {
            nCurrent.isLearningText.gameObject.SetActive(false);
            // Each call to UpdateCellAndReturn that returns true adds one row. With both true,
            // extraCount is 2, the page holds 9 - 2 = 7 cells, and the scroll and bar are 878 -
            // 200 = 678 units tall.
            int extraCount = 0;
            if(controller.UpdateCellAndReturn(nCurrent, -1))
            {
                extraCount++;
            }
            // When the controller reports the two slots as equal, only the first node is used,
            // marked as learning, and the second is hidden.
            if(controller.IsNEqualToM())
            {
                nCurrent.isLearningText.gameObject.SetActive(true);
                mCurrent.gameObject.SetActive(false);
            }
            else
            {
                if (controller.UpdateCellAndReturn(mCurrent, -2))
                {
                    extraCount++;
                }
            }
            scroll.OnePageCount = 9 - extraCount;
            scroll.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 878 - 100 * extraCount);
            scrollBar.GetComponent<RectTransform>().sizeDelta = new Vector2(7, 878 - 100 * extraCount);
            base.UpdateView(count);
        }

        public void SetTitle(string name)
        {
            if(title)
            title.text = name;
        }

        protected override void NodeClicked(Item item)
        {
            // Items that are not a SkillTreeItem are raised as null.
            var skillTreeItem = item as SkillTreeItem;
            OnTreeNodeClicked?.Invoke(skillTreeItem);
        }

        public void ChangeModel(Character character)
        {
            controller.ChangeModel(character);
        }
    }
}
