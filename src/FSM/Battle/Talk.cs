using Fenratro.UI;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// A talk in the middle of a battle, opened by the battle script. The machine gives this state
    /// the transitions of the state it interrupted, so the talk's end goes on where that state
    /// would have gone.
    /// </summary>
    public class Talk : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            var args = fsm.talkArgs;
            if (args == null || args.TalkItem == null)
            {
                SendEvent(BattleStateMachine.FINISHED);
                return;
            }

            fsm.ui.InputEmpty(true);
            if (fsm.uiManager.Get<UITalk>())
            {
                fsm.uiManager.Close<UITalk>();
            }
            fsm.uiManager.Open<UITalk>().SetTalk(args.TalkItem, args.CallBack);
        }

        protected override void OnDisable()
        {
            // The borrowed transitions are for one talk only; the next talk lends its own.
            transitions = new BehaviourMachine.StateTransition[0];
            base.OnDisable();
        }
    }
}
