/*
 * A skill tree tip panel built from five WgSkillTip blocks (base, condition, active, buffer,
 * property) and a description cell. The node-based ShowTip passes the node's Item on to the
 * ShowTip overload that takes it. CloseAllBlock hides every block and the description, and
 * DisableConditionCells blanks unused condition rows.
 */
using DG.Tweening;
using Fenratro.Data.Graph;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Data;
using System.Collections.Generic;

namespace Fenratro.UI.Skill
{
    public partial class WgSkillTreeTip : WgTip
    {
        [SerializeField] WgSkillTip BaseBlock = default;
        [SerializeField] WgSkillTip ConditionBlock = default;
        [SerializeField] WgSkillTip ActiveBlock = default;
        [SerializeField] WgSkillTip BufferBlock = default;
        [SerializeField] WgSkillTip PropertyBlock = default;
        [SerializeField] WgTipCell Description = default;
        [SerializeField] Sprite warning = default;
        [SerializeField] List<Sprite> hurtTypeIcons;
        [SerializeField] Color colorGreen = new Color(0.015f, 0.914f, 0.341f, 1f);
        [SerializeField] Color colorPurple = new Color(1f, 0f, 0.965f, 1f);

        const string SkillTip = "SkillTip";

        private SkillNodeItem skillitem;

        /// <summary>
        /// The tip starts hidden as soon as it wakes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Hide();
        }

        public void ShowTip(RectTransform targetPos, SkillNode node, Fenratro.Data.Graph.eSkillNodeType eType, int currentExp)
        {
            ShowTip(targetPos, node.Item, eType, currentExp);
        }

        /// <summary>
        /// Switches the layout group off and back on, with a short wait after each step, so it lays
        /// its children out again.
        /// </summary>
        IEnumerator NoTransformShow()
        {
            GetComponent<HorizontalOrVerticalLayoutGroup>().enabled = false;
            yield return new WaitForSeconds(0.005f);

            GetComponent<HorizontalOrVerticalLayoutGroup>().enabled = true;
            yield return new WaitForSeconds(0.005f);
        }

        /// <summary>
        /// Passes a null sprite and empty texts for indices current through 3, which makes
        /// SetCellData deactivate those rows; for example, current 2 hides rows 2 and 3.
        /// </summary>
        void DisableConditionCells(int current)
        {
            for (int i = current; i <= 3; i++)
            {
                ConditionBlock.SetCellData(i, null, string.Empty, string.Empty);
            }
        }

        void CloseAllBlock()
        {
            BaseBlock.ShowBlock(false);
            ConditionBlock.ShowBlock(false);
            ActiveBlock.ShowBlock(false);
            BufferBlock.ShowBlock(false);
            PropertyBlock.ShowBlock(false);
            Description.gameObject.SetActive(false);
        }
    }
}
