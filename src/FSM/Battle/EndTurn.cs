/*
 * Ends a turn by raising EndTurn with the turn number on every unit, then on the controller,
 * before picking the next event. Pending creation or talk take priority; otherwise it returns
 * "NEXT" when no unprocessed unit has HP above 0, else "FINISHED".
 */
using System.Linq;

namespace Fenratro.FSM.Battle
{
    public class EndTurn : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        public string GetNextState()
        {
            if (fsm.HasCreateInfo) return "CREATE";
            if (fsm.HasTalk) return "TALK";
            bool notEnd = fsm.Controller.UnprocessUnit.Count == 0;
            bool allDead = fsm.Controller.UnprocessUnit.All(unit => unit.HP <= 0);
            string nextEvent = notEnd || allDead ? "NEXT" : "FINISHED";
            return nextEvent;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.Controller.Print("MsgEndTurn", fsm.Controller.Turn);
            // Takes a snapshot array, so handlers that change the unit list don't break the loop.
            Fenratro.Battle.BattleUnit[] units = fsm.Controller.Unit.ToArray();
            foreach (var unit in units)
            {
                unit.OnEvent(Fenratro.Battle.BattleEventType.EndTurn, fsm.Controller.Turn);
            }
            fsm.Controller.OnEvent(Fenratro.Battle.BattleEventType.EndTurn, fsm.Controller.Turn);
            DelaySendEvent(GetNextState());
        }
    }
}
