using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    /// <summary>
    /// Sends a quest event: accepts, gives up, finishes or fails the quest (a time limit registers
    /// one that fails it).
    /// </summary>
    [Description("動作/任務/任務事件")]
    public class GivenQuestAction : GameAction
    {
        [InputField("任務編號", true)]
        public string questId;

        [InputField("任務事件 (Accept = 接取, GiveUp = 放棄, Finish = 完成, Failed = 失敗)", true)]
        public QuestEventType type;

        public override bool GetValue()
        {
            if (questId.IsNullOrEmpty())
            {
                return false;
            }
            Game.Event.Send(new QuestEventArgs
            {
                QuestId = questId,
                Type = type
            });
            return base.GetValue();
        }

        public override string ToString()
        {
            return $"任務 {questId ?? "NULL"} {type}";
        }
    }
}
