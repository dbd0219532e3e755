using UnityEngine;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// The player is walked by a scheduler instead of by input: input neither moves nor turns the
	/// body, and no nearest entity is sought meanwhile.
	/// </summary>
	public class SchedulerMove : PlayerState {
		protected override void OnEnable () {
			base.OnEnable ();
			velocity = Vector3.zero;
		}

		internal override void OnMove (Vector2 diretion) {
		}
	}
}
