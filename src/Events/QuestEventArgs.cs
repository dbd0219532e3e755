using System;
using Fenratro.Data;

namespace Fenratro.Events
{
    /// <summary>
    /// Asks the quest handler to accept, give up, finish or fail the quest of that id.
    /// </summary>
    public class QuestEventArgs : EventArgs
    {
        public string QuestId { get; set; }
        public QuestEventType Type { get; set; }
    }
}
