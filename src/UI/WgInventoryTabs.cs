/*
 * Drives the main inventory category tabs. Awake collects one Text child per tab to act as its
 * "new" badge. The public methods show or hide those badges, enable or disable tabs, pick the
 * first enabled tab, and set the heading text. Confirming a tab holds it down and raises
 * ConfrimDownEvent with the tab's index.
 */
using Fenratro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgInventoryTabs : UITabs
    {
        #region // Unity 引擎回调方法，生命周期方法
        protected override void Awake()
        {
            base.Awake();

            // newIcons is parallel to Tabs, so badge index i belongs to tab i.
            for (int i = 0; i < Tabs.Count; i++)
            {
                Text text = Tabs[i].GetComponentInChildren<Text>();
                newIcons.Add(text);
            }
        }
        #endregion

        /// <summary>
        /// Any positive count shows the badge's parent with its text cleared, so the number itself
        /// is never displayed.
        /// </summary>
        public void SetNewIconState(int index, int count)
        {
            if (count > 0)
            {
                newIcons[index].text = string.Empty;
                newIcons[index].transform.parent.gameObject.SetActive(true);
            }
            else
            {
                newIcons[index].transform.parent.gameObject.SetActive(false);
            }
        }

        public void SetTabState(int index, bool interactable)
        {
            Tabs[index].Interactable = interactable;
        }

        /// <summary>
        /// Confirms the first interactable tab and reports whether one existed. For example, with 3
        /// tabs all disabled the loop ends at idx 3, which equals the tab count, so it returns
        /// false.
        /// </summary>
        public bool SetDefaultSeletedTab()
        {
            int idx = 0;
            foreach (var item in Tabs)
            {
                if (item.Interactable == true)
                {
                    OnConfrimDown(item, idx);
                    break;
                }
                idx++;
            }

            return idx < Tabs.Count;
        }

        public void SetTypeName(string typeName)
        {
            if (inventoryTypeName != null)
            {
                inventoryTypeName.text = typeName;
            }
        }

        protected override void OnConfrimDown(WgButton tab, int index)
        {
            foreach (WgButton t in tabs)
            {
                // Compares by reference, so only the confirmed tab is held down.
                t.HoldDown = t == tab;
            }
            tab.DoSharedImagePosition(press, duration);
            tab.DoSharedImagePosition(highlighted, duration);
            ConfrimDownEvent?.Invoke(index);
        }

        [SerializeField]
        private Text inventoryTypeName;

        private List<Text> newIcons = new List<Text>();
    }
}
