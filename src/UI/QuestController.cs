/*
 * Mirrors the quest ids in QuestData into three lists of QuestItem records, one per quest state,
 * and drives a quest-log view through public Action callbacks that the view assigns. The
 * constructor builds and loads the lists. After RegisterEvents, ids added to or removed from the
 * in-progress list update the in-progress records and ask the view to create or destroy map icons,
 * and a TrackedQuestID change fires OnTrackedChanged. AddCells pushes top-level quests to the
 * view. The cell enter and click handlers update the tip, the tracked quest and the map centre.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI
{
    public class QuestController : NotifyPropertyChangedController<QuestData>
    {
        /// <summary>
        /// Called by AddCells once for each quest with no parent, with the header type, the quest,
        /// whether it is tracked and whether it is newly accepted.
        /// </summary>
        public Action<int, QuestItem, bool, bool> AddCell;
        public Action<string> MarkTrackedQuest;
        public Action<string> unMarkTrackedQuest;
        public Action<Vector3> iconCenterAlign;
        public Action resetCenter;
        public Action hideTip;
        public Action showTip;
        public Action<string[], List<QuestItem>> UpdateTip;
        public Action<IMapInfoBase, QuestMapIconType> CreateIcon;
        public Action<string> DestroyIcon;
        public Action OnTrackedChanged;

        /// <summary>
        /// The indexer below uses the int value of a QuestState as the position in this list. The
        /// entries are the in-progress, completed and failed lists in that order, and a value at or
        /// past the count yields null.
        /// </summary>
        private List<List<QuestItem>> QuestItemsList;
        public List<QuestItem> this[QuestState state]
        {
            get
            {
                return ((int)state < QuestItemsList.Count) ? QuestItemsList[(int)state] : null;
            }
        }

        private List<QuestItem> InProgressList = new List<QuestItem>();
        private List<QuestItem> CompletedList = new List<QuestItem>();
        private List<QuestItem> FailedList = new List<QuestItem>();

        public QuestController(QuestData model) : base(model)
        {
            // Wraps the three state lists so that LoadQuest and AddCells can walk them by index.
            if (QuestItemsList == null || QuestItemsList.Count == 0)
            {
                QuestItemsList = new List<List<QuestItem>>
                {
                    InProgressList,
                    CompletedList,
                    FailedList
                };
            }
            LoadQuest();
        }

        public void LoadQuest()
        {
            // Clearing first lets LoadQuest run again to rebuild from the model without
            // duplicating entries.
            foreach (var item in QuestItemsList)
            {
                item.Clear();
            }
            // Each id is resolved through the game data table, so list order follows the model's
            // id order.
            foreach (var id in Model[QuestState.InProgress])
            {
                QuestItem item = Game.Data.Get<QuestItem>(id);
                InProgressList.Add(item);
            }

            foreach (var id in Model[QuestState.Completed])
            {
                QuestItem item = Game.Data.Get<QuestItem>(id);
                CompletedList.Add(item);
            }

            foreach (var id in Model[QuestState.Failed])
            {
                QuestItem item = Game.Data.Get<QuestItem>(id);
                FailedList.Add(item);
            }
        }

        /// <summary>
        /// Subscribes on Game.PlayData.Quest, not on Model. Calling this twice without
        /// UnregisterEvents attaches each handler twice, so each event would then be handled twice.
        /// </summary>
        public void RegisterEvents()
        {
            Game.PlayData.Quest.InProgressQuest.ItemAdded += OnQuestAdded;
            Game.PlayData.Quest.InProgressQuest.ItemRemoved += OnQuestRemove;
            Game.PlayData.Quest.PropertyChanged += Quest_PropertyChanged;
        }

        public void UnregisterEvents()
        {
            Game.PlayData.Quest.InProgressQuest.ItemAdded -= OnQuestAdded;
            Game.PlayData.Quest.InProgressQuest.ItemRemoved -= OnQuestRemove;
            Game.PlayData.Quest.PropertyChanged -= Quest_PropertyChanged;
        }

        /// <summary>
        /// Only a TrackedQuestID change raised by a QuestData sender is forwarded; all other
        /// property changes are ignored.
        /// </summary>
        private void Quest_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is QuestData && e.PropertyName.Equals(nameof(QuestData.TrackedQuestID)))
            {
                OnTrackedChanged?.Invoke();
            }
        }

        /// <summary>
        /// Each newly in-progress id is appended to the in-progress list. A major quest gets its
        /// own map icon only when it has no side quests, and every other type gets one directly. In
        /// both cases a quest positioned at Vector3.zero is skipped.
        /// </summary>
        private void OnQuestAdded(object sender, EventBasedList<string>.ItemChangeEventArgs e)
        {
            foreach (var id in e.Items)
            {
                QuestItem item = Game.Data.Get<QuestItem>(id);
                this[QuestState.InProgress].Add(item);
                if (item.Type == QuestType.Major)
                {
                    if (item.SideQuests == null || item.SideQuests.Count <= 0)
                    {
                        if (item.Position != Vector3.zero)
                        {
                            CreateIcon?.Invoke(item, QuestMapIconType.Quest);
                        }
                    }
                }
                else
                {
                    if (item.Position != Vector3.zero)
                    {
                        CreateIcon(item, QuestMapIconType.Quest);
                    }
                }
            }
        }

        /// <summary>
        /// For a major quest with side quests, the icon keyed by each side-quest id is destroyed as
        /// well as the quest's own, so the side-quest icons go with their parent.
        /// </summary>
        private void OnQuestRemove(object sender, EventBasedList<string>.ItemChangeEventArgs e)
        {
            foreach (var id in e.Items)
            {
                QuestItem item = Game.Data.Get<QuestItem>(id);
                this[QuestState.InProgress].Remove(item);
                if (item.Type == QuestType.Major && item.SideQuests != null && item.SideQuests.Count > 0)
                {
                    foreach (var sideQuest in item.SideQuests)
                    {
                        DestroyIcon?.Invoke(sideQuest.Id);
                    }
                }
                DestroyIcon?.Invoke(id);
            }
        }

        public void AddCells()
        {
            // The outer index i is the quest's state position, and that position feeds the header
            // type below.
            for (int i = 0; i < QuestItemsList.Count; i++)
            {
                foreach (QuestItem item in QuestItemsList[i])
                {
                    // Only top-level quests get a cell; side quests are reached through their
                    // parent.
                    if (item.Parent == null)
                    {
                        bool isTracked = Model.TrackedQuestID == item.Id;
                        bool isNewQuest = IsNewQuest(item.Id);
                        // Header type is 0 for a main in-progress quest and 1 for any other
                        // in-progress quest. Later lists use i + 1: a completed quest at i = 1
                        // gets 2, and a failed one at i = 2 gets 3.
                        int questHeaderType = 0;
                        if (i != 0)
                        {
                            questHeaderType = i + 1;
                        }
                        else
                        {
                            if (item.IsMain())
                            {
                                questHeaderType = 0;
                            }
                            else
                            {
                                questHeaderType = 1;
                            }
                        }
                        AddCell?.Invoke(questHeaderType, item, isTracked, isNewQuest);
                    }
                }
            }
        }

        /// <summary>
        /// When QuestCurrentMessage has an entry for the quest, its value picks which side quest's
        /// description is shown. Otherwise the quest's own description is used. The tip text is
        /// always the name followed by that description.
        /// </summary>
        public void OnCellEnter(QuestItem item)
        {
            string desc = Model.QuestCurrentMessage.ContainsKey(item.Id) ?
                            item.SideQuests[Model.QuestCurrentMessage[item.Id]]?.Desc : item.Desc;
            string questName = string.Empty;
            questName = item.Name;
            string[] text = new string[2]
            {
                questName,
                desc
            };
            UpdateTip?.Invoke(text, item.SideQuests);
        }

        public void OnCellClick(QuestItem item)
        {
            // A null item only hides the tip.
            if (item != null)
            {
                // Only quests in progress can be tracked; others just show the tip.
                if (item.CurrentType != QuestState.InProgress)
                {
                    showTip?.Invoke();
                    return;
                }
                else
                {
                    // Clicking the quest that is already tracked recentres the map and shows the
                    // tip without touching the tracked id.
                    if (Model.TrackedQuestID == item.Id)
                    {
                        CenterAlignItem(item);
                        showTip?.Invoke();
                        return;
                    }
                    else
                    {
                        // A null or empty id means nothing was tracked, so there is nothing to
                        // unmark.
                        if (Model.TrackedQuestID != null && Model.TrackedQuestID != "")
                        {
                            unMarkTrackedQuest?.Invoke(Model.TrackedQuestID);
                        }
                        // The new id is stored in the model before MarkTrackedQuest fires, and
                        // resetCenter runs after both the centring and the marking.
                        Model.TrackedQuestID = item.Id;
                        if (item.Position != Vector3.zero)
                        {
                            CenterAlignItem(item);
                        }
                        MarkTrackedQuest?.Invoke(item.Id);
                        resetCenter?.Invoke();
                        showTip?.Invoke();
                        // Logs the id and name of the quest now being tracked.
                        Logger.Log($"開始追蹤任務：{item.Id} - {item.Name}");
                    }
                }

            }
            else
            {
                hideTip?.Invoke();
            }
        }

        private void CenterAlignItem(QuestItem item)
        {
            // When the map quest icon setting is off, nothing is centred.
            if (!Game.Setting.MapQuestIcon)
            {
                return;
            }
            // A quest without side quests is centred on its own position. A Vector3.zero position
            // is never centred on.
            if (item.SideQuests == null || item.SideQuests.Count <= 0)
            {
                if (item.Position == Vector3.zero)
                {
                    return;
                }
                iconCenterAlign?.Invoke(item.Position);
            }
            else
            {
                // Centres on the first side quest in progress; if it has no position, no later
                // side quest is tried.
                foreach (QuestItem sq in item.SideQuests)
                {
                    if (sq.CurrentType == QuestState.InProgress)
                    {
                        if (sq.Position == Vector3.zero)
                        {
                            return;
                        }
                        iconCenterAlign?.Invoke(sq.Position);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True when any in-progress quest shares the item's Id; the completed and failed lists are
        /// not searched.
        /// </summary>
        public bool IsSubQuestAccept(QuestItem item)
        {
            return InProgressList.Find(x => x.Id == item.Id) == null ? false : true;
        }
        /// <summary>
        /// Returns the parent's id for a matching in-progress side quest, or the quest's own id
        /// when it has no parent. For example, in-progress side quest b under quest a gives a.
        /// Returns null when the id is not in progress.
        /// </summary>
        public string GetParentId(string id)
        {
            string parentId = null;
            foreach (QuestItem item in this[QuestState.InProgress])
            {
                if (item.Id == id)
                {
                    parentId = item.Parent == null ? item.Id : item.Parent.Id;
                    break;
                }
            }
            return parentId;
        }

        /// <summary>
        /// Plain string equality, so a null id also matches when no quest is tracked.
        /// </summary>
        public bool IsQuestTracked(string id)
        {
            return Model.TrackedQuestID == id;
        }

        public string TrackedQuestID
        {
            get
            {
                return Model.TrackedQuestID;
            }
        }

        /// <summary>
        /// A quest counts as new while its id appears in the model's NewAcceptQuest list; AddCells
        /// passes this result to the view.
        /// </summary>
        private bool IsNewQuest(string id)
        {
            return Model.NewAcceptQuest.Exists(qid => qid == id);
        }
    }

}
