using Fenratro.Utility;

namespace Fenratro.Flow
{
    /// <summary>
    /// Whether the wait that SetTimeBlackboardAction started under flagName is over; a name with
    /// no wait counts as over.
    /// </summary>
    [Description("條件/時間旗標是否已到")]
    public class CheckTimeBlackboardAction : ConditionNode
    {
        [InputField("旗標名稱", true)]
        public string flagName;

        public override bool GetValue()
        {
            return CheckTime();
        }

        public bool CheckTime()
        {
            if (flagName.IsNullOrEmpty() || Game.Blackboard.GetEntry(flagName) == null)
            {
                return true;
            }
            return SetTimeBlackboardAction.GameHour(Game.Time.CurrentTime) >= Game.Blackboard.GetEntry<int>(flagName);
        }

        public override string ToString()
        {
            return $"{flagName ?? "NULL"} 時間已到";
        }
    }
}
