/*
 * Handles the player while airborne. Entering switches the animator to falling, applies the fall
 * friction material, copies the body's velocity and resets a fall timer. Input steers the shared
 * velocity: downhill on slopes, otherwise by small horizontal pushes. FixedUpdate raises WATER or
 * FINISHED and advances the timer that gates a mid-air jump. Leaving sets jump-stop and holds the
 * body kinematic for 0.01 seconds.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Fenratro.UI;
using Fenratro.Features;
using Fenratro.Controller;

namespace Fenratro.FSM.Player {
	public class Fall : PlayerState {
		[SerializeField]
		private float fallMoveForce = 3f;
		[SerializeField]
		private float hurtHeight = 10f;

		[SerializeField]
		float fallingTimeout;
		float startFallHeight;
		float endFallHeigjt;

		Vector3 originalVelocity;

		Vector3 vv;

		protected override void OnEnable () {
			base.OnEnable ();
			fsm.animation.Fall = true;
			fsm.animation.Animator.ResetTrigger (PlayerAnimationComponent.Params.JumpStop);
			fsm.collider.material = fsm.fallFriction;
			velocity = fsm.target.velocity;
			originalVelocity = fsm.target.velocity;
			startFallHeight = Game.PlayerFSM.Player.transform.position.y;
			fallingTimeout = 0;
		}

		protected override void OnDisable () {
			base.OnDisable ();
			fsm.animation.JumpStop = true;
			fsm.animation.Animator.ResetTrigger (PlayerAnimationComponent.Params.Jump);
			fsm.animation.Animator.ResetTrigger (PlayerAnimationComponent.Params.Fall);
			fsm.target.isKinematic = true;
			Game.Updater.Delay (() => {
				fsm.target.isKinematic = false;
			}, 0.01f);
		}

		internal override void OnMove (Vector2 direction) {
			var velocity = fsm.GetForwardVector (direction);

			if (fsm.groundHitCount > 0) {
				// With ground contact the input is bent by the surface normal, e.g. normal (0,1,0)
				// plus forward (1,0,0) normalizes to (0.707,0.707,0).
				velocity = fsm.FirstHit.normal + velocity.normalized;
				velocity = velocity.normalized;
			}
			
			vv = velocity;

			if (fsm.isSlope) {
				velocity = fsm.FirstHit.normal;
				velocity.y = 0;
				// Normal (0.5,0.866,0) flattens to (0.5,0,0) and projects to about
				// (0.375,-0.217,0), a downhill vector.
				velocity = Vector3.ProjectOnPlane (velocity, fsm.FirstHit.normal);
				this.velocity = velocity;//走下斜坡就不能反向加速
			} else {
				var vector = new Vector3 (velocity.x, 0, velocity.z);
				// With force 3 and a 0.02 step each call adds 0.06 horizontally.
				this.velocity += Time.fixedDeltaTime * vector.normalized * fallMoveForce;
			}
		}

		internal override void OnKeyDown (InputEventArgs e) {
			if (e.Key == Controller.Key.Jump) {
				// The timer counts seconds since entering, so a jump needs more than three seconds
				// of falling.
				if (fallingTimeout > 3f) {
					SendEvent ("JUMP");
				}
			}
		}

		private void FixedUpdate () {
			if (fsm.CheckSwim () && fsm.CheckWater() && !fsm.isGrounded) {
				SendEvent ("WATER");
			}

			// WATER requires being off the ground and FINISHED requires ground, so at most one
			// fires per step.
			if (fsm.isGrounded && !fsm.isSlope) {
				SendEvent ("FINISHED");
			}

			fallingTimeout += Time.fixedDeltaTime;
		}

		private void OnDrawGizmos () {
			if (!enabled) {
				return;
			}

			Gizmos.DrawLine (fsm.target.position, fsm.target.position + velocity);
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine (fsm.target.position, fsm.target.position + vv);
		}
	}
}
