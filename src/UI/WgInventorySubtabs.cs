/*
 * Builds the category sub-tabs of the inventory. Awake collects the sprite lists per category, and
 * Tabini wires every child button to the selection handlers. SetTabs(index) shows, positions and
 * skins only as many buttons as that category needs, and it rebinds their confirm handlers to
 * numeric ids. OnConfrimDown keeps only the pressed tab held down and raises ConfrimDownEvent with
 * that id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.UI
{
    // 背包右上子标签
    public class WgInventorySubtabs : UITabs
    {
        #region // Unity 引擎回调方法，生命周期方法
        protected override void Awake()
        {
            base.Awake();

            // The order of this list must match the order of TabCount and the category index
            // passed to SetTabs.
            TabImage = new List<List<Sprite>>
            {
                WeaponImage,
                ArmorImage,
                MedicineImage,
                StoneImage,
                BookImage,
                TaskImage
            };
        }
        #endregion

        #region // 由子类实现
        protected override void Tabini()
        {
            List<WgButton> btns = this.GetComponentsInChildren<WgButton>().ToList();

            for (int i = 0; i < btns.Count; i++)
            {
                // The closures need a per-iteration copy because a C# for loop shares one variable
                // across all iterations. Without the copy, every tab would report the final count.
                int index = i;
                WgButton tab = btns[index];
                tab.SelectEvent.AddListener(() => OnSelect(tab, index));
                tab.DeselectEvent.AddListener(() => OnDeselect(tab, index));
                tab.Cancel.DownEvent.AddListener(() => OnCancelDown(tab, index));
                tabs.Add(tab);
            }
        }

        #endregion

        /// <summary>
        /// 根据子分类生成标签
        /// </summary>
        /// <param name="index">子分类菜单索引</param>
        public void SetTabs(int index)
        {
            // The stored delegate instances are needed for removal, because a new lambda would not
            // match the listener that was added earlier.
            for (int i = 0; i < ActionList.Count; i++)
            {
                tabs[i].Confrim.DownEvent.RemoveListener(ActionList[i]);
            }
            ActionList.Clear();
            // This requires tabs to hold at least TabCount[index] buttons and TabImage[index] to
            // hold that many sprites; up to 8 are needed for index 4.
            for (int i = 0; i < TabCount[index]; i++)
            {
                // Centres the visible tabs 80 units apart. For example, with 3 tabs the x
                // positions are 40*(0-2) = -80, then 0, then 80.
                tabs[i].gameObject.transform.localPosition = new Vector3(40 * (2 * i - TabCount[index] + 1), 0, 0);
                tabs[i].GetComponent<UnityEngine.UI.Image>().sprite = TabImage[index][i];
                tabs[i].gameObject.SetActive(true);
                tabs[i].HoldDown = false;

                // For example, category 2 and tab 1 give the id 2*100 + 101 + 1 = 302.
                int idx = index * 100 + 101 + i;
                WgButton tab = tabs[i];
                UnityAction action = () => OnConfrimDown(tab, idx); // 图标按键
                ActionList.Add(action);
                tab.Confrim.DownEvent.AddListener(action);
            }
            for (int i = TabCount[index]; i < tabs.Count; i++)
            {
                tabs[i].gameObject.SetActive(false);
            }
        }

        protected override void OnConfrimDown(WgButton tab, int index)
        {
            foreach (WgButton t in tabs)
            {
                // Compares GameObjects, so exactly one tab stays held down.
                t.HoldDown = t.gameObject == tab.gameObject;
            }
            tab.DoSharedImagePosition(press, duration);
            tab.DoSharedImagePosition(highlighted, duration);
            ConfrimDownEvent?.Invoke(index);
        }

        #region // Unity Editor 序列化字段
        /// <summary>
        /// Tab counts for the six categories, in the same order as TabImage.
        /// </summary>
        List<int> TabCount = new List<int> { 6, 3, 4, 4, 8, 2 }; // 各类子分类的标签数
        [SerializeField] private List<Sprite> WeaponImage;
        [SerializeField] private List<Sprite> ArmorImage;
        [SerializeField] private List<Sprite> MedicineImage;
        [SerializeField] private List<Sprite> StoneImage;
        [SerializeField] private List<Sprite> BookImage;
        [SerializeField] private List<Sprite> TaskImage;
        #endregion

        private List<List<Sprite>> TabImage;
        private List<UnityAction> ActionList = new List<UnityAction>(); // 储存动作
    }
}
