using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// A panel listing rows of icon, name and value. UpdtaeView starts the list afresh, SetCell
    /// fills the next row (made from the row prefab when there are too few) and DisableCell hides
    /// the rows left over.
    /// </summary>
    public class WgPropertyTip : UIBlock
    {
        [SerializeField]
        protected WgTipCell cellPrefab;

        [SerializeField]
        protected Transform cellParent;

        private readonly List<WgTipCell> rows = new List<WgTipCell>();

        private int used;

        protected override void Awake()
        {
            base.Awake();
            if (cellPrefab != null && cellPrefab.transform.IsChildOf(transform))
            {
                cellPrefab.gameObject.SetActive(false);
            }
        }

        /// <summary>Starts filling the rows from the first; subclasses fill them from the data.</summary>
        public virtual void UpdtaeView(params object[] data)
        {
            used = 0;
        }

        protected void SetCell(Sprite icon, string name, string value)
        {
            if (used == rows.Count)
            {
                rows.Add(CreateRow());
            }
            var row = rows[used++];
            row.gameObject.SetActive(true);
            row.Image = icon;
            row.Text_1 = name;
            row.Text_2 = value;
        }

        protected void DisableCell()
        {
            for (int i = used; i < rows.Count; i++)
            {
                rows[i].gameObject.SetActive(false);
            }
        }

        protected string StringTable(string key)
        {
            return Game.Data != null ? Game.Data.GetString(key) : key;
        }

        private WgTipCell CreateRow()
        {
            var parent = cellParent != null ? cellParent : transform;
            WgTipCell row;
            if (cellPrefab != null)
            {
                row = Instantiate(cellPrefab, parent, false);
            }
            else
            {
                var go = new GameObject("cell", typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(parent, false);
                row = go.AddComponent<WgTipCell>();
            }
            row.name = "cell" + rows.Count;
            return row;
        }
    }
}
