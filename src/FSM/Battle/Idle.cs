/*
 * Runs the battle state that waits for the current unit's next action. On enable it centres the
 * camera and stops if the battle is lost. It ends the turn when the unit has no AP or no HP, and
 * otherwise rebuilds the NavMesh around the unit. From there an AI unit's decision is run, or the
 * UI is opened for the player. While the player hovers, a NavMesh path to the cursor is clamped to
 * the unit's move range, its AP cost is previewed and units near its end are focused. A click
 * computes the path, takes AP unless locked, fills the Move state's path and sends MOVE.
 */
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.FSM.Battle
{
	public class Idle : MouseInteractiveState
	{
		/// <summary>
		/// Corner buffer shared by the hover preview and the click move, so each use clears it
		/// before refilling.
		/// </summary>
		private List<Vector3> clampedPath = new List<Vector3>(20);
		/// <summary>
		/// Last AP cost sent to the UI; a new preview is sent only when the cost changes, and the
		/// value resets to zero when the ray is lost.
		/// </summary>
		private int movingCost;

		[SerializeField]
		private float highlightDistanceFactor = 1.5f;	// 範圍框框超出移動範圍多少
		/// <summary>
		/// Scales the unit radius to give the selector's MaxRadius and, doubled, the hover sample
		/// range; for example radius 0.5 gives 0.75 and 1.5.
		/// </summary>
		[SerializeField]
		private float sleepTime = 0.5f;
		/// <summary>
		/// Reused by every CalculatePath call in this state; it is created in Awake.
		/// </summary>
		private NavMeshPath path;
		private Vector3[] line;
		[SerializeField]
		private int areaMask = 1;

		[SerializeField]
		private GameObject projector = null;
		[SerializeField]
		private LineRenderer lineRenderer = null;

		#region UnitSelector
		private CircleSelector selector;
		/// <summary>
		/// Fixed buffer of ten slots that the selector fills; only the first count entries are
		/// valid.
		/// </summary>
		private BattleUnit[] result = new BattleUnit[10];
		/// <summary>
		/// First unit near the hovered path end, shown by the cancel key on release; it is null
		/// when none is found.
		/// </summary>
		private BattleUnit selectUnit;
		#endregion

		private void Awake()
		{
			path = new NavMeshPath();
		}

		/// <summary>
		/// Changes the line only when its shown state differs, and AI turns always hide it.
		/// </summary>
		private void SetLineActive(bool active)
		{
			if (fsm.line?.gameObject.activeSelf != active)
			{
				active = fsm.IsAI ? false : active;
				fsm.line?.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Re-sends the cached cost so the preview matches the line when the indicator returns.
		/// </summary>
		protected override void IndicatortActive(bool active)
		{
			base.IndicatortActive(active);
			if (active)
			{
				fsm.ui.OnPreviewUsePoint(movingCost);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			BattleUnit current = fsm.Controller.Current;
			fsm.CameraPos(current.Position);

			if (fsm.Controller.CheckLose()) return;

			fsm.ui.AddSkillDeslectEvent();

			SetLineActive(true);
			fsm.line.SetDestinationSize(fsm.CurrentUnit.Radius * 2);

			// These checks run before the NavMesh build, so a unit that cannot act ends its turn
			// at once.
			if (current.AP == 0 || current.HP <= 0)
			{
				SendEvent("FINISHED");
				return;
			}

			GetComponent<BattleNavMeshUpdater>().Build(fsm.Controller.Unit, current);

			selector = new CircleSelector()
			{
				MaxRadius = fsm.Controller.Current.Radius * highlightDistanceFactor
			};

			if (fsm.IsAI)
			{
				RunAI2(current);
				return;
			}

			fsm.ui.OptionInteractable(true);
			fsm.ui.Enter(this);
		}

		/// <summary>
		/// Waits 0.1 s and returns to the main thread, then checks AP again, since it may have
		/// changed during the wait. The AI is taken from the shared fsm.AI or from the unit itself,
		/// depending on isUseOldAI.
		/// </summary>
		async void RunAI2(BattleUnit current)
		{
			await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.1));
			await UniRx.Async.UniTask.SwitchToMainThread();
			if (current.AP == 0)
			{
				SendEvent("FINISHED");
				return;
			}

			var ai = fsm.Controller.isUseOldAI ? fsm.AI : fsm.Controller.Current.AI;
			var decision = ai.Evaluate();
			Logger.Log($"{Time.frameCount} : {current} AI 決策為 {decision}");
			switch (decision)
			{
				case Decision.Attack:
					fsm.PrepareUseSkill(ai.DecisionSkill);
					break;
				case Decision.Move:
					OnAction(ai.DecisionPosition);
					break;
				case Decision.UseItem:
					SendEvent("AI_USE_ITEM");
					break;
				case Decision.Rest:
					SendEvent("FINISHED");
					break;
				// Any other decision sends no event, so the state stays in Idle.
				default:
					break;
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			SetLineActive(false);
			fsm.ui.RemoveSkillDeslectEvent();

			fsm.ui.OptionInteractable(false);
			fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());

		}

		protected override void Update()
		{
			// AI turns skip base mouse handling, so the cursor does not drive the preview.
			if (fsm.IsAI)
			{
				return;
			}
			base.Update();
		}

		protected override void OnRaycastChange(Vector3 point)
		{
			base.OnRaycastChange(point);
			BattleUnit current = fsm.Controller.Current;
			if (current.AP <= 0)
			{
				SetLineActive(false);
				return;
			}
			SetLineActive(true);

			float range = fsm.Controller.Current.Radius * highlightDistanceFactor * 2;
			if (NavMesh.SamplePosition(point, out NavMeshHit hit, range, 1)
				&& NavMesh.CalculatePath(current.Position, hit.position, 1, path))
			{
				clampedPath.Clear();
				clampedPath.AddRange(path.corners);
				// A path of 7 units with a MaxMoveRange of 5 is trimmed to 5 units of horizontal
				// length.
				if (clampedPath.HorizontalMagnitude() > current.MaxMoveRange)
				{
					clampedPath.ClampMagnitudeHorizontal(current.MaxMoveRange);
				}
				fsm.line.line = line = clampedPath.ToArray();
			}
			else
			{
				SetLineActive(false);
			}

			// All highlights are cleared first, so only units near the new path end stay focused.
			fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());

			var count = selector.Collect(clampedPath.Last(), clampedPath.Last(), fsm.Controller.Unit, result);

			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					result[i].OnFocus();
				}
				selectUnit = result[0];
			}
			else
			{
				selectUnit = null;
			}

			// The cost is the horizontal length divided by range per AP, rounded up; for example 5
			// / 2 gives 3.
			var cost = Mathf.CeilToInt(clampedPath.HorizontalMagnitude() / current.MoveRangePerAP);
			if (cost != movingCost)
			{
				movingCost = cost;
				fsm.ui.OnPreviewUsePoint(cost);
			}

			UpdateUnitDistance(point, cost);
		}

		protected override void OnRaycastHit()
		{
			SetLineActive(true);
		}

		protected override void OnRaycastLost()
		{
			SetLineActive(false);

			movingCost = 0;
			fsm.ui.OnCancelPreview();
			fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
		}

		protected override void OnAction(RaycastHit hit)
		{
			// AI moves call OnAction(Vector3) directly, so clicks during AI turns do nothing.
			if (fsm.IsAI)
			{
				return;
			}
			OnAction(hit.point);
		}

		/// <summary>
		/// Tries a sample within twice the radius plus 0.1, needing a complete path longer than
		/// 0.1. It then falls back to a sample within the battlefield radius, where any found path
		/// is accepted. Failures end the turn only for non-player units, so a player can click
		/// again.
		/// </summary>
		protected void OnAction(Vector3 position)
		{
			BattleUnit current = fsm.Controller.Current;
			float ap = current.AP;
			if (ap <= 0)
			{
				return;
			}
			Debug.DrawLine(position, position + Vector3.up * 2, Color.red, duration: 5);
			// 點擊到NavMesh上才能移動
			float range = current.Radius * 2 + 0.1f;
			if (NavMesh.SamplePosition(position, out NavMeshHit hit, range, 1))
			{
				if (NavMesh.CalculatePath(current.Position, hit.position, 1, path)
					&& path.status == NavMeshPathStatus.PathComplete
					&& path.corners.HorizontalMagnitude() > 0.1f)
				{
					Move(path.corners);
				}
				else
				{
					Logger.Log(current + "找不到路徑");
					if (fsm.CurrentUnit.UnitParty != Party.Player)
					{
						SendEvent("FINISHED");
					}
				}
			}
			else if (NavMesh.SamplePosition(position, out NavMeshHit hit2, fsm.Controller.Config.Radius, 1))
			{
				if (NavMesh.CalculatePath(current.Position, hit2.position, 1, path))
				{
					Move(path.corners);
				}
				else
				{
					Logger.Log(current + "找不到路徑");
					if (fsm.CurrentUnit.UnitParty != Party.Player)
					{
						SendEvent("FINISHED");
					}
				}
			}
			else
			{
				Logger.Log(current + "找不到路徑");
				if (fsm.CurrentUnit.UnitParty != Party.Player)
				{
					SendEvent("FINISHED");
				}
			}

			// An over-range path is clamped (when it has two or more corners) and costs all
			// remaining AP; a shorter path costs its length divided by range per AP, rounded up.
			void Move(Vector3[] corners)
			{
				clampedPath.Clear();
				clampedPath.AddRange(corners);
				int cost = 0;

				if (clampedPath.HorizontalMagnitude() > current.MaxMoveRange)
				{
					if (clampedPath.Count >= 2)
					{
						clampedPath.ClampMagnitudeHorizontal(current.MaxMoveRange);
					}
					cost = current.AP;
				}
				else
				{
					cost = Mathf.CeilToInt(clampedPath.HorizontalMagnitude() / current.MoveRangePerAP);
				}

				if (current.AP < cost)
				{
					fsm.Controller.Print(current, "MsgAPNotEnough");
				}

				// A single corner means no movement, so the turn finishes instead.
				if (clampedPath.Count <= 1)
				{
					SendEvent("FINISHED");
					return;
				}

				fsm.line.line = clampedPath.ToArray();

				if (!fsm.Controller.isLockAP)
				{
					current.AP -= cost;
				}

				// The Move state reads this path in its OnEnable, so it must be filled before MOVE
				// is sent.
				var move = GetComponent<Move>();
				move.path.AddRange(clampedPath);
				SendEvent("MOVE");
			}
		}

		/// <summary>
		/// Inventory and skill keys open UI panels, and rest and wait end the turn through the fsm.
		/// </summary>
		public override void OnKeyDown(InputEventArgs e)
		{
			base.OnKeyDown(e);
			switch (e.Key)
			{
				case Controller.Key.OpenInventory:
				case Controller.Key.DpadUp:
					fsm.ui.OnItemUse();
					break;
				case Controller.Key.OpenLearnedSkill:
				case Controller.Key.DpadDown:
					fsm.ui.OnSkillClick();
					break;
				case Controller.Key.Main:
				case Controller.Key.BattleRest:
					fsm.Rest();
					break;
				case Controller.Key.BattleWaiting:
					fsm.Waiting();
					break;
				case Controller.Key.DpadLeft:
					fsm.ui.EnterTalent();
					break;
				case Controller.Key.ScreenShot:
				case Controller.Key.DpadRight:
					break;
				default:
					break;
			}
		}

		public override void OnKeyUp(InputEventArgs e)
		{
			base.OnKeyUp(e);
			switch (e.Key)
			{
				case Controller.Key.Cancel:
				case Controller.Key.MouseRight:
					// Shows details of the unit found near the hovered path end, if any.
					if (selectUnit != null)
					{
						fsm.ui.SetUnitInfo(selectUnit);
					}
					break;
				default:
					break;
			}
		}
	}
}
