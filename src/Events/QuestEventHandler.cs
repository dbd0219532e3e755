/*
 * Keeps quest progress in sync between the saved QuestData id lists, the QuestItem objects from
 * the data provider, and a private blackboard of completion flags and item counts. The constructor
 * rebuilds runtime state from the saved lists and subscribes to inventory changes, which update
 * the counts that side-quest triggers watch. Quest events reaching OnEvent run accept, give-up,
 * finish or fail transitions, and each one moves the id between lists and builds or removes
 * triggers, timers and tracking. Only a transition that changed state is forwarded to the message
 * handler. Triggers report back by sending Finish and Accept events through the router, not by
 * calling the transitions directly.
 */
using System.Collections.Generic;
using System.Linq;
using Artemis.Blackboard;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Features;
using System;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Events
{
    public class QuestEventHandler : IEventListener<QuestEventArgs>
    {
        /// <summary>
        /// Receives each quest event whose transition changed quest state.
        /// </summary>
        private QuestMessageEventHandler msgEventHandler;

        /// <summary>
        /// Holds a bool per side quest id and an int per required item id, plus the triggers built
        /// on those entries. The bool is set false in InitTrigger and true in OnFinished, and the
        /// int is the player's count seeded in SideQuestIni.
        /// </summary>
        private BlackBoard blackboard;

        private QuestData data;

        private IDataProvider dataManager;

        private EventRouter router;

        private ITimeSystem time;

        private Inventory inventory;

        /// <summary>
        /// Uses the game-wide player inventory, data provider and time system.
        /// </summary>
        public QuestEventHandler(EventRouter router, QuestData data) : this(Game.PlayData.PlayerInventory, router, data, Game.Data, Game.Time) { }

        public QuestEventHandler(Inventory inventory, EventRouter router, QuestData data, IDataProvider dataManager, ITimeSystem time)
        {
            blackboard = new BlackBoard();
            this.data = data;
            this.dataManager = dataManager;
            this.router = router;
            this.time = time;
            this.inventory = inventory;

            // These subscriptions feed SetInvEntry, which keeps blackboard counts current for item
            // ids that a side quest requires.
            inventory.ItemAdded += Inventory_ItemAdded;
            inventory.ItemRemoved += Inventory_ItemRemoved;

            // DataIni needs every field set above. For in-progress side quests whose items are
            // already held, it may send Finish events through the router at once.
            DataIni();
            msgEventHandler = new QuestMessageEventHandler(dataManager, Game.UI);
        }

        /// <summary>
        /// Detaches the inventory handlers added in the constructor.
        /// </summary>
        ~QuestEventHandler()
        {
            inventory.ItemAdded -= Inventory_ItemAdded;
            inventory.ItemRemoved -= Inventory_ItemRemoved;
        }


        private void Inventory_ItemRemoved(object sender, Utility.EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            foreach (var item in e.Items)
            {
                SetInvEntry(item.ItemId, item.Count, false);
            }
        }


        private void Inventory_ItemAdded(object sender, Utility.EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            foreach (var item in e.Items)
            {
                SetInvEntry(item.ItemId, item.Count, true);
            }
        }

        /// <summary>
        /// Adjusts only item ids that a side quest registered on the blackboard and returns -1 for
        /// all others. For example, an entry of 3 with 2 removed becomes 1, and 1 is returned.
        /// Counts are not clamped at zero.
        /// </summary>
        private int SetInvEntry(string invId, int value, bool isAdd)
        {
            if (!blackboard.EntryList().ContainsKey(invId))
            {
                return -1;
            }
            var v = blackboard.GetEntry<int>(invId);
            v += isAdd ? value : -value;
            blackboard.SetEntry(invId, v);

            return v;
        }

        private void DataIni()
        {
            // ChkQ60009 fills this with main quest Q60009 when a saved quest is a side quest of it
            // and Q60009 itself is in none of the saved lists. Its state is rebuilt after the
            // three loops.
            QuestItem Q60009 = null;
            {
                // Collects ids that have no QuestItem so they can be removed after each loop,
                // because a list can't be changed while it is being enumerated.
                var questAssit = new List<string>();

                void ChkQ60009(QuestItem quest)
                {
                    if (quest.Type == QuestType.Side
                    && quest.Parent != null
                    && !data.CheckAllList(quest.Parent.Id)
                    && quest.Parent.Id == "Q60009")
                    {
                        Q60009 = quest.Parent;
                    }
                }
                // For completed quests, this marks the state, sets the side quest's flag if
                // present, and runs end handling so tracking moves off them.
                foreach (var completedId in data.CompletedQuest)
                {
                    var quest = dataManager.Get<QuestItem>(completedId);
                    if (quest == null)
                    {
                        Logger.Log("進行中遺失 " + completedId);
                        questAssit.Add(completedId);
                        continue;
                    }

                    quest.CurrentType = QuestState.Completed;
                    if (blackboard.GetEntry(quest.Id) != null)
                    {
                        blackboard.SetEntry(quest.Id, true);
                    }
                    OnQuestEnded(quest);

                    if (quest.Type == QuestType.Main)
                    {
                        // Gives each side quest of a completed main quest its Parent, which
                        // OnAccepted and SetTractedOnAccept read for side quests.
                        quest.SideQuests?.ForEach(side => side.Parent = quest);
                        continue;
                    }
                    ChkQ60009(quest);
                }
                questAssit.ForEach(id => data.CompletedQuest.Remove(id));
                questAssit.Clear();

                // In-progress quests get their triggers rebuilt. Building a side quest's trigger
                // also reseeds item counts and may send Finish at once if the items are already
                // held.
                foreach (var progressId in data.InProgressQuest)
                {
                    var quest = dataManager.Get<QuestItem>(progressId);
                    if (quest == null)
                    {
                        Logger.Log("已完成遺失 " + progressId);
                        questAssit.Add(progressId);
                        continue;
                    }
                    ChkQ60009(quest);

                    quest.CurrentType = QuestState.InProgress;
                    if (InitTrigger(quest) is Trigger trigger)
                    {
                        blackboard.AddTrigger(trigger, false);
                    }

                    if (quest.TimeLimit > 0)
                    {
                        // Reattaches the timer by quest id through GetTimeToken, instead of
                        // registering a new countdown as OnAccepted does.
                        quest.Timer = time.GetTimeToken(quest.Id);
                    }
                }
                questAssit.ForEach(id => data.InProgressQuest.Remove(id));
                questAssit.Clear();

                foreach (var failedId in data.FailQuest)
                {
                    var quest = dataManager.Get<QuestItem>(failedId);
                    if (quest == null)
                    {
                        Logger.Log("失敗遺失 " + failedId);
                        questAssit.Add(failedId);
                        continue;
                    }
                    ChkQ60009(quest);

                    quest.CurrentType = QuestState.Failed;
                }
                questAssit.ForEach(id => data.FailQuest.Remove(id));
                questAssit.Clear();

                // Q60009's state follows its last side quest. Completed or Failed is copied over,
                // while InProgress or None reopens it with a trigger and timer as in the loop
                // above; other states leave it untouched.
                if (Q60009 != null && Q60009.SideQuests.HasData())
                {
                    var last = Q60009.SideQuests[Q60009.SideQuests.Count - 1];
                    if (last.CurrentType == QuestState.Completed)
                    {
                        Q60009.CurrentType = QuestState.Completed;
                        data[QuestState.Completed].Add(Q60009.Id);
                    }
                    else if (last.CurrentType == QuestState.InProgress || last.CurrentType == QuestState.None)
                    {
                        Q60009.CurrentType = QuestState.InProgress;
                        data[QuestState.InProgress].Add(Q60009.Id);
                        Q60009.CurrentType = QuestState.InProgress;
                        if (InitTrigger(Q60009) is Trigger trigger)
                        {
                            blackboard.AddTrigger(trigger, false);
                        }
                        if (Q60009.TimeLimit > 0)
                        {
                            Q60009.Timer = time.GetTimeToken(Q60009.Id);
                        }
                    }
                    else if (last.CurrentType == QuestState.Failed)
                    {
                        Q60009.CurrentType = QuestState.Failed;
                        data[QuestState.Failed].Add(Q60009.Id);
                    }
                }
            }

            // Clears tracking when the tracked id is in none of the saved lists, for example after
            // missing ids were pruned above.
            if (!data.CheckAllList(data.TrackedQuestID))
            {
                data.TrackedQuestID = string.Empty;
            }

        }

        /// <summary>
        /// Forwards an untyped event to the typed overload.
        /// </summary>
        public void OnEvent(System.EventArgs e)
        {
            OnEvent(e as QuestEventArgs);
        }

        public void OnEvent(QuestEventArgs e)
        {
            // Each transition sets eventSuccess only when it changes state. Rejected events, such
            // as a duplicate accept or finishing a quest not in progress, therefore never reach
            // the message handler.
            eventSuccess = false;
            var quest = dataManager.Get<QuestItem>(e.QuestId);
            // Events that name an unknown quest id are dropped.
            if (quest == null)
            {
                return;
            }

            switch (e.Type)
            {
                case QuestEventType.Accept:
                    OnAccepted(quest);
                    break;
                case QuestEventType.GiveUp:
                    OnGiveUp(quest);
                    break;
                case QuestEventType.Finish:
                    OnFinished(quest);
                    break;
                case QuestEventType.Failed:
                    OnFailed(quest);
                    break;
            }

            if (eventSuccess)
            {
                msgEventHandler.OnEvent(e);
            }
        }


        /// <summary>
        /// Builds trigger names from the quest id followed by its comma-separated SideQuestId; for
        /// example, "M1" with "S1,S2" gives M1, S1, S2. The condition holds when there are no side
        /// quests or the last side quest's blackboard flag is true, so finishing the final side
        /// quest completes the main quest.
        /// </summary>
        private Func<bool> MainQuestIni(QuestItem item, ref string[] triggerNames)
        {
            var nameAssit = item.SideQuestId.Split(',').ToList();
            nameAssit.Insert(0, item.Id);

            Func<bool> condition = () =>
            {
                if (item.SideQuests == null)
                {
                    return true;
                }
                var sideId = item.SideQuests[item.SideQuests.Count - 1].Id;
                return blackboard.GetEntry<bool>(sideId);
            };

            triggerNames = nameAssit.ToArray();

            return condition;
        }

        /// <summary>
        /// Watches each required item id, and sets next to SideQuests so those are accepted when
        /// this quest fires.
        /// </summary>
        private Func<bool> SideQuestIni(QuestItem item, ref string[] triggerNames, ref List<QuestItem> next)
        {
            triggerNames = item.NeedInventory.Keys.ToArray();

            next = item.SideQuests;

            // True only when every required item count on the blackboard meets its amount.
            Func<bool> condition = () =>
            {
                if (item.NeedInventory == null)
                {
                    return true;
                }
                var flag = false;
                foreach (var invId in item.NeedInventory)
                {
                    flag = blackboard.GetEntry<int>(invId.Key) >= invId.Value;
                    if (!flag)
                    {
                        return false;
                    }
                }
                return flag;
            };

            // Seeds the blackboard with the player's current count for each required item, then
            // fires at once when all are met. For example, needing 3 of an item while holding 5
            // stores 5 and sends Finish right away, before the trigger is even added.
            var fire = true;
            foreach (var invId in item.NeedInventory)
            {
                var invExs = inventory.FindAll(x => x.ItemId == invId.Key);
                var count = inventory.CheckCount(invExs);
                blackboard.SetEntry(invId.Key, count);
                if (count < invId.Value)
                {
                    fire = false;
                }
            }
            if (fire)
            {
                OnFire(TriggerStateType.Fire, item.Id, next);
            }

            return condition;
        }

        /// <summary>
        /// Returns null, and so no trigger, for a side quest with no item requirements; such quests
        /// end only through explicit events.
        /// </summary>
        private Trigger InitTrigger(QuestItem item)
        {
            Func<bool> condition = null;
            string[] triggerNames = null;
            List<QuestItem> next = null;

            if (item.Type == QuestType.Main)
            {
                condition = MainQuestIni(item, ref triggerNames);
            }
            else
            {
                // Side quests start with a false flag. Main-quest conditions read it, and
                // OnFinished sets it true only because the entry exists.
                blackboard.SetEntry(item.Id, false);

                if (item.NeedInventory == null
                    || item.NeedInventory.Count == 0)
                {
                    return null;
                }

                condition = SideQuestIni(item, ref triggerNames, ref next);
            }

            // The predicate passes only on Change or Fire states with the condition met. The
            // action sends Finish for this quest and Accept for next, which stays null for main
            // quests.
            return new TriggerMultiCondition(
                (board, state) => condition != null ? (state == TriggerStateType.Change || state == TriggerStateType.Fire) && condition() : true,
                (state) => OnFire(state, item.Id, next),
                triggerNames);
        }

        /// <summary>
        /// Sends Finish for the quest first, then Accept for each follow-up quest.
        /// </summary>
        private void OnFire(TriggerStateType state, string questId, List<QuestItem> nextQuest = null)
        {
            if (state == TriggerStateType.Change || state == TriggerStateType.Fire)
            {
                router.Send(new QuestEventArgs()
                {
                    QuestId = questId,
                    Type = QuestEventType.Finish
                }, true);

                if (nextQuest != null)
                {
                    foreach (var q in nextQuest)
                    {
                        router.Send(new QuestEventArgs()
                        {
                            QuestId = q.Id,
                            Type = QuestEventType.Accept
                        }, true);
                    }
                }
            }
        }


        /// <summary>
        /// 事件決定任務是否成功
        /// </summary>
        private bool eventSuccess = false;
        /// <summary>
        /// Rejects a quest already in any list, and a side quest without a Parent, because tracking
        /// and description updates need the parent.
        /// </summary>
        private void OnAccepted(QuestItem quest)
        {
            if (data[QuestState.InProgress].Contains(quest.Id))
            {
                return;
            }
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                return;
            }
            if (data[QuestState.Failed].Contains(quest.Id))
            {
                return;
            }
            if (quest.Type == QuestType.Side && quest.Parent == null)
            {
                Logger.LogError(quest.Id + " 接子任務 掛了沒給大任務 ");
                return;
            }
            
            quest.CurrentType = QuestState.InProgress;

            data.InProgressQuest.Add(quest.Id);

            if (InitTrigger(quest) is Trigger trigger)
            {
                blackboard.AddTrigger(trigger, false);
            }

            // Success is set before the optional steps below, so the message still goes out even
            // if the side-quest branch returns early.
            eventSuccess = true;

            SetTractedOnAccept(quest);

            quest.AcceptAction?.GetValue();
            // Registers a timer that carries a Failed event for this quest for TimeLimit. It is
            // stored in quest.Timer so finishing or giving up can unregister it.
            if (quest.TimeLimit > 0)
            {
                var transmission = new GivenQuestAction()
                {
                    questId = quest.Id,
                    type = QuestEventType.Failed
                };
                quest.Timer = Game.Time.Register(quest.Id, transmission, 0, quest.TimeLimit);
            }

            // For side quests that update the description, this stores the side quest's index
            // within the parent's SideQuests under the parent id. A side quest that returns here
            // skips the QuestAccepted play event and the log below.
            if(quest.Type == QuestType.Side)
            {
                if (!quest.IsUpdateDesc)
                { return; }
                var sideIndex = quest.Parent.SideQuests.FindIndex(side => side.Id.Equals(quest.Id));
                if (sideIndex == -1)
                {
                    return;
                }
                if (data.QuestCurrentMessage.ContainsKey(quest.Parent.Id))
                {
                    data.QuestCurrentMessage[quest.Parent.Id] = sideIndex;
                }
                else
                {
                    data.QuestCurrentMessage.Add(quest.Parent.Id, sideIndex);
                }
            }
            else
            {
                // Only main quests are marked as newly accepted, and OnQuestEnded removes the
                // mark.
                data.NewAcceptQuest.Add(quest.Id);
            }

            Game.PlayData.OnEvent(BattleEventType.QuestAccepted, quest.Id);
            Logger.Log("接取任務 " + quest.Id + " : " + quest.Name + " !!");
        }

        /// <summary>
        /// Uses the global Game.Time, not the time system given to the constructor.
        /// </summary>
        private void TimerUnregister(QuestItem item)
        {
            Game.Time.Unregister(item.Timer);
        }

        /// <summary>
        /// Sends Finish for the quest named by the trigger's first monitored property.
        /// </summary>
        private void OnTrigged(Trigger trigger)
        {
            var triggerName = trigger.WorldPropertiesMonitored[0];

            var item = dataManager.Get<QuestItem>(triggerName);
            router.Send(new QuestEventArgs()
            {
                QuestId = triggerName,
                Type = QuestEventType.Finish
            }, true);
        }
        /// <summary>
        /// Giving up counts as failing: the id moves from in progress to failed, and the
        /// QuestFailed play event is raised.
        /// </summary>
        private void OnGiveUp(QuestItem quest)
        {
            if (!data[QuestState.InProgress].Contains(quest.Id))
            {
                return;
            }
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                return;
            }
            if (data[QuestState.Failed].Contains(quest.Id))
            {
                return;
            }

            var triggers = blackboard.TriggerList(quest.Id);

            // The lists change before OnQuestEnded runs, so its tracking update can't pick this
            // quest again.
            data.InProgressQuest.Remove(quest.Id);
            quest.CurrentType = QuestState.Failed;
            data.FailQuest.Add(quest.Id);

            if (triggers == null)
            {
            }
            else
            {
                // Removes the triggers registered under this quest's id.
                triggers.ForEach(t => t.RemoveThisTrigger());
            }

            TimerUnregister(quest);
            OnQuestEnded(quest);

            eventSuccess = true;
            Game.PlayData.OnEvent(BattleEventType.QuestFailed, quest.Id);
            Logger.Log("放棄任務 " + quest.Id + " : " + quest.Name + " !!");
        }

        private void OnFinished(QuestItem quest)
        {
            // Unlike the other transitions, invalid finishes are logged as errors. A failed quest
            // is rejected by this in-progress check.
            if (!data[QuestState.InProgress].Contains(quest.Id))
            {
                Logger.LogError(quest.Id + " 未接取此任務 !!");
                return;
            }
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                Logger.LogError(quest.Id + " 此任務已完成 !!");
                return;
            }

            quest.CurrentType = QuestState.Completed;

            data.InProgressQuest.Remove(quest.Id);
            data.CompletedQuest.Add(quest.Id);
            // Only side quests have this entry, created in InitTrigger. Setting it true satisfies
            // the parent's main-quest condition when this is the last side quest.
            if (blackboard.GetEntry(quest.Id) != null)
            {
                blackboard.SetEntry(quest.Id, true);
            }
            
            TimerUnregister(quest);
            OnQuestEnded(quest);

            // The completion action and rewards run after the quest has left the in-progress list.
            quest.CompleteAction?.GetValue();

            QuestReward(quest);
            eventSuccess = true;
            Game.PlayData.OnEvent(BattleEventType.QuestCompleted, quest.Id);
            Logger.Log("任務完成 " + quest.Id + " : " + quest.Name + " !!");
        }

        /// <summary>
        /// Combines an experience action and one property action per nonzero property into a single
        /// MultiAction that runs once. Positive values use Add and negative ones Sub, with the
        /// value passed unchanged; for example, -2 gives Sub with value -2.
        /// </summary>
        private void QuestReward(QuestItem quest)
        {
            var act = new MultiAction();
            var exp = quest.Exp;
            var prop = quest.Property;
            if (exp != 0)
            {
                var expAct = new AddExpAction() { exp = exp };
                act.Add(expAct);
            }
            if (prop != null && prop.Count > 0)
            {
                foreach (var val in prop)
                {
                    if (!val.Value.Equals(0))
                    {
                        var propAct = new SetNpcPropertyAction()
                        {
                            npcId = GameConfig.PlayerTag,
                            prop = val.Key,
                            value = val.Value,
                            method = (val.Value > 0 ?
                                SetFlagAction.Method.Add :
                                SetFlagAction.Method.Sub)
                        };
                        act.Add(propAct);
                    }
                }
            }
            act.GetValue();
        }

        /// <summary>
        /// Updates tracking first. For a main quest with registered triggers, it then clears its
        /// side quests' flags, in-progress entries and triggers, plus its own. For a side quest, it
        /// drops the item counts it registered, so SetInvEntry stops updating them.
        /// </summary>
        private void OnQuestEnded(QuestItem quest)
        {
           
            SetTractedOnEnd(quest);
           
            if(quest.Type == QuestType.Main)
            {
                if(blackboard.TriggerList().ContainsKey(quest.Id) == false)
                { return; }
                var triggers = blackboard.TriggerList(quest.Id);
                quest.SideQuests?.ForEach(item => 
                {
                    blackboard.RemoveEntry(item.Id);
                    if (data.InProgressQuest.Contains(item.Id)){ data.InProgressQuest.Remove(item.Id);}
                    var sideTriggers = blackboard.TriggerList(item.Id);
                    // These loops end only because RemoveThisTrigger takes the trigger out of the
                    // list returned by TriggerList.
                    while(sideTriggers.Count > 0)
                    {
                        sideTriggers[sideTriggers.Count - 1].RemoveThisTrigger();
                    }
                });
                blackboard.RemoveEntry(quest.Id);
                while (triggers.Count > 0)
                {
                    triggers[triggers.Count - 1].RemoveThisTrigger();
                }

                if (data.NewAcceptQuest.Exists(q => q.Equals(quest.Id))) 
                { 
                    data.NewAcceptQuest.Remove(quest.Id);
                }
            }
            else
            {
                if (quest.NeedInventory == null)
                {
                    return;
                }
                if (blackboard.TriggerList().ContainsKey(quest.Id) == false)
                { return; }
                foreach (var invId in quest.NeedInventory)
                {
                    blackboard.RemoveEntry(invId.Key);
                }
            }
        }

        private void OnFailed(QuestItem quest)
        {
            if (!data[QuestState.InProgress].Contains(quest.Id))
            {
                return;
            }
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                return;
            }
            if (data[QuestState.Failed].Contains(quest.Id))
            {
                return;
            }
            // As in OnGiveUp, the in-progress list is updated before OnQuestEnded picks a new
            // tracked quest.
            data.InProgressQuest.Remove(quest.Id);
            OnQuestEnded(quest);

            quest.CurrentType = QuestState.Failed;
            data.FailQuest.Add(quest.Id);
            eventSuccess = true;
            Game.PlayData.OnEvent(BattleEventType.QuestFailed, quest.Id);
            Logger.Log("任務失敗 " + quest.Id + " : " + quest.Name + " !!");
        }

        /// <summary>
        /// 在任務接取時
        /// 當追蹤任務不存在時
        /// 設定為大任務ID
        /// </summary>
        /// <param name="questItem"></param>
        private void SetTractedOnAccept(QuestItem questItem)
        {
            // Side quests track their parent's id, which OnAccepted has already checked is set.
            if (!data.TrackedQuestID.IsNullOrEmpty())
            {
                return;
            }

            if (questItem.Type == QuestType.Main)
            {
                data.TrackedQuestID = questItem.Id;
            }
            else
            {
                data.TrackedQuestID = questItem.Parent.Id;
            }
        }

        /// <summary>
        /// 在任務結束時
        /// 當追蹤任務是當前任務時
        /// 追蹤進度中的第一個任務
        /// 不存在時指定為空
        /// </summary>
        /// <param name="questItem"></param>
        private void SetTractedOnEnd(QuestItem questItem)
        {
            // Ids containing an underscore are skipped when choosing the next tracked quest. For
            // example, with "Q1_2" and "Q3" in progress, "Q3" is tracked.
            if (data.TrackedQuestID != questItem.Id)
            {
                return;
            }
            if (data[QuestState.InProgress].Count > 0)
            {
                var questID = data[QuestState.InProgress].Find(id => !id.Contains("_"));
                if (questID.IsNullOrEmpty())
                {
                    data.TrackedQuestID = string.Empty;
                }
                else
                {
                    data.TrackedQuestID = questID;
                }
            }
            else
            {
                data.TrackedQuestID = string.Empty;
            }
        }
    }
}
