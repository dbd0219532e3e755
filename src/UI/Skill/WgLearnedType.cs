/*
 * List view whose cells are switched by character and cell type through a WglearnedTypeController.
 * It also shows a skill tip for the node under the pointer.
 */
using Fenratro.Data;
using Fenratro.Data.Graph;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// 屬於技能與傳承技能。
    /// 有兩組 type(能裝備技能卡與不能裝備)，會隨著人物與內功改變
    /// 但去除不能裝備無卡的選項，讓能夠安裝的技能都到上面(閱讀時效性為主)
    /// </summary>
    public class WgLearnedType : WgLearnedSkill
    {
        [SerializeField]
        private Text titleText = default;

        [SerializeField]
        private WgSkillTreeTip wgTip = default;

        public void SetTitle(string title)
        {
            titleText.text = title;
        }

        /// <summary>
        /// Requires the assigned controller to be a WglearnedTypeController; any other kind leaves
        /// the cast null.
        /// </summary>
        public void ChangeCharacter(Character data, WgLearnedSkillController.CellType type)
        {
            (controller as WglearnedTypeController).ChangeCharacter(data, type);
        }

        /// <summary>
        /// 從滑鼠指標的 node 顯示 TIP。傳入 rectTransform，方便未來對齊滑鼠指標。
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="node"></param>
        public void ShowSkillTip(RectTransform transform, SkillNodeItem node)
        {
            // The transform is not used; the tip always opens with a null first argument and the
            // Clicked node type.
            wgTip.ShowTip(null, node, eSkillNodeType.Clicked);
        }

        public void HideSkillTip()
        {
            wgTip.Hide();
        }
    }
}
