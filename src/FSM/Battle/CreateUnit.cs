/*
 * Spawns the units queued in fsm.preCreateInfos one at a time, panning the camera to each, then
 * pans back and sends the event the previously enabled state would have sent. The queue is copied
 * and cleared and the next event captured before spawning, so GetNextState returns that event
 * afterwards. A null queue, or one where HasData is false, skips creation and sends the event at
 * once.
 */
using System.Collections.Generic;

using UnityEngine;

using Artemis.Attributes;

using DG.Tweening;

using Fenratro.Battle;
using Fenratro.Utility;

namespace Fenratro.FSM.Battle
{
    public class CreateUnit : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        private string nextState = string.Empty;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            var list = fsm.preCreateInfos;

            if(list?.HasData() ?? false)
            {
                CreateAsync(list);

                return;
            }

            // Nothing to create: continues with the event the previous state would have taken.
            nextState = fsm.lastEnabledState is BattleStateMachine.INextEvent next ? next.GetNextState() : "FINISHED";
            SendEvent(nextState);
        }

        private async void CreateAsync(List<BattleCreateInfo> list)
        {
            // The camera returns to the current unit's position, or to the first queued unit's
            // when there is no current unit.
            var position = fsm.Controller.Current?.Position ?? list[0].Position;

            // Copying before Clear keeps the loop's list intact while the shared queue is emptied.
            list = new List<BattleCreateInfo>(list);
            fsm.preCreateInfos.Clear();
            if (fsm.lastEnabledState is BattleStateMachine.INextEvent next )
            {
                nextState = next.GetNextState();
            }
            else
            {
                nextState = "FINISHED";
            }

            Logger.Log("CreateNextEvent = " + nextState);

            foreach(var unit in list)
            {
                fsm.cameraTarget.DOMove(unit.Position, 0.2f);
                fsm.CreateBattleUnits(new List<BattleCreateInfo> { unit });
                await UniRx.Async.UniTask.Delay(System.TimeSpan.FromSeconds(0.1));
            }

            fsm.cameraTarget.DOMove(position, 0.5f).OnComplete(() => SendEvent(nextState));
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            foreach (var t in transitions)
                RemoveTransition(t);
        }

        public string GetNextState()
        {
            return nextState;
        }
    }
}
