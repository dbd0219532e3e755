/*
 * Walks the current unit along the path that Idle placed in path. The unit first faces the last
 * point, then moves segment by segment in a DOTween sequence. BeginMove and EndMove events report
 * the AP cost and distance, and other units are told of the move. The next state then follows from
 * pending attacks, talks or creations, and the path is cleared on disable.
 */
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Features;
using Fenratro.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Fenratro.FSM.Battle
{
	public class Move : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
	{
		/// <summary>
		/// Must be filled before this state is enabled; it is cleared on disable.
		/// </summary>
		public List<Vector3> path = new List<Vector3>();

		public Vector3 target;

		protected override void OnEnable()
		{
			base.OnEnable();
			var unit = fsm.Controller.Current;
			// With an empty path the target falls one unit ahead, so facing is unchanged.
			target = path.Count > 0 ? path[path.Count - 1] : unit.Object.transform.position + unit.Object.transform.forward;

			var forward = target - unit.Object.transform.position;
			forward.y = 0;
			unit.Object.transform.forward = forward;

			MoveAlongPath(unit.Object.transform, path);

			var moveDis = path.Magnitude();
			// Rounded up like Idle's cost; a distance of 5 with 2 per AP reports 3.
			var cost = Mathf.CeilToInt(moveDis / unit.MoveRangePerAP);
			unit.OnEvent(BattleEventType.BeginMove, cost, moveDis);
			unit.Owner.GetBaseComponent<BattleAnimationComponent>().Walk = true;
		}

		protected override void OnDisable()
		{
			path.Clear();
			base.OnDisable();
		}

		private void Update()
		{
			// 因為會緊貼地板移動，所以需要一直更新位置讓鏡頭可以跟，不然會有誤差
			fsm.cameraTarget.position = fsm.Controller.Current.Position;
		}

		private void MoveAlongPath(Transform t, List<Vector3> path)
		{
			if (path.Count < 2)
			{
				Fenratro.Logger.LogError("Move length must > 2 !!");
				// An empty sequence still fires OnComplete, so the state moves on even without
				// movement.
				DOTween.Sequence().OnComplete(this.OnMoveFinish);
				return;
			}
			var seq = DOTween.Sequence();

			// 用某個單位長度移動
			for (int i = 0; i < path.Count - 1; i++)
			{
				Vector3 dir = path[i + 1] - path[i];
				dir.y = 0;
				// The third argument grows with each segment's horizontal length times
				// BattleMoveSpeed, and facing is set only when the segment starts.
				Tweener tween = t.DORaycastMove(path[i + 1], fsm.Controller.GroundMask, dir.magnitude * GameConfig.BattleMoveSpeed)
					.SetEase(Ease.Linear)
					.OnStart(() =>
					{
						if (dir.magnitude > 0.01f)
						{
							dir.y = 0;
							t.forward = dir.normalized;
						}
					});
				seq.Append(tween);
			}
			seq.OnComplete(this.OnMoveFinish);
			seq.Play();
		}

		private void OnMoveFinish()
		{
			// 因為Move函式中會sendevent，但如果狀態改變，則狀態為disable fsm會為null
			var unit = fsm.Controller.Current;
			unit.Owner.GetComponent<BattleAnimationComponent>().Walk = false;

			var moveDis = path.Magnitude();
			var cost = Mathf.CeilToInt(moveDis / unit.MoveRangePerAP);
			unit.OnEvent(BattleEventType.EndMove, cost, moveDis);

			if (path.Count > 0)
			{
				// Snaps the unit to the exact end point after the tweened motion.
				unit.Object.transform.position = path.Last();
			}
			fsm.Controller.CheckInArea(unit);
			foreach (var item in fsm.Controller.Unit)
			{
				if (item == unit) continue;
				item.OnEvent(BattleEventType.OtherEndMove, unit);
				if (item.IsInCounterAttackRange(unit))
				{
					// Each other unit hears OtherEndMove, and counter-attack range entry is
					// reported only to units whose range holds the mover.
					item.OnEvent(BattleEventType.EnterCounterAttackRange, unit);
				}
			}

			SendEvent(GetNextState());
		}

		private void OnDrawGizmos()
		{
			Gizmos.DrawWireSphere(target, 0.1f);
			if (path.Count >= 2)
			{
				Gizmos.color = Color.yellow;
				for (int i = 1; i < path.Count; i++)
				{
					Gizmos.DrawLine(path[i - 1], path[i]);
				}
			}
		}

		/// <summary>
		/// Priority order is ATTACK, then TALK, then CREATE, then FINISHED.
		/// </summary>
		public string GetNextState()
		{
			if (fsm.Controller.HasUnprocessAttack)
			{
				return "ATTACK";
			}

			if (fsm.HasTalk)
			{
				return "TALK";
			}

			if (fsm.HasCreateInfo)
			{
				return "CREATE";
			}

			return "FINISHED";
		}
	}
}
