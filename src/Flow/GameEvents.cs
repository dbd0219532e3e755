/*
 * Defines flow event nodes. Each one passes a fixed event name string to the GameEventNode base
 * constructor, and that base handles the subscription. The enter, leave and steal nodes only add a
 * display string built from the attached actionNode. WeatherNode filters its callback and forwards
 * to the base only when the value read from node equals its weather field. QuestEventNode holds a
 * quest id and state for display, and its Register just calls the base.
 */
using Fenratro.Data;
using Fenratro.Events;

namespace Fenratro.Flow
{
    [Description("事件/玩家進入")]
    public class PlayerEnterNode : GameEventNode
    {
        [InputField("距離 (最大 20，填 0 為預設值 5)", true, null)]
        public float distance;

        public PlayerEnterNode() : base("PlayerEnterEvent")
        {
        }

        public override string ToString()
        {
            // Assumes actionNode is assigned, since it is dereferenced to build the label.
            return $"玩家進入{actionNode.ToString()}";
        }
    }

    [Description("事件/玩家離開")]
    public class PlayerLeaveNode : GameEventNode
    {
        public PlayerLeaveNode() : base("PlayerLeaveEvent")
        {
        }

        public override string ToString()
        {
            return $"玩家離開{actionNode.ToString()}";
        }
    }

    [Description("事件/偷竊失敗")]
    public class StealFailNode : GameEventNode
    {
        public StealFailNode() : base("StealFailEvent")
        {
        }

        public override string ToString()
        {
            return $"偷竊失敗{actionNode.ToString()}";
        }
    }

    [Description("事件/偷竊成功")]
    public class StealSuccessNode : GameEventNode
    {
        public StealSuccessNode() : base("StealSuccessEvent")
        {
        }

        public override string ToString()
        {
            return $"偷竊成功{actionNode.ToString()}";
        }
    }

    [Description("事件/天氣 (暫無作用)")]
    public class WeatherNode : GameEventNode<int>
    {
        [InputField("天氣", true, null)]
        public int weather;

        public WeatherNode() : base("WeatherEvent")
        {
        }

        protected override void OnCallback()
        {
            // Callbacks whose reported value differs from the configured weather are dropped. For
            // example, with weather 2 and a node value of 3 the base callback never runs.
            if (weather == node.GetValue())
            {
                base.OnCallback();
            }
        }
    }

    [Description("事件/任務事件(暫無作用)")]
    public class QuestEventNode : GameEventNode
    {
        [InputField("任務編號", true, null)]
        public string questId;

        [InputField("任務狀態", true, null)]
        public QuestState type;

        public QuestEventNode() : base("QuestEvent")
        {
        }

        public override void Register()
        {
            base.Register();
        }

        public override string ToString()
        {
            // The label shows the quest id and state rather than the action node, unlike the other
            // event nodes here.
            return $"任務事件 {questId} {type}";
        }
    }
}
