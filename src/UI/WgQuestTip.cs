/*
 * Shows the chosen quest's description and its side quests, reusing a fixed set of WgSideQuest
 * widgets found under content in Awake. UpdateTips fills one widget per side quest, in order, and
 * hides the rest.
 */
using DG.Tweening;
using Fenratro.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Data;
using System.Linq;

namespace Fenratro.UI
{
    /// <summary>
    /// 右邊任務說明
    /// </summary>
    public class WgQuestTip : UIWidget
    {

        /// <summary>
        /// 描述
        /// </summary>
        [SerializeField]
        private Text descText = default;

        /// <summary>
        /// 步驟標題
        /// </summary>
        [SerializeField]
        private Text stepText = default;

        /// <summary>
        /// 支線內容區
        /// </summary>
        [SerializeField]
        private RectTransform content = default;
        public List<WgSideQuest> sides = new List<WgSideQuest>();
        public Func<string, string> getStringTable = default;

        protected override void Awake()
        {
            base.Awake();
            descText.text = "";
            // Inactive widgets are included so the whole set is found, and every one starts
            // hidden.
            sides = content.GetComponentsInChildren<WgSideQuest>(true).ToList();
            sides.ForEach(item => item.gameObject.SetActive(false));

        }

        protected override void Start()
        {
            stepText.text = getStringTable?.Invoke("QuestStep");
        }

        public void UpdateTips(string[] datas, List<QuestItem> sideQuest)
        {
            // datas needs at least two entries. Index 1 holds the description, with each <br>
            // turned into a line break.
            descText.text = (string)getStringTable?.Invoke("QuestDescTitle") + "： \n\n" + datas[1].Replace("<br>", "\n");
            // The step heading shows only when there is at least one side quest.
            if (sideQuest != null && sideQuest.Count > 0)
            {
                stepText.gameObject.SetActive(true);
            }
            else
            {
                stepText.gameObject.SetActive(false);
            }
            for (int i = 0; i < sides.Count; i++)
            {
                // Side quests beyond the number of widgets are not shown.
                if (sideQuest != null && i < sideQuest.Count)
                {
                    sides[i].UpdateTip(sideQuest[i]);
                }
                else
                {
                    sides[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
