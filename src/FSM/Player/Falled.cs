/*
 * On enable waits delayTime seconds, then raises FINISHED; leaving always calls fsm.OnPlayerFalled
 * with 0.
 */
using UnityEngine;
using UniRx.Async;

namespace Fenratro.FSM.Player {
	public class Falled : PlayerState {
		[SerializeField]
		float delayTime = 0.25f;

		protected override void OnEnable () {
			base.OnEnable ();
			Wait ();
		}

		protected override void OnDisable () {
			base.OnDisable ();
			fsm.OnPlayerFalled (0);
		}

		async void Wait () {
			await delayTime;
			SendEvent ("FINISHED");
		}
	}
}
