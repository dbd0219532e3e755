/*
 * Lists dropped items in a grid. SetDropItem clones the template cell for each entry under the
 * grid and picks a type icon for it. PlayTween joins the slide-and-fade of every child cell into
 * one sequence with staggered delays. The two Button-marked methods fill the grid with dummy data
 * and play that sequence.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public class WgDropItem : UIWidget
    {
        [SerializeField]
        private Sprite[] typeIcon;

        [SerializeField]
        private float itemTweenGap = 0.1f;

        [SerializeField]
        private float itemTweenPositionDuration = 0.2f;

        [SerializeField]
        private WgDropItemCell template;

        private GridLayoutGroup gridLayout;

        protected override void Awake()
        {
            base.Awake();

            gridLayout = GetComponent<GridLayoutGroup>();
            // Only in play mode are the existing children deleted, leaving only cells that
            // SetDropItem creates.
            if (Application.isPlaying)
                foreach (Transform transform in gridLayout.transform)
                {
                    transform.Destroy();
                }
        }

        /// <summary>
        /// Appends cells without clearing earlier ones, so each call adds to the grid.
        /// </summary>
        public void SetDropItem(List<(InventoryEx item, int add)> drop)
        {
            for(int i=0; i<drop.Count; i++)
            {
                WgDropItemCell instanceItem = template.Instantiate();
                instanceItem.gameObject.SetActive(true);
                instanceItem.transform.SetParent(gridLayout.transform);

                // Integer division: for example, type 201 gives 201/100 - 1 = 1, and any type
                // below 100 gives -1.
                int index = (int)drop[i].item.Item.Type / 100-1;

                instanceItem.SetData(typeIcon[index], drop[i].item.Item.Name, drop[i].add);

            }
            
        }
        /// <summary>
        /// 依序播放各項目從右側移入並淡入的動畫
        /// </summary>
        public Sequence PlayTween()
        {
            Sequence s = DOTween.Sequence();
            for (int i = 0; i < gridLayout.transform.childCount; i++)
            {
                WgDropItemCell me = gridLayout.transform.GetChild(i).GetComponent<WgDropItemCell>();
                // Joined with delay itemTweenGap * i; with a gap of 0.1 the fifth child starts at
                // 0.4 seconds, and the sequence ends at the last delay plus 0.2.
                s.Join(me.PlayTween(20f, 0.2f).SetDelay(itemTweenGap * i));
            }
            return s;
        }

        [Button]
        public void SetDummyData()
        {
            var drop = new List<(InventoryEx item, int add)>();
            for (int i = 0; i < 10; i++)
            {
                // Ten entries with the same ItemId; Random.Range with int arguments excludes 50,
                // so amounts run from 1 to 49.
                InventoryEx item = new InventoryEx() { ItemId = "it40101" };
                drop.Add((item, Random.Range(1, 50)));
            }
            SetDropItem(drop);
        }

        [Button]
        public void Tween()
        {
            PlayTween().Play();
        }
    }
}
