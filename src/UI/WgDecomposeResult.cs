/*
 * Shows the items produced by a decompose, one cell per entry, under a title. The confirm button
 * raises onClose, which the owning form uses to close the overlay and refresh the screen.
 */
using Fenratro.Data;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
    public class WgDecomposeResult : WgPropertyTip {

        [SerializeField]
        private Text title = null;

        [SerializeField]
        private WgButton btnConfirm = null;

        public Action onClose;
        protected override void Start() {
            base.Start();

            btnConfirm.Confrim.DownEvent.AddListener(OnComfirmClick);
        }
        /// <summary>
        /// data[0] is the title, and data[1] maps each item to a count. Each entry becomes a cell
        /// with the item's icon, its name and "x" plus the count, so a count of 3 reads "x3". An
        /// empty or missing dictionary adds no cells, and DisableCell runs after every SetCell
        /// call.
        /// </summary>
        public override void UpdtaeView(params object[] data) {
            base.UpdtaeView(data);

            if (title != null) {
                if (data[0] is string str) {
                    title.text = str;
                }
            }

            if (data.Length >= 2) {
                if (data[1] is Dictionary<InventoryEx, int> dic) {
                    if (dic != null && dic.Count > 0) {
                        foreach (var data_items1 in dic) {
                            SetCell(
                                data_items1.Key.Item.Icon, data_items1.Key.Item.Name, "x" + data_items1.Value.ToString()
                            );
                        }
                    }
                }
            }

            DisableCell();
        }

        void OnComfirmClick() { onClose?.Invoke(); }
    }
}
