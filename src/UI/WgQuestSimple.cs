/*
 * Shows the quest a save is tracking: its name, plus one WgSideQuest cell per sub-quest, each
 * marked with the state that QuestData records for it. SetData always calls Clear first, so cells
 * from an earlier call go away even when the data is missing or the quest id doesn't resolve. The
 * sub-quest QuestItem objects come from Game.Data and are shared, so each one's CurrentType is
 * changed only while its cell is built and then put back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgQuestSimple : UIWidget
    {
        [SerializeField]
        private Text QuestNameText;
        [SerializeField]
        private Text QuestStepLabel;

        [SerializeField]
        private Transform CellsParent;
        [SerializeField]
        private WgSideQuest WgSideQuestPrefab;

        protected override void Awake()
        {
            base.Awake();
            string str = "任務步驟";
            // The step label takes the localized "QuestStep" entry from the string table.
            str = Game.Data.Get<StringTableItem>("QuestStep")?.StringValue;
            QuestStepLabel.text = str;
        }

        public void SetData(QuestData questData)
        {
            // Clearing first also hides the step label, so a call with null data or an unknown
            // quest leaves the widget blank.
            Clear();
            if (questData == null)
            {
                return;
            }

            var questId = questData.TrackedQuestID;
            if (questId == null) 
            {
                return;
            }

            QuestItem data = Game.Data.Get<QuestItem>(questId);
            if (data == null)
            {
                return;
            }

            if(QuestNameText != null)
            {
                QuestNameText.text = data.Name;
            }

            if(CellsParent != null && WgSideQuestPrefab != null)
            {
                List<QuestItem> subQuests = data.GetSubQuests();
                // The step label shows only when at least one sub-quest exists, so a quest with no
                // steps shows only its name.
                if(subQuests != null && subQuests.Count>0)
                {
                    QuestStepLabel.gameObject.SetActive(true);
                    foreach (var subQuest in subQuests)
                    {
                        // The state is saved so it can be restored once the cell is built, leaving
                        // the shared QuestItem as it was.
                        var currentState = subQuest.CurrentType;
                        subQuest.CurrentType = QuestState.None;
                        // Completed is checked before InProgress, and InProgress before Failed. An
                        // id found in none of the three lists stays None.
                        if(questData.CompletedQuest.Contains(subQuest.Id))
                        {
                            subQuest.CurrentType = QuestState.Completed;
                        }
                        else if(questData.InProgressQuest.Contains(subQuest.Id)) 
                        {
                            subQuest.CurrentType = QuestState.InProgress;
                        }
                        else if (questData.FailQuest.Contains(subQuest.Id))
                        {
                            subQuest.CurrentType = QuestState.Failed;
                        }
                        
                        var item = Instantiate(WgSideQuestPrefab,CellsParent,false);
                        // UpdateTip reads CurrentType during this call, so it sees the state
                        // worked out from questData rather than the item's own.
                        item.UpdateTip(subQuest);
                        subQuest.CurrentType = currentState;
                    }
                }
            }
        }

        private void Clear()
        {
            if (QuestNameText != null)
            {
                QuestNameText.text = string.Empty;
            }

            if (CellsParent != null)
            {
                // The count is read once. Unity's Destroy takes effect at the end of the frame, so
                // GetChild(i) still finds every old child during the loop.
                int childCount = CellsParent.childCount;
                if (childCount > 0)
                {
                    for (int i = 0; i < childCount; i++)
                    {
                        Destroy(CellsParent.GetChild(i).gameObject);
                    }
                }
            }

            if(QuestStepLabel != null)
            {
                QuestStepLabel.gameObject.SetActive(false);
            }

        }
    }
}
