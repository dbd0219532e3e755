/*
 * Shows the turn-order strip: one clone of prefabUnit per BattleUnit, laid out left to right by
 * summing child widths. wgUnits holds the WgUnit components in display order. Each widget sits
 * inside its clone's root, which is the child that gets moved, reordered and destroyed. Clicks and
 * cancels are forwarded through OnClickEvent and OnCancelEvent. SetIndex and SetCurrentUnit
 * highlight the acting unit, while ChangeIndex and Remove reorder entries and tween them into
 * place.
 */
using System;
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Utility;
using DG.Tweening;
using UnityEngine;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// 戰鬥場景中，顯示行動順序條上方視窗。
    /// </summary>
    public class WgUnitQueue : UIBlock
    {
        /// <summary>
        /// 清除原有的單位，並依序重新建立順序條上的所有戰鬥單位。
        /// </summary>
        public List<BattleUnit> Units { 
            // Old roots are destroyed immediately so their widths no longer count when
            // GetLastPosition places the new entries; a null or empty list leaves the strip empty.
            set{
                for (int i = 0; i < wgUnits.Count; i++)
                {
                    wgUnits[i].transform.parent.gameObject.DestoryImmediate();
                }
                wgUnits.Clear();
                if (!value.HasData())
                {
                    return;
                }

                foreach (var unit in value)
                {
                    Add(unit);
                }
            }
        }

        public Action<BattleUnit> OnClickEvent;

        public Action OnCancelEvent;

        [SerializeField]
        private GameObject prefabUnit = null;

        [SerializeField]
        private float tweenTime = 0.5f;

        /// <summary>
        /// The highlighted widget; it is told to exit when another index is set.
        /// </summary>
        private WgUnit lastWidget = null;

        private List<WgUnit> wgUnits = new List<WgUnit>();

        /// <summary>
        /// (聯動)設置換行動的單位。
        /// </summary>
        /// <param name="unit">要設置的單位</param>
        public void SetCurrentUnit(BattleUnit unit)
        {
            // Matches entries by Unit.Equals; a unit not in the queue is ignored.
            var index = wgUnits.FindIndex((u) => u.Unit.Equals(unit));
            if (index > -1)
            {
                SetIndex(index);
            }
        }

        /// <summary>
        /// (聯動)設置行動單位
        /// </summary>
        /// <param name="index">該單位於 wgUnits 的 List 中的位置</param>
        public void SetIndex(int index)
        {
            // The previous highlight is cleared even when the index is out of range, so an invalid
            // index leaves nothing highlighted.
            if (lastWidget != null)
            {
                lastWidget.ExitAction();
            }

            if (index < 0 || index >= wgUnits.Count)
                return;

            var widget = wgUnits[index];

            if (widget == null)
                return;

            widget.OnAction();
            lastWidget = widget;
        }

        /// <summary>
        /// (聯動)當有單位被選中時，將其在 List 中重新排序。
        /// </summary>
        /// <param name="unit">要被重新排序的戰鬥單位</param>
        /// <param name="step">重新排序的數量，這邊通常都會是太1或-1</param>
        public void ChangeIndex(BattleUnit unit, int step)
        {
            var index = wgUnits.FindIndex((u) => u.Unit.Equals(unit));

            if (index < 0)
                return;

            var tempUnit = wgUnits[index];
            wgUnits.RemoveAt(index);
            index += step;
            // Clamping to Count after the removal allows a move to the end: with 4 entries, moving
            // index 3 by +1 clamps 4 to 3 and keeps it last, and moving index 0 by -1 stays at 0.
            index = Mathf.Clamp(index, 0, wgUnits.Count);
            wgUnits.Insert(index, tempUnit);
            UpdateUIPosition();
        }

        /// <summary>
        /// 從 wgUnits 的 List 中移除掉特定戰鬥單位。
        /// </summary>
        public void Remove(BattleUnit unit)
        {
            var widget = wgUnits.Find((u) => u.Unit.Equals(unit));

            if (widget == null)
                return;

            // The entry leaves the list before repositioning, so the remaining entries slide into
            // the gap before its root is destroyed.
            wgUnits.Remove(widget);
            UpdateUIPosition();
            widget.transform.parent.gameObject.Destroy();
        }

        /// <summary>
        /// 將戰鬥單位新增到 wgUnits 的 List 中。
        /// </summary>
        /// <param name="unit">要新增的戰鬥單位</param>
        public void Add(BattleUnit unit)
        {
            var clone = prefabUnit.Instantiate();

            // The position is taken before the clone is parented, so its own width is not counted:
            // after two 100-wide entries, the new one goes at x = 200.
            var pos = GetLastPosition();

            clone.SetActive(true);
            clone.transform.SetParent(transform);
            clone.transform.localScale = Vector3.one;

            // RectTransforms are placed by anchoredPosition, other transforms by localPosition.
            if (clone.transform is RectTransform rectTransform)
                rectTransform.anchoredPosition = pos;
            else
                clone.transform.localPosition = pos;

            var widget = clone.GetComponentInChildren<WgUnit>();
            widget.Unit = unit;
            // Both listeners capture this unit, so a click reports the entry's own unit.
            widget.Confrim.UpEvent.AddListener(() =>
            {
                OnClickEvent?.Invoke(unit);
            });

            widget.Cancel.UpEvent.AddListener(() =>
            {
                OnCancelEvent?.Invoke();
            });

            wgUnits.Add(widget);
        }

        private Vector3 GetLastPosition()
        {
            var pos = Vector3.zero;

            for (int i = 0; i < transform.childCount; i++)
            {
                if (!(transform.GetChild(i) is RectTransform rect))
                    continue;

                pos.x += rect.sizeDelta.x;
            }

            return pos;
        }

        /// <summary>
        /// Sums the widths of the first index children, e.g. three 80-wide entries put index 2 at x
        /// = 160. An index beyond Count logs an error and returns zero.
        /// </summary>
        private Vector3 CalcPosition(int index)
        {
            if (index > wgUnits.Count)
            {
                Debug.LogError("index error");
                return Vector3.zero;
            }

            var pos = Vector3.zero;

            for (int i = 0; i < index; i++)
            {
                if (!(transform.GetChild(i) is RectTransform rect))
                    continue;

                pos.x += rect.sizeDelta.x;
            }

            return pos;
        }

        /// <summary>
        /// In each pass, children 0 to i-1 already hold wgUnits 0 to i-1 through SetSiblingIndex,
        /// so CalcPosition(i) measures the entries in their new order.
        /// </summary>
        private void UpdateUIPosition()
        {
            for (int i = 0; i < wgUnits.Count; i++)
            {
                var unitTransform = wgUnits[i].transform.parent;
                unitTransform.DOLocalMove(CalcPosition(i), tweenTime);
                unitTransform.SetSiblingIndex(i);
            }
        }
    }
}
