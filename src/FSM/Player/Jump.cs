/*
 * Keeps the jump state for jumpTime seconds before raising FINISHED; input during it only turns
 * the player.
 */
using UnityEngine;
using UniRx.Async;

namespace Fenratro.FSM.Player {
	public class Jump : PlayerState {
		public float jumpTime = 0.1f;

		protected override void OnEnable () {
			base.OnEnable ();
			Wait ();
			velocity = fsm.target.velocity;
		}

		async void Wait () {
			await jumpTime;
			SendEvent ("FINISHED");
		}

		internal override void OnMove (Vector2 diretion) {
			var velocity = fsm.GetForwardVector (diretion);
			if (velocity != Vector3.zero) {
				fsm.Rotate (velocity);
			}
		}
	}
}
