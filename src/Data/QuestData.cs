using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Utility;
using MessagePack;

namespace Fenratro.Data
{
    /// <summary>
    /// The quests of a game, what a save keeps: the ids in progress, completed and failed, the
    /// ones accepted but not yet looked at, the quest tracked on screen and, for main quests, the
    /// side quest whose description they show. Raises PropertyChanged when TrackedQuestID
    /// changes.
    /// </summary>
    public class QuestData : INotifyPropertyChanged
    {
        [IgnoreMember]
        private string trackedQuestID = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public EventBasedList<string> InProgressQuest { get; set; } = new EventBasedList<string>();

        public EventBasedList<string> CompletedQuest { get; set; } = new EventBasedList<string>();

        public EventBasedList<string> FailQuest { get; set; } = new EventBasedList<string>();

        /// <summary>
        /// Accepted and not yet looked at in the journal.
        /// </summary>
        public List<string> NewAcceptQuest { get; set; } = new List<string>();

        /// <summary>
        /// Main quest id to the index of the side quest whose description it shows.
        /// </summary>
        public Dictionary<string, int> QuestCurrentMessage { get; set; } = new Dictionary<string, int>();

        public string TrackedQuestID
        {
            get { return trackedQuestID; }
            set
            {
                if (trackedQuestID == value)
                {
                    return;
                }
                trackedQuestID = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrackedQuestID)));
            }
        }

        /// <summary>
        /// The list of a state; None, which no list holds, gives an empty one.
        /// </summary>
        [IgnoreMember]
        public EventBasedList<string> this[QuestState state]
        {
            get
            {
                switch (state)
                {
                    case QuestState.InProgress:
                        return InProgressQuest;
                    case QuestState.Completed:
                        return CompletedQuest;
                    case QuestState.Failed:
                        return FailQuest;
                }
                return new EventBasedList<string>();
            }
        }

        /// <summary>
        /// Whether the quest is in progress, completed or failed.
        /// </summary>
        public bool CheckAllList(string questId)
        {
            return InProgressQuest.Contains(questId) || CompletedQuest.Contains(questId) || FailQuest.Contains(questId);
        }
    }
}
