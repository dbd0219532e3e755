using Fenratro.Data;
using Fenratro.UI;

namespace Fenratro.Events
{
    /// <summary>
    /// Tells the player that a quest was accepted, given up, finished or failed: a dialog titled
    /// with the string-table text "Quest" + the event type (QuestAccept, QuestGiveUp, QuestFinish,
    /// QuestFailed) that names the quest. QuestEventHandler calls it only for events that changed
    /// the quest.
    /// </summary>
    public class QuestMessageEventHandler
    {
        private readonly IDataProvider data;
        private readonly UIManager ui;

        public QuestMessageEventHandler(IDataProvider data, UIManager ui)
        {
            this.data = data;
            this.ui = ui;
        }

        public void OnEvent(QuestEventArgs e)
        {
            var quest = data.Get<QuestItem>(e.QuestId);
            if (quest == null || ui == null)
            {
                return;
            }
            var title = data.GetString("Quest" + e.Type);
            Logger.Log(title + " " + quest.Name);
            ui.ShowDialog(title, quest.Name, null, true);
        }
    }
}
