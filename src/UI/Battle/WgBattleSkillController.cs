using System;
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Data.Graph;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The skill list of a unit in a scroll view: fills the cells (icon and name), tells the view
    /// how many there are, and reports selection (or a click) for the skill tip.
    /// </summary>
    public class WgBattleSkillController
    {
        protected readonly List<SkillNodeItem> skills = new List<SkillNodeItem>();

        protected BattleUnit unit;

        /// <summary> The cell count changed. </summary>
        public event Action<int> UpdateView;

        /// <summary> The cells changed; key navigation must be rebuilt. </summary>
        public event Action RefreshNavigation;

        /// <summary> A skill cell was selected: show its tip. </summary>
        public event Action<RectTransform, SkillNodeItem, eSkillNodeType, int> OnSelectEvent;

        /// <summary> The selection left the skill cells. </summary>
        public event Action OnDeselectEvent;

        public virtual string TitleName => Game.Data?.GetString("BattleInfoSkill") ?? string.Empty;

        public IReadOnlyList<SkillNodeItem> Skills => skills;

        /// <summary>
        /// Lists the unit's skills.
        /// </summary>
        public virtual void ChangeModel(BattleUnit unit)
        {
            this.unit = unit;
            skills.Clear();
            if (unit != null)
            {
                skills.AddRange(GetSkills(unit));
            }
            UpdateView?.Invoke(skills.Count);
        }

        /// <summary>
        /// The skills to list, in order.
        /// </summary>
        protected virtual IEnumerable<SkillNodeItem> GetSkills(BattleUnit unit)
        {
            return unit.Skills;
        }

        public virtual void UpdateCell(UIScrollCellBase cell, int index)
        {
            if (index < 0 || index >= skills.Count || !cell)
            {
                return;
            }
            var skill = skills[index];
            var text = cell.GetComponentInChildren<Text>();
            if (text)
            {
                text.text = skill.Name;
            }
            foreach (var image in cell.GetComponentsInChildren<Image>())
            {
                if (image.gameObject != cell.gameObject)
                {
                    image.sprite = skill.Icon;
                    break;
                }
            }
            RefreshNavigation?.Invoke();
        }

        /// <summary>
        /// A click shows the skill's tip, as selecting does, without a place to put it.
        /// </summary>
        public virtual void ClickCell(int index)
        {
            if (index >= 0 && index < skills.Count)
            {
                OnSelectEvent?.Invoke(null, skills[index], eSkillNodeType.Clicked, 0);
            }
        }

        public virtual void OnSelectCell(UIScrollCellBase cell, int index)
        {
            if (index < 0 || index >= skills.Count)
            {
                return;
            }
            var rect = cell ? cell.GetComponent<RectTransform>() : null;
            OnSelectEvent?.Invoke(rect, skills[index], eSkillNodeType.Clicked, 0);
        }

        public virtual void OnDeselect()
        {
            OnDeselectEvent?.Invoke();
        }

        /// <summary> The list cannot be reordered in battle. </summary>
        public virtual void OnBeginDragItem(int index)
        {
        }

        public virtual void OnDragItem(int index)
        {
        }

        public virtual void OnEndDragItem(int index)
        {
        }
    }
}
