/*
 * Reads the int entry named flagName from Game.Blackboard and tests it against value with the
 * chosen operator, so a flow graph can branch on a flag.
 */
using Fenratro.Utility;

namespace Fenratro.Flow
{
    /// <summary>
    /// Compares a game flag (an int entry of the game's blackboard, 0 when unset) with a value:
    /// GreaterThen and LessThen include equality.
    /// </summary>
    [Description("條件/檢查旗標")]
    public class CheckFlagAction : ConditionNode
    {
        [InputField("旗標名稱", true)]
        public string flagName;

        [InputField("比較方式", true)]
        public Operator op;

        [InputField("值", true)]
        public int value;

        public override bool GetValue()
        {
            // A missing name fails the condition for every operator, before the blackboard is
            // read.
            if (flagName.IsNullOrEmpty())
            {
                return false;
            }

            var flag = Game.Blackboard.GetEntry<int>(flagName);
            switch (op)
            {
                case Operator.GreaterThen:
                    // Example: with value 3, flags of 3 and 4 pass and 2 fails.
                    return flag >= value;
                case Operator.Equal:
                    return flag == value;
                case Operator.LessThen:
                    return flag <= value;
                case Operator.NotEqual:
                    return flag != value;
                // Any operator outside these four cases fails the condition.
                default:
                    return false;
            }
        }

        public override string ToString()
        {
            return $"旗標 {flagName ?? "NULL"} {op} {value}";
        }
    }
}
