/*
 * A flow action that adds exp to each party member's experience, logs the amount and then returns
 * the base action's result.
 */
using Fenratro.Data;

namespace Fenratro.Flow
{
    /// <summary>
    /// Gives experience to every member of the party, the player included.
    /// </summary>
    [Description("動作/回饋/玩家/隊伍增加經驗")]
    public class AddExpAction : GameAction
    {
        [InputField("經驗值", true)]
        public int exp;

        public override bool GetValue()
        {
            // Only zero is refused, returning false; a negative amount still goes to AddExp.
            if (exp == 0)
            {
                return false;
            }
            foreach (var member in Game.Teammates.GetAllData<CharacterData>())
            {
                // Null entries in the teammate list are skipped.
                member?.AddExp(exp);
            }
            Logger.Log("隊伍獲得經驗 " + exp);
            return base.GetValue();
        }

        public override string ToString()
        {
            return "增加經驗 " + exp;
        }
    }
}
