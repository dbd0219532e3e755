using UnityEngine;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// The parked state: the machine starts here and Pause sends it here (EMPTY). Input neither
	/// moves nor turns the player; only EMPTY_FINISHED (Resume) leaves, so a late FINISHED from a
	/// state left meanwhile is ignored.
	/// </summary>
	public class EmptyState : PlayerState {
		protected override void OnEnable () {
			base.OnEnable ();
			velocity = Vector3.zero;
		}

		internal override void OnMove (Vector2 diretion) {
		}
	}
}
