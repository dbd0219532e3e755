using UnityEngine;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// Stealing from the nearest entity (STEAL): the player stops, faces it and holds the steal
	/// pose while PlayerStateMachine.isSteal stays set; the next key pressed or released clears it
	/// and FINISHED returns to Idle.
	/// </summary>
	public class Steal : PlayerState {
		protected override void OnEnable () {
			base.OnEnable ();
			velocity = Vector3.zero;
			fsm.FaceTo (fsm.NearestEntity);
			fsm.animation.Steal = true;
		}

		protected override void OnDisable () {
			base.OnDisable ();
			fsm.animation.Steal = false;
		}

		internal override void OnMove (Vector2 diretion) {
		}

		private void FixedUpdate () {
			if (!fsm.isSteal) {
				SendEvent ("FINISHED");
			}
		}
	}
}
