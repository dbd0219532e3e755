/*
 * Runs a boost meter as four statuses, each bound to an update delegate that FixedUpdate calls.
 * Thrust while Move is active switches to consume: it drains currentTime, shows the bar, turns on
 * motion blur and can add the water layer to groundMask. Stopping or running empty undoes these
 * and switches to recovery. Recovery refills the meter, can resume consuming once above one
 * second, and returns to idle when full.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Fenratro.Utility;

namespace Fenratro.FSM.Player {
	[RequireComponent (typeof (PlayerStateMachine))]
	public class Thrust : MonoBehaviour {
		public enum Status {
			Idle,
			Consume,
			Recovery,
			BurnOut,
		}

		[SerializeField]
		float maxTime = 10f;
		[SerializeField]
		float currentTime = 10f;
		[SerializeField]
		float consumeRate = 1f;
		[SerializeField]
		float recoveryAfterTime = 1f;
		[SerializeField]
		float recoveryRate = 0.5f;

		[SerializeField]
		internal Status status;
		[SerializeField]
		internal bool changeGroundLayer = false;
		[SerializeField]
		MotionBlur motionBlur;
		System.Action stateUpdate;
		PlayerStateMachine fsm;
		
		Fenratro.UI.UIThrustBar uiThrustBar;

		void Awake () {
			var postVolume = Game.CameraController.Camera.GetComponent<PostProcessVolume> ();
			if (postVolume) {
				// The blur is read from the shared profile, so toggling it affects every volume
				// using that profile.
				if (postVolume.sharedProfile.TryGetSettings<MotionBlur> (out motionBlur)) {
					motionBlur.active = false;
				}
			} else {
				Logger.LogError ("PostProcessVolume is null !!");
			}
			fsm = GetComponent<PlayerStateMachine> ();
			uiThrustBar = Game.UI.Open<Fenratro.UI.UIThrustBar> ();
			if (uiThrustBar) {
				uiThrustBar.Hide ();
			}
			// Must run before the first FixedUpdate, which calls stateUpdate without a null check.
			OnStateChange (Status.Idle);
		}

		void Start () {
			// Replaces the serialized consumeRate with the game-wide configured value.
			consumeRate = GameConfig.PlayerThrustConsumeRate;
		}

		void OnDisable () {
			if (uiThrustBar) {
				uiThrustBar.Hide ();
			}
			if (motionBlur) {
				motionBlur.active = false;
			}
		}

		void OnEnable () {
			if (uiThrustBar == null || uiThrustBar.IsDestroyed ()) {
				uiThrustBar = Game.UI.Open<Fenratro.UI.UIThrustBar> ();
				uiThrustBar.Hide ();
			}
			// Restores blur when re-enabled in the middle of a boost.
			if (motionBlur && status == Status.Consume) {
				motionBlur.active = true;
			}
		}

		void FixedUpdate () {
			stateUpdate ();
		}

		void OnStateChange (Status status) {
			this.status = status;
			switch (status) {
				case Status.Idle:
					stateUpdate = OnIdleUpdate;
					break;
				case Status.Consume:
					stateUpdate = OnConsumeUpdate;
					break;
				case Status.Recovery:
					stateUpdate = OnRecoveryUpdate;
					break;
				case Status.BurnOut:
					stateUpdate = OnBurnOutUpdate;
					break;
				default:
					break;
			}
		}

		void OnIdleUpdate () {
			if (fsm.enabledState is Move && fsm.isThrust) {
				uiThrustBar.Show ();
				if (changeGroundLayer) {
					fsm.groundMask |= fsm.waterLayer;
				}
				if (motionBlur) {
					motionBlur.active = true;
				}
				OnStateChange (Status.Consume);
			}
		}

		void OnConsumeUpdate () {
			if (fsm.enabledState is Move && fsm.isThrust) {
				// With rate 1 and a 0.02 step a full 10 lasts 500 steps, or 10 seconds.
				currentTime -= consumeRate * Time.fixedDeltaTime;
				if (currentTime <= 0) {
					currentTime = 0;
					fsm.groundMask &= ~fsm.waterLayer;
					uiThrustBar.Hide ();
					if (motionBlur) {
						motionBlur.active = false;
					}
					OnStateChange (Status.Recovery);
				}
			} else {
				fsm.groundMask &= ~fsm.waterLayer;
				uiThrustBar.Hide ();
				if (motionBlur) {
					motionBlur.active = false;
				}
				OnStateChange (Status.Recovery);
			}
			uiThrustBar.UpdateValue (currentTime / maxTime);
		}

		void OnRecoveryUpdate () {
			// The refill runs first and may switch to Idle. The one-second threshold stops an
			// empty meter from restarting at once.
			OnBurnOutUpdate ();
			if (fsm.enabledState is Move && fsm.isThrust) {
				if (currentTime > 1f) {
					uiThrustBar.Show ();
					if (changeGroundLayer) {
						fsm.groundMask |= fsm.waterLayer;
					}
					if (motionBlur) {
						motionBlur.active = true;
					}
					OnStateChange (Status.Consume);
				}
			}
		}

		void OnBurnOutUpdate () {
			// At the default 0.5 per second an empty meter of 10 needs 20 seconds.
			currentTime += recoveryRate * Time.fixedDeltaTime;
			if (currentTime >= maxTime) {
				currentTime = maxTime;
				OnStateChange (Status.Idle);
			}
			uiThrustBar.UpdateValue (currentTime / maxTime);
		}

		public void SetMaxTime (float time) {
			// Refills to full and sets the rate so a full refill always takes 10 seconds, e.g. 20
			// gives a rate of 2.
			currentTime = maxTime = time;
			recoveryRate = maxTime / 10f;
		}
	}
}
