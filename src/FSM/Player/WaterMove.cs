using UnityEngine;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// Swimming (WATER): the swim animation plays and the body is held at the water surface, the
	/// feet groundThreshold below it so that the water is still found under the body. Ground
	/// within swimWaterDepth under the feet walks out (FINISHED); leaving the water falls (FALL).
	/// </summary>
	public class WaterMove : PlayerState {
		protected override void OnEnable () {
			base.OnEnable ();
			fsm.collider.material = fsm.moveFriction;
			fsm.animation.Swim = true;
			velocity = Vector3.zero;
		}

		protected override void OnDisable () {
			base.OnDisable ();
			fsm.animation.Swim = false;
		}

		private void FixedUpdate () {
			if (!fsm.CheckSwim ()) {
				SendEvent ("FINISHED");
				return;
			}
			if (!fsm.isWater) {
				SendEvent ("FALL");
				return;
			}

			var position = fsm.target.position;
			position.y = fsm.waterHit.point.y - fsm.groundThreshold;
			fsm.target.position = position;
			var bodyVelocity = fsm.target.velocity;
			bodyVelocity.y = 0f;
			fsm.target.velocity = bodyVelocity;
		}
	}
}
