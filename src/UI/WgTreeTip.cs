/*
 * Fills and places a tooltip for a talent tree node. ShowTip turns off the vertical layout group,
 * hides every cell, then fills cells by fixed index: 0 for the name, 1 for the point cost, 2
 * onward for learning conditions and 5 for the description. Unmet requirements are coloured red
 * with a warning icon. UpdatePos shows the tip and starts a coroutine that re-enables the layout,
 * then lifts the tip if its lower edge falls below 0; Hide stops that coroutine.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.Resource;

namespace Fenratro.UI
{
    /// <summary>
    /// 技能樹專用的Tip
    /// </summary>
    public class WgTreeTip : WgTip
    {
        [SerializeField]
        private Sprite warning;

        private Color defaultColor = new Color32(202, 168, 63, 255); // #CAA83FFF

        private Coroutine coroutine;

        private const string TalentTip = "TalentTip";

        protected override void Awake()
        {
            base.Awake();
            // Child WgTipCell components are appended to the base cells list in hierarchy order,
            // which fixes the cell indices ShowTip uses.
            foreach (var item in GetComponentsInChildren<WgTipCell>().ToList())
            {
                cells.Add(item);
            }
        }

        /// <summary>
        /// 隱藏Tip
        /// </summary>
        public override void Hide()
        {
            // Stops a pending layout pass so it cannot move the tip after it is hidden.
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = null;

            base.Hide();
        }

        /// <summary>
        /// 顯示Tip
        /// </summary>
        /// <param name="targetPos">目標的Transform</param>
        /// <param name="node">目標天賦節點</param>
        /// <param name="talentPoint">可用的天賦點</param>
        /// <param name="clickedNodesCount">與目標相連，已被點擊的天賦節點數量</param>
        public void ShowTip(RectTransform targetPos, TalentNode node, int talentPoint, int clickedNodesCount)
        {
            // The layout stays off while cells are switched and refilled; UpdateLayout turns it
            // back on a frame later.
            GetComponent<VerticalLayoutGroup>().enabled = false;

            for (int i = 0; i < cells.Count; i++)
            {
                SetCellActive(i, false);
            }

            // Name
            var name = node?.Item?.Name;
            SetCellData(0, null, name, string.Empty);
            SetCellActive(0, true);
            // 未點擊
            if (node.CurrentState != eSkillNodeType.Clicked)
            {
                // NeedPoint
                var needPoint = node.NeedPoints;
                // A cost above the available points marks the cell: needing 3 with 2 available
                // gives the warning sprite and red, otherwise no icon and defaultColor.
                var image = needPoint > talentPoint ? warning : null;
                var color = needPoint > talentPoint ? Color.red : defaultColor;
                var desc = StringTable("TalentTipNeedPoint");
                SetCellData(1, image, desc, needPoint.ToString());
                SetColor(1, color);
                SetCellActive(1, false);

                // Conditions
                if (node.Item.LearningCondition != null)
                {
                    // Conditions take consecutive cells from 2. A talent condition on a start node
                    // hits continue before idx++, so the next condition reuses its cell. A
                    // condition of any other type keeps its cell hidden but still uses up an
                    // index. Property, Talent, Property on a non-start node fill cells 2, 3 and 4.
                    int idx = 2;
                    for (int i = 0; i < node.Item.LearningCondition.Count; i++)
                    {
                        string property = string.Empty;
                        string talent = string.Empty;
                        Sprite sprite = null;
                        Color color2 = Color.red;
                        string desc2 = string.Empty;

                        var cond = node.Item.LearningCondition[i];

                        if (cond.Type == ConditionType.Property)
                        {
                            // The property name comes from "CharacterProperty" plus the property's
                            // numeric value.
                            property = cond == null ? string.Empty : StringTable($"CharacterProperty{(int)cond.Property}");
                            sprite = cond.IsOK ? null : warning;
                            color2 = cond.IsOK ? defaultColor : Color.red;
                            desc2 = StringTable("TalentTipPCondition");
                            SetCellData(idx, sprite, desc2, property);
                            SetColor(idx, color2);
                            SetCellActive(idx, true);
                        }
                        else if (cond.Type == ConditionType.Talent)
                        {
                            if (node.IsStart)
                            {
                                continue;
                            }
                            // Shows the name of the TalentItem whose id is Value2, or an empty
                            // string when none is found.
                            talent = cond == null ? string.Empty : Game.Data.Get<TalentItem>(cond.Value2)?.Name ?? string.Empty;
                            sprite = cond.IsOK ? null : warning;
                            color2 = cond.IsOK ? defaultColor : Color.red;
                            desc2 = StringTable("TalentTipTCondition");
                            SetCellData(idx, sprite, desc2, talent);
                            SetColor(idx, color2);
                            SetCellActive(idx, true);
                        }
                        idx++;
                    }
                }
            }

            // Buffer
            var buffer = node?.Item?.Desc ?? string.Empty;
            var str = StringTable("TalentTipBuffer");
            // The description always goes to cell 5, whatever the node's state.
            SetCellData(5, null, str, buffer);
            SetCellActive(5, true);

            UpdatePos(targetPos);
        }

        /// <summary>
        /// 修改Tip的位置
        /// </summary>
        /// <param name="targetPos">目標的Transform</param>
        public void UpdatePos(RectTransform targetPos)
        {
            target = targetPos;
            Show();
            coroutine = StartCoroutine(UpdateLayout());
        }

        /// <summary>
        /// 更新Tip的位置
        /// </summary>
        private IEnumerator UpdateLayout()
        {
            // Waits a frame before enabling the layout, then another so the layout has resized the
            // RectTransform before its height is read.
            yield return new WaitForEndOfFrame();
            GetComponent<VerticalLayoutGroup>().enabled = true;
            yield return new WaitForEndOfFrame();

            // 檢查Tip的下緣會不會超出螢幕
            var y = transform.position.y - GetComponent<RectTransform>().rect.height;
            // delta is how far the lower edge lies below 0. At y 100 with height 180 the edge is
            // at -80, so the tip moves up by 80.
            var delta = 0 - y;
            if (delta > 0)
            {
                // 檢查Tip的下方會不會超出螢幕
                transform.position = new Vector3(transform.position.x, transform.position.y + delta);
            }
        }

        public void SetCellData(int idx, Sprite sprite, string name, string desc)
        {
            // Indices past the cell count are ignored here and in SetColor and SetCellActive, so a
            // tip with fewer cells just skips those rows.
            if (cells.Count <= idx)
            {
                return;
            }

            
            cells[idx].Image = sprite;
            cells[idx].Text_1 = name;
            cells[idx].Text_2 = desc;
        }

        public void SetColor(int idx, Color color)
        {
            if (cells.Count <= idx)
            {
                return;
            }

            cells[idx].Color_1 = cells[idx].Color_2 = color;
        }

        public void SetCellActive(int idx, bool active)
        {
            if (cells.Count <= idx)
            {
                return;
            }
            cells[idx].gameObject.SetActive(active);
        }
    }
}
