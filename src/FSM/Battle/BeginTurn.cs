/*
 * Turn-start state: after a short delay it stops if the battle is lost, advances the turn, fires
 * BeginTurn on every unit and clears its waiting flag, then fires it on the controller, animates
 * the UI on turn one, prints the message and queues the next event.
 */
using System.Collections.Generic;

using UnityEngine;

using Artemis.Attributes;

using DG.Tweening;

using Fenratro.Battle;

namespace Fenratro.FSM.Battle
{
    public class BeginTurn : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        public string GetNextState()
        {
            if (fsm.HasCreateInfo) return "CREATE";
            if (fsm.HasTalk) return "TALK";

            return "FINISHED";
        }

        protected override async void OnEnable()
        {
            base.OnEnable();

            // OnEnable is async void, so whoever enabled the state does not wait for this delay.
            await UniRx.Async.UniTask.Delay(System.TimeSpan.FromSeconds(0.1));
            if (fsm.Controller.CheckLose()) return;
            fsm.Controller.NextTurn();
            // The reused field list copies the units before handlers run and is cleared
            // afterwards, so each turn starts empty.
            units.AddRange(fsm.Controller.Unit);
            units.ForEach(unit =>
            {
                unit.OnEvent(BattleEventType.BeginTurn, fsm.Controller.Turn);
                unit.IsWaiting = false;
            });
            units.Clear();

            fsm.Controller.OnEvent(BattleEventType.BeginTurn, fsm.Controller.Turn);

            if (fsm.Controller.Turn == 1)
                fsm.ui.PlayAnimation(true);

            fsm.Controller.Print("MsgBeginTurn", fsm.Controller.Turn);

            var nextEvent = GetNextState();
            DelaySendEvent(nextEvent);
        }

        private List<BattleUnit> units = new List<BattleUnit>(40);
    }
}
