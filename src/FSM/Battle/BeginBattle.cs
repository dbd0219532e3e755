/*
 * Opening battle state: it closes any open talk window, starts the controller and prints the
 * opening message, fires BeginBattle on the controller and then on each unit after reapplying that
 * unit's properties, and queues the event GetNextState picks.
 */
using System.Linq;

using UnityEngine;

using Artemis.Attributes;

using DG.Tweening;

using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.UI;

namespace Fenratro.FSM.Battle
{
    public class BeginBattle : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        /// <summary>
        /// Pending unit creation takes priority over pending talk; with neither pending the state
        /// reports FINISHED.
        /// </summary>
        public string GetNextState()
        {
            if (fsm.HasCreateInfo) return "CREATE";
            if (fsm.HasTalk) return "TALK";

            return "FINISHED";
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (fsm.uiManager.Get<UITalk>()) fsm.uiManager.Close<UITalk>();

            fsm.Controller.Start();
            fsm.Controller.Print("MsgBeginBattle", fsm.Config.Id);

            fsm.Controller.OnEvent(BattleEventType.BeginBattle);
            System.Action<BattleUnit> nextAction = unit =>
            {
                Helper.ApplyBattleUnitProperties(Formula.SharedScript, unit, "");
                unit.OnEvent(BattleEventType.BeginBattle);
            };
            // The snapshot keeps the loop stable if Controller.Unit changes while events run; a
            // unit present afterwards but missing from the snapshot is handled once by the second
            // pass.
            var units = new System.Collections.Generic.List<BattleUnit>();
            units.AddRange(fsm.Controller.Unit);
            var unitCount = units.Count;
            for (int i = 0; i < unitCount; i++)
                nextAction?.Invoke(units[i]);
            var innerUnits = fsm.Controller.Unit.Except(units).ToList();
            if (innerUnits.Count > 0)
            {
                for (int i = 0; i < innerUnits.Count; i++)
                    nextAction?.Invoke(innerUnits[i]);
            }

            DelaySendEvent(GetNextState());
        }
    }
}
