/*
 * Battle state that clears every unit highlight and awaits the controller's processing of attacks.
 * It then sends CREATE, TALK or FINISHED, checking creation info before talk.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Fenratro.Battle;
using Fenratro.Features;
using Fenratro.Utility;
using Fenratro.Data;
using Fenratro.UI;
using UniRx.Async;

namespace Fenratro.FSM.Battle
{
	public class PerformAttack : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
	{
		public string GetNextState()
		{
			if (fsm.HasCreateInfo)
			{
				return "CREATE";
			}
			if (fsm.HasTalk)
			{
				return "TALK";
			}
			return "FINISHED";
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
			Perform();
		}

		private async void Perform()
		{
			// The next event is sent only after processing finishes.
			await fsm.Controller.Process();
			SendEvent(GetNextState());
		}
	}
}
