/*
 * Shows one side-quest line in the quest tip: its name, a text colour taken from the quest and an
 * icon for its state. UpdateTip hides the widget for quests in state None and reactivates it for
 * any other state.
 */
using DG.Tweening;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgSideQuest : UIWidget
    {
        [SerializeField]
        private Text sideQuestName = default;

        [SerializeField]
        private Image icon = default;
        [SerializeField]
        private Sprite completedIcon;

        [SerializeField]
        private Sprite inProgressIcon;

        [SerializeField]
        private Sprite failIcon;

        /// <summary>
        /// 完成的顏色
        /// </summary>
        [SerializeField]
        private Color completedColor = default;
        /// <summary>
        /// 目前任務的資料
        /// </summary>
        public QuestItem Questitem { get; private set; }

        private void UpdateWidget(string name, Color textColor, Sprite sprite)
        {
            sideQuestName.text = name;
            sideQuestName.color = textColor;
            // A null sprite is logged and leaves the previous icon in place.
            if (sprite != null)
            {
                icon.overrideSprite = sprite;
            }
            else
            {
                Logger.Log(" WgSide Sprite is null!!");
            }
        }


        public void UpdateTip(QuestItem item)
        {
            // The item is stored before the None check, so Questitem also refers to hidden
            // entries.
            Questitem = item;
            string name = item.Name;
            // Any state other than None, Completed or Failed keeps the in-progress icon.
            Sprite spriteOverride = inProgressIcon;
            if (item.CurrentType == QuestState.None)
            {
                gameObject.SetActive(false);
                return;
            }

            if (item.CurrentType == QuestState.Completed)
            {
                spriteOverride = completedIcon;
            }
            else if (item.CurrentType == QuestState.Failed)
            {
                spriteOverride = failIcon;
            }

            UpdateWidget(name, item.GetTextColor(), spriteOverride);
            if (!gameObject.activeSelf) gameObject.SetActive(true);

        }
    }
}
