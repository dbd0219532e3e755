/*
 * Fills one skill tip block. WgApTipCell shows an action-point count by making that many images
 * under parent opaque, counted from the end of the list, plus an optional cost label. WgSkillTip
 * fills the indexed cells from WgTip with icons, texts, colours and boost values, and it owns one
 * WgApTipCell and a title. Each WgSkillTip setter addresses a cell by index and returns quietly
 * when that cell is null.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace Fenratro.UI.Skill
{
    public class WgApTipCell : UIWidget
    {
        [SerializeField]
        Text cellText_1;
        [SerializeField]
        GameObject parent;
        [SerializeField]
        List<Image> imgAps;

        string text_1;
        int actionPoint;
        public string Text_1
        {
            get
            {
                return text_1;
            }
            // With no cellText_1 assigned, the setter returns before storing the value. A null or
            // empty value hides the cell instead of showing text.
            set
            {
                if (cellText_1 == null)
                    return;
                text_1 = value;
                if (string.IsNullOrEmpty(text_1))
                {
                    Hide();
                    return;
                }
                cellText_1.text = text_1;
                Show();
            }
        }
        public int ActionPoint
        {
            get
            {
                return actionPoint;
            }
            // Fetches every Image under parent again, inactive ones included, and fades all of
            // them to transparent at once. A value of zero or less leaves them hidden, hides the
            // cell and keeps the previous actionPoint.
            set
            {
                imgAps = parent.GetComponentsInChildren<Image>(true).ToList();
                imgAps.ForEach(img => img.DOFade(0f, 0f));
                if (value > 0)
                    Show();
                else
                {
                    Hide();
                    return;
                }
                actionPoint = value;
                // The last value images become opaque: with 5 images and a value of 2, num is 3,
                // so indices 3 and 4 show. A value above the image count makes num negative and
                // lights all of them.
                int num = imgAps.Count - actionPoint;
                for (int i = 0; i < imgAps.Count; i++)
                {
                    Image img = imgAps[i];
                    if (i >= num)
                    {
                        img.DOFade(1f, 0f);
                    }
                    else
                    {
                        img.DOFade(0f, 0f);
                    }
                }
            }
        }
    }

    public class WgSkillTip : WgTip
    {
        [SerializeField] private WgApTipCell apCell = default;
        [SerializeField] private Text title;

        public void ShowBlock(bool acrive)
        {
            gameObject.SetActive(acrive);
        }

        public void SetBlockTitle(string text)
        {
            if (title != null)
            {
                title.text = text;
            }
        }

        /// <summary>
        /// An empty t2 clears Text_2, and if sprite is also null the cell is deactivated; this is
        /// how empty rows are hidden. A non-empty t2 does not reactivate a cell that was hidden
        /// earlier.
        /// </summary>
        public void SetCellData(int idx, Sprite sprite, string t1, string t2)
        {
            if (idx >= cells.Count) return;
            if (cells[idx] == null) return;
            cells[idx].Image = sprite;
            cells[idx].Text_1 = t1;
            if (t2.IsNullOrEmpty() == false)
            {
                cells[idx].Text_2 = t2;
            }
            else
            {
                cells[idx].Text_2 = string.Empty;
                if (sprite == null)
                {
                    cells[idx].gameObject.SetActive(false);
                }
            }
        }

        public void SetCellActive(int idx, bool active)
        {
            if (idx >= cells.Count) return;
            if (cells[idx] == null) return;

            cells[idx].gameObject.SetActive(active);
        }

        /// <summary>
        /// ActionPoint is set before Text_1, so when cellText_1 is assigned, the cost text's Show
        /// or Hide decides the cell's final visibility. An empty cost hides the cell even when ap
        /// is above zero.
        /// </summary>
        public void SetApCell(int ap, string cost)
        {
            if (apCell == null) return;
            apCell.gameObject.SetActive(true);
            apCell.ActionPoint = ap;
            apCell.Text_1 = cost;
        }

        /// <summary>
        /// Here and in the methods below, only a null check guards idx, so the index must already
        /// be within cells.
        /// </summary>
        public void SetTextColor(int idx, Color color)
        {
            if (cells[idx] == null) return;
            cells[idx].Color_2 = color;
        }

        public void SetImageColor(int idx, Color color)
        {
            if (cells[idx] == null) return;
            cells[idx].GetComponentInChildren<Image>().color = color;
        }

        public void SetText_2Color(int idx, Color color)
        {
            if (cells[idx] == null) return;
            cells[idx].Color_2 = color;
        }

        /// <summary>
        /// Boosts apply only to cells that are a WgSkillTipCell; other cell types are skipped.
        /// </summary>
        public void SetBoost(int idx, int value)
        {
            if (cells[idx] == null) return;
            var skillCell = cells[idx] as WgSkillTipCell;
            if (skillCell == null) return;

            skillCell.SetBoost(value);
        }

        public void SetBoost(int idx, string text)
        {
            if (cells[idx] == null) return;
            var skillCell = cells[idx] as WgSkillTipCell;
            if (skillCell == null) return;

                skillCell.SetBoost(text);
        }

    }
}
