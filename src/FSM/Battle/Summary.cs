/*
 * Summary battle state that only forwards enable and disable to its base state.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Fenratro.Data;

namespace Fenratro.FSM.Battle
{
	public class Summary : BattleStateMachine.BattleState
	{
		protected override void OnEnable()
		{
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}
	}
}
