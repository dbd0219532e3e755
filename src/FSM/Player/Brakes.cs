using UnityEngine;
using Fenratro.Controller;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// Stopping from a run (BRAKES): plays the run-stop animation and slows the body down at
	/// stopRate until it stands (FINISHED). A stick pushed again resumes the run (MOVE); losing the
	/// ground swims or falls.
	/// </summary>
	public class Brakes : PlayerState {
		[DisplayName ("停止時的加速度")]
		public float stopRate = 10f;

		protected override void OnEnable () {
			base.OnEnable ();
			fsm.collider.material = fsm.moveFriction;
			fsm.animation.RunStop = true;
			velocity = Vector3.ProjectOnPlane (fsm.target.velocity, Vector3.up);
		}

		internal override void OnKeyDown (InputEventArgs e) {
			if (e.Key == Key.Jump) {
				SendEvent ("JUMP");
			}
		}

		internal override void OnMove (Vector2 keyDir) {
			// The same light-stick limit as Move's, so the two do not hand over to each other
			// every frame.
			if (keyDir.magnitude >= 0.25f) {
				SendEvent ("MOVE");
				return;
			}
			if (!fsm.isGrounded) {
				SendEvent (fsm.isWater ? "WATER" : "FALL");
				return;
			}
			velocity = Vector3.MoveTowards (velocity, Vector3.zero, stopRate * Time.deltaTime);
			if (velocity == Vector3.zero) {
				SendEvent ("FINISHED");
			}
		}
	}
}
