using UnityEngine;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// The ripples around the player's body: the ripple object is shown while the player is in
	/// water without ground under the feet. PlayerStateMachine sets isGround each physics step.
	/// </summary>
	public class WaterRipple : MonoBehaviour {
		internal bool isGround;

		[SerializeField]
		GameObject ripple;

		private void Update () {
			if (!ripple) {
				return;
			}
			var fsm = Game.PlayerFSM;
			bool show = !isGround && fsm != null && fsm.isWater;
			if (ripple.activeSelf != show) {
				ripple.SetActive (show);
			}
		}
	}
}
