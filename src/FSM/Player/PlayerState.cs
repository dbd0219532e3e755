/*
 * Base for player states. It holds the velocity a state wants and provides empty input hooks for
 * states to override. The default OnMove sets velocity from the input times currentMoveSpeed and
 * turns toward it.
 */
using Fenratro.Features;
using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.FSM.Player {
	public abstract class PlayerState : GameState<PlayerStateMachine> {
		internal Vector3 velocity;

		internal virtual float AirHeight {
			get {
				// Gives 10 with no ground hits, otherwise the vertical gap to the closest hit,
				// e.g. y 5 above a hit at y 2 gives 3.
				return fsm.groundHitCount == 0 ?
					10f :
					Vector3.Project (fsm.target.position - fsm.ClosetHit.point, Vector3.up).magnitude;
			}
		}

		internal virtual void OnMouseControl (bool isControl) {

		}

		internal virtual void OnMove (Vector2 diretion) {
			var velocity = fsm.GetForwardVector (diretion);
			this.velocity = velocity * fsm.currentMoveSpeed;
			if (velocity != Vector3.zero) {
				fsm.Rotate (velocity);
			}
		}

		internal virtual void OnRightStickMove (Vector2 direction) {

		}

		internal virtual void OnKeyUp (InputEventArgs e) {

		}

		internal virtual void OnKeyDown (InputEventArgs e) {

		}

		internal virtual void OnKeyHeld (InputEventArgs e) {

		}
	}
}
