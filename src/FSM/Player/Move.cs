/*
 * Handles the walking player. Entering applies move friction. Each input call chooses braking,
 * finishing, falling or water, or moving along the input at currentMoveSpeed. On flat ground it
 * blocks movement when every contact is too steep, and turns ground IK off while thrust is
 * consuming.
 */
using UnityEngine;
using UnityEngine.AI;
using Fenratro.Features;
using Fenratro.Controller;

namespace Fenratro.FSM.Player {
	public class Move : PlayerState {
		[DisplayName ("一段跑最大速度")]
		public float forward1stSpeedMax = 2.5f;
		[DisplayName ("二段跑最大速度")]
		public float forward2ndSpeedMax = 5f;
		[DisplayName ("實際移動速度倍數")]
		public float forwardRate = 2.6f;

		[DisplayName ("起步時的加速度")]
		public float startRate = 5f;
		[DisplayName ("停止時的加速度")]
		public float stopRate = 10f;

		[DisplayName ("旋轉速度")]
		public float rotateSpeed = 20f;

		[DisplayName ("階梯高度")]
		public float stepHeight = 0.5f;
		[DisplayName ("偵測階梯")]
		public float maxDistance = 1f;

		float forwardSpeed;

		bool isAddSpeed;
		bool isAutoRun;

		Vector3 playerNewForward;
		Vector3 moveVector;
		bool playingRunStop;

		NpcMoveComponent comp;

		protected override void OnEnable () {
			base.OnEnable ();
			fsm.collider.material = fsm.moveFriction;
			playingRunStop = false;
		}

		internal override void OnKeyDown (InputEventArgs e) {
			if (e.Key == Key.Jump) {
				SendEvent ("JUMP");
			}
		}

        RaycastHit hit;

        internal override void OnMove (Vector2 keyDir) {
            // Brakes only when the stick is under 0.25 while currentMoveSpeed exceeds brakesSpeed
            // and the real body speed exceeds 2. A small non-zero stick that fails this keeps
            // moving.
            if (keyDir.magnitude < 0.25f && fsm.currentMoveSpeed > fsm.brakesSpeed) {
                if (fsm.target.velocity.magnitude > 2f) {
                    this.SendEvent("BRAKES");
                    return;
                }
            }
            if (keyDir == Vector2.zero) {
                this.SendEvent("FINISHED");
                return;
            }

            var moveVector = fsm.GetForwardVector(keyDir);
            this.velocity = moveVector * fsm.currentMoveSpeed;
            if (fsm.isGrounded && !fsm.isSlope) {
                int unslope = 0;
                // Counts contacts at or beyond slopeDegreeLimit. With a limit of 40 and contacts
                // at 45, 45 and 10 degrees, two of three are steep, so the velocity is kept. All
                // steep zeroes it.
                for(int i = 0; i < fsm.groundHitCount; i++) {
                    if (Vector3.Angle(Vector3.up, fsm.groundHit[i].normal) >= fsm.slopeDegreeLimit) {
                        unslope++;
                    }
                }
				var ray = new Ray(fsm.target.position, Vector3.down);
                if (unslope == fsm.groundHitCount) {
					velocity = Vector3.zero;
                } else {
					var closetHit = fsm.ClosetHit;
					if (closetHit.point != Vector3.zero) {
						var position = closetHit.point;
						var center = fsm.target.position;
					}
				}
				if (fsm.thrust.status == Thrust.Status.Consume) {
					fsm.groundIK.weight = 0;
				} else {
					fsm.groundIK.weight = 1;
				}
			} else {
                // Leaving the ground skips the rotation below.
                this.SendEvent(fsm.isWater ? "WATER" : "FALL");
                return;
			}
            fsm.Rotate(moveVector);
            fsm.target.transform.forward = moveVector;
        }

		/// <summary>
		/// Shows the forward sweep, drawn as a sphere of collider radius at each end, with each hit
		/// point and normal, and a downward line twice groundThreshold long.
		/// </summary>
		private void OnDrawGizmos () {
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere (fsm.forwardRay.origin, fsm.collider.radius);
			Gizmos.DrawWireSphere (fsm.forwardRay.origin + fsm.forwardRay.direction * fsm.forwardRaycastDistance, fsm.collider.radius);

			for (int i = 0; i < fsm.forwardHitCount; i++) {
				Gizmos.DrawSphere (fsm.forwardHit[i].point, 0.1f);
				Gizmos.DrawLine (fsm.forwardHit[i].point, fsm.forwardHit[i].point + fsm.forwardHit[i].normal);
			}

			Gizmos.DrawLine (fsm.target.position, fsm.target.position + Vector3.down * fsm.groundThreshold * 2);

			Gizmos.DrawSphere (hit.point, 0.1f);
		}
	}
}
