using Artemis;
using Fenratro.Data;
using Fenratro.Features;
using UnityEngine;

namespace Fenratro.FSM.Player {
	/// <summary>
	/// Stealing from the nearest entity (STEAL): the player stops, faces it and holds the steal
	/// pose while PlayerStateMachine.isSteal stays set; the next key pressed or released clears it
	/// and FINISHED returns to Idle. Then the steal is resolved: an NPC that was robbed today
	/// (f_TodayDontSteal) is on guard and the thief fails; any other is robbed, marked f_Stolen,
	/// and the player's Moral falls by 1, as a steal box lowers it. Either way the NPC is not to be
	/// robbed again today, and its behaviour graph hears StealSuccess or StealFail.
	/// </summary>
	public class Steal : PlayerState {
		private const string StolenFlag = "f_Stolen";
		private const string TodayDontStealFlag = "f_TodayDontSteal";

		private Entity target;

		protected override void OnEnable () {
			base.OnEnable ();
			velocity = Vector3.zero;
			target = fsm.NearestEntity;
			fsm.FaceTo (target);
			fsm.animation.Steal = true;
		}

		protected override void OnDisable () {
			base.OnDisable ();
			fsm.animation.Steal = false;
		}

		internal override void OnMove (Vector2 diretion) {
		}

		private void FixedUpdate () {
			if (!fsm.isSteal) {
				SendEvent ("FINISHED");
				Resolve ();
			}
		}

		private void Resolve () {
			var npc = target?.GetComponent<NpcObjectComponent> ()?.Npc;
			var interactive = target?.GetComponent<InteractiveComponent> ();
			target = null;
			if (npc == null || interactive == null) {
				return;
			}
			bool success = !npc.Flag.TryGetValue (TodayDontStealFlag, out var today) || today == 0;
			npc.Flag[TodayDontStealFlag] = 1;
			if (success) {
				npc.Flag[StolenFlag] = 1;
				Game.PlayData.Player.AddProperty (CharacterProperty.Moral, -1);
			}
			Logger.Log ((success ? "偷竊成功 " : "偷竊失敗 ") + npc.Id);
			interactive.OnSteal (success);
		}
	}
}
