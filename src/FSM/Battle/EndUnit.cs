/*
 * Ends the current unit's action and then picks the next event: creation, then talk, then "NEXT"
 * while any unprocessed unit lives, else "FINISHED". Unless the battle is lost or the unit is
 * waiting or dead, it first adds -10 to a hatred AI's percentage and reapplies shared formula
 * properties. It then recovers HP and MP and raises EndUnit events.
 */
using System.Linq;
using UnityEngine;

namespace Fenratro.FSM.Battle
{
    using Fenratro.Battle;
    using Fenratro.Data;

    public class EndUnit : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        /// <summary>
        /// Recovery formulas loaded in Start; when one is null, OnEnable uses a built-in fallback.
        /// </summary>
        private FormulaItem hpRecovery;
        private FormulaItem mpRecovery;

        private void Start()
        {
            hpRecovery = fsm.data.Get<FormulaItem>("fm_EndUnit_hpRecovery");
            mpRecovery = fsm.data.Get<FormulaItem>("fm_EndUnit_mpRecovery");
        }

        public string GetNextState()
        {
            bool win = fsm.HasCreateInfo;
            if (win) return "CREATE";
            if (fsm.HasTalk) return "TALK";
            string nextEvent = fsm.Controller.UnprocessUnit.Any(unit => unit.HP > 0) ?
                            "NEXT" : "FINISHED";
            return nextEvent;
        }

        protected override void OnEnable()
        {

            BattleUnit current = fsm.Controller.Current;

            fsm.ui.InputEmpty(true);

            // On a loss this returns before sending any next-state event.
            if (fsm.Controller.CheckLose()) return;

            if (!current.IsWaiting && !current.IsDead)
            {
                (current.AI as IHatredAI)?.AddHatredPercentage(-10);
                Helper.ApplyBattleUnitProperties(Formula.SharedScript, current, string.Empty);

                // Fallback example: with AP 3 and MaxHP 200, HP recovery is floor(1 + 3 + 4) = 8;
                // with MaxMP 100, MP recovery is floor(1 + 3 + 4) = 8.
                int recovery_Hp = hpRecovery == null ? Mathf.FloorToInt(1 + current.AP + current.MaxHP * 0.02f) : hpRecovery.EvaluateToInt();//公式A
                int recovery_Mp = mpRecovery == null ? Mathf.FloorToInt(1 + current.AP + current.MaxMP * 0.04f) : mpRecovery.EvaluateToInt();//公式B
                string source = string.Format(fsm.data.GetString("MsgEndUnit"), string.Empty);
                // Recovery is applied and logged only for a stat below its maximum.
                if (current.HP < current.MaxHP)
                {
                    string label = fsm.data.GetString("CharacterProperty" + (int)CharacterProperty.HP);
                    current.HP += recovery_Hp;
                    fsm.Controller.Print("MsgAddDueTo", current, source, label, recovery_Hp);
                }
                if (current.MP < current.MaxMP)
                {
                    string label = fsm.data.GetString("CharacterProperty" + (int)CharacterProperty.MP);
                    current.MP += recovery_Mp;
                    fsm.Controller.Print("MsgAddDueTo", current, source, label, recovery_Mp);
                }

                current.OnEvent(Fenratro.Battle.BattleEventType.EndUnit);
                fsm.Controller.OnEvent(Fenratro.Battle.BattleEventType.EndUnit);
                fsm.Controller.Print("MsgEndUnit", current);
            }
            DelaySendEvent(GetNextState());
        }
    }
}
