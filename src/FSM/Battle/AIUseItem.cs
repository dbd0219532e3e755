using Fenratro.Battle;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// An AI unit uses the item its AI chose: the use is queued and the state goes on to perform
    /// it (FINISHED).
    /// </summary>
    public class AIUseItem : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            var current = fsm.Controller.Current;
            var ai = fsm.Controller.isUseOldAI ? fsm.AI : current?.AI;
            var item = ai?.DecisionItem;

            if (current != null && item != null && current.AP >= current.UseItemAP)
            {
                fsm.Controller.CreateInventoryEvent(current, current.Position, item);
            }
            DelaySendEvent(BattleStateMachine.FINISHED);
        }
    }
}
