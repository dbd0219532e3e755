using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    /// <summary>
    /// Plays the talk of talkId and is complete when the talk window closes. A talk id that is not
    /// found completes at once.
    /// </summary>
    [Description("Movie/對話")]
    public class MovieTalkAction : RunnableAction
    {
        [InputField("對話 ID", true)]
        public string talkId;

        public override bool GetValue()
        {
            var talk = talkId.IsNullOrEmpty() ? null : Game.Data.Get<NpcTalkItem>(talkId);
            if (talk == null)
            {
                Logger.LogError("找不到對話 " + talkId);
                OnComplete();
                return false;
            }
            Game.Event.Send(new TalkEventArgs
            {
                TalkItem = talk,
                FaceTo = false,
                CallBack = OnComplete
            });
            return base.GetValue();
        }

        public override string ToString()
        {
            return "對話 " + (talkId ?? "NULL");
        }
    }
}
