using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// A scroll list of totalCount cells made from one cell prefab under the content. Each cell is
    /// filled through OnUpdateCell(cell, index); selecting, deselecting and confirming a cell raise
    /// OnSelectCell, OnDeselectCell and OnClickCell. The list lays the cells out OneLineCount to a
    /// line, OnePageCount to a page; CurrentIndex is the first index in view.
    /// </summary>
    public class UILoopScrollRect : UIScrollRect
    {
        /// <summary>The template of the cells; kept inactive.</summary>
        [SerializeField]
        protected UIScrollCellBase cellPrefab;

        [SerializeField]
        private int onePageCount = 10;

        [SerializeField]
        private int oneLineCount = 1;

        public int totalCount;

        private readonly List<UIScrollCellBase> cells = new List<UIScrollCellBase>();

        private int currentIndex;

        public Action<UIScrollCellBase, int> OnUpdateCell;
        public Action<UIScrollCellBase, int> OnSelectCell;
        public Action OnDeselectCell;
        public Action<int> OnClickCell;
        public Action OnCellCountChange;
        public Action<int> OnBeginDragCell;
        public Action<int> OnDragCell;
        public Action<int> OnEndDragCell;

        public int OnePageCount
        {
            get { return Mathf.Max(1, onePageCount); }
            set { onePageCount = value; }
        }

        public int OneLineCount
        {
            get { return Mathf.Max(1, oneLineCount); }
        }

        /// <summary>The first index in view; setting it scrolls there.</summary>
        public int CurrentIndex
        {
            get { return currentIndex; }
            set
            {
                currentIndex = Mathf.Clamp(value, 0, Mathf.Max(0, totalCount - 1));
                int lines = Mathf.CeilToInt((float)totalCount / OneLineCount);
                int line = currentIndex / OneLineCount;
                verticalNormalizedPosition = lines <= 1 ? 1f : 1f - (float)line / (lines - 1);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (cellPrefab != null && cellPrefab.transform.IsChildOf(transform))
            {
                cellPrefab.gameObject.SetActive(false);
            }
        }

        /// <summary>Makes the cells afresh for totalCount, scrolled to the offset.</summary>
        public void RefillCells(int offset = 0)
        {
            foreach (var cell in cells)
            {
                ReturnCell(cell);
            }
            cells.Clear();
            UpdateCellCount();
            CurrentIndex = offset;
        }

        /// <summary>Fills the cells again with their data, keeping the scroll position.</summary>
        public void RefreshCells()
        {
            UpdateCellCount();
            CurrentIndex = currentIndex;
        }

        private void UpdateCellCount()
        {
            int before = cells.Count;
            int count = Mathf.Max(0, totalCount);
            while (cells.Count > count)
            {
                ReturnCell(cells[cells.Count - 1]);
                cells.RemoveAt(cells.Count - 1);
            }
            while (cells.Count < count)
            {
                var cell = CreateCell(cells.Count);
                if (cell == null)
                {
                    break;
                }
                cells.Add(cell);
            }
            for (int i = 0; i < cells.Count; i++)
            {
                cells[i].Index = i;
                OnUpdateCell?.Invoke(cells[i], i);
            }
            if (before != cells.Count)
            {
                OnCellCountChange?.Invoke();
            }
        }

        private UIScrollCellBase CreateCell(int index)
        {
            UIScrollCellBase cell;
            if (cellPrefab != null)
            {
                cell = Instantiate(cellPrefab, content, false);
            }
            else
            {
                var go = new GameObject("cell", typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(content, false);
                cell = go.AddComponent<UIScrollCellBase>();
            }
            cell.name = "cell" + index;
            cell.gameObject.SetActive(true);
            cell.Confrim.DownEvent.AddListener(() => OnClickCell?.Invoke(cell.Index));
            cell.SelectEvent.AddListener(() => OnSelectCell?.Invoke(cell, cell.Index));
            cell.DeselectEvent.AddListener(() => OnDeselectCell?.Invoke());
            return cell;
        }

        private static void ReturnCell(UIScrollCellBase cell)
        {
            if (cell == null)
            {
                return;
            }
            cell.ScrollCellReturn();
            cell.gameObject.SetActive(false);
            // Out of the content at once: the destroy waits for the frame's end, and the content's
            // children are counted before that (WgDecomposeInventory names its cells by index).
            cell.transform.SetParent(null, false);
            Destroy(cell.gameObject);
        }
    }
}
