/*
 * Handles the standing player. Entering applies idle friction and may start a coroutine that plays
 * a random idle clip after a random wait. FixedUpdate raises WATER, FALL or MOVE from ground and
 * water checks. Input raises MOVE or JUMP, saves, or opens a UI form.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Controller;
using Fenratro.UI;

namespace Fenratro.FSM.Player {
	public class Idle : PlayerState {
		[SerializeField]
		float minPeriodTime = 30f;
		[SerializeField]
		float maxPeriodTime = 60f;

		[SerializeField]
		bool useRandomIdleAnimation = false;
		[SerializeField]
		AnimationClip[] idleAnimationClip;

		Coroutine coroutine;

		protected override void OnEnable () {
			base.OnEnable ();
			fsm.collider.material = fsm?.idleFriction;
			fsm.animation?.StopCustom ();
			// The coroutine starts only when none is running, random idle is on and a clip array
			// is set.
			if (coroutine == null) {
				if (useRandomIdleAnimation && idleAnimationClip != null) {
					coroutine = StartCoroutine (RandomAnimation ());
					return;
				}
			}
		}

		protected override void OnDisable () {
			base.OnDisable ();
			// Only a coroutine that was started is stopped.
			if (coroutine != null) StopCoroutine (coroutine);
			coroutine = null;
		}

		private void FixedUpdate () {
			// Counts as coast when nothing is below, or when the water hit lies above the first
			// ground hit.
			bool isCoast () {
				if (fsm.groundHitCount <= 0) {
					return true;
				}
				return fsm.waterHit.point.y > fsm.FirstHit.point.y;
			}
			// WATER takes priority over FALL, but auto-run can still raise MOVE in the same step.
			if (fsm.isWater && isCoast ()) {
				SendEvent ("WATER");
			} else if (!fsm.isGrounded || fsm.isSlope) {
				SendEvent ("FALL");
			}

			if (fsm.isAutoRun) {
				SendEvent ("MOVE");
			}

			// Eases Turn toward zero along the shortest arc: rotateSpeed 10 and a 0.02 step closes
			// 20% of the gap.
			fsm.animation.Turn = Mathf.LerpAngle (fsm.animation.Turn, 0, Time.fixedDeltaTime * fsm.rotateSpeed);
		}

		IEnumerator RandomAnimation () {
			while (enabled) {
				yield return new WaitForSeconds (Random.Range (minPeriodTime, maxPeriodTime));
				// Checked again after the wait, because the state may have been left meanwhile.
				if (!enabled) {
					break;
				}

				if (useRandomIdleAnimation) {
					var playerAnim = Game.EntityManager.GetPlayerEntity ()?.GetComponent<Features.PlayerAnimationComponent> ();
					var index = Random.Range (0, idleAnimationClip.Length);
					playerAnim["RandomIdle"] = idleAnimationClip[index];
					playerAnim.RandomIdle = true;
				}
			}
		}

		internal override void OnMove (Vector2 diretion) {
			if (diretion.magnitude > 0.1f) {
				SendEvent ("MOVE");
			}
		}

		internal override void OnKeyDown (InputEventArgs e) {
			if (e.Key == Key.Jump) {
				SendEvent ("JUMP");
				return;
			}

			if (e.Key == Key.LB) {
				Game.UI.Get<UITargetEntity> ();
				return;
			}

			if (e.Key == Key.RB) {
				Game.UI.Get<UITargetEntity> ();
				return;
			}

			if (e.Key == Key.SaveGame) {
				Game.AutoSave (SaveType.Fast, true, true);
				return;
			}

			// -1 means no form. Paired keys share a tab, e.g. Map and DpadLeft both open tab 3.
			int uiMainFormIndex = -1;
			switch (e.Key) {
				case Key.Main:
				case Key.Team:
					uiMainFormIndex = 0;
					break;
				case Key.Skill:
				case Key.DpadUp:
					uiMainFormIndex = 1;
					break;
				case Key.Talent:
				case Key.DpadDown:
					uiMainFormIndex = 2;
					break;
				case Key.Map:
				case Key.DpadLeft:
					uiMainFormIndex = 3;
					break;
				case Key.Alchemy:
				case Key.DpadRight:
					uiMainFormIndex = 4;
					break;
				case Key.Achievement:
					uiMainFormIndex = 5;
					break;
				default:
					break;
			}
			if (uiMainFormIndex > -1) {
                Game.UI.Open<UIMain> ().OpenUIForm (uiMainFormIndex);
				Game.UnloadInternal ();
			}
		}
	}
}
