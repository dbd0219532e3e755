using UnityEngine;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// The take-off: entered on JUMP from the ground (or from a long fall), it starts the jump
	/// animation and, on the next physics step, gives the body its jump velocity
	/// (PlayerStateMachine.Jump), whose JUMP enters Jump.
	/// </summary>
	public class BeginJump : PlayerState {
		protected override void OnEnable () {
			base.OnEnable ();
			fsm.animation.StartJump = true;
			// The run momentum is kept for the take-off.
			velocity = fsm.target.velocity;
		}

		protected override void OnDisable () {
			base.OnDisable ();
			fsm.animation.StartJump = false;
		}

		private void FixedUpdate () {
			fsm.animation.Jump = true;
			fsm.Jump ();
		}

		internal override void OnMove (Vector2 diretion) {
			var velocity = fsm.GetForwardVector (diretion);
			// Only turns the player; the take-off velocity is left unchanged.
			if (velocity != Vector3.zero) {
				fsm.Rotate (velocity);
			}
		}
	}
}
