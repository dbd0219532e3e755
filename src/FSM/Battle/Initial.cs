/*
 * Sets up a battle once. It hides visible world objects, builds the unit list and drops enemies
 * that cannot reach the battle centre. It then creates and arranges the units, places the
 * battlefield markers and plays the party's appear animations before sending FINISHED. On disable
 * the controller starts, and on destroy the hidden objects are shown again.
 */
using Artemis;
using BehaviourMachine;
using Fenratro.Battle;
using Fenratro.Features;
using Fenratro.Utility;
using Ninject;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UniRx.Async;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.FSM.Battle
{
	public class Initial : BattleStateMachine.BattleState
	{
		[SerializeField]
		private LayerMask mask;
		[SerializeField]
		private GameObject projector;

		/// <summary>
		/// Kept after Start, because PlayAppearAnimation reads party, NpcId and AppearAnimation
		/// from it.
		/// </summary>
		private List<BattleCreateInfo> creationInfo;
		/// <summary>
		/// Objects hidden for the battle and shown again in OnDestroy; event cubes go to their own
		/// set, so they stay visible.
		/// </summary>
		private HashSet<ObjectComponent> displayObjects = new HashSet<ObjectComponent>();
		private HashSet<EventCubeObjectComponent> eventCubes = new HashSet<EventCubeObjectComponent>();


		[Inject]
		public ICullingManager Culler { private get; set; }

		[SerializeField]
		private bool next = false;

		private void Start()
		{
			if (fsm.uiManager.Get<UI.UITalk>())
			{
				fsm.uiManager.Close<UI.UITalk>();
			}
			var ecs = Culler.Query(CullingLevel.NpcVisible);
			foreach (var culling in ecs)
			{
				var c = culling.Owner?.GetBaseComponent<ObjectComponent>();
				if (c == null || c.Object == null || !c.Object.activeSelf) continue;
				// With ShowEventCubeWhenBattle on, event cubes skip the hidden set.
				if (GameConfig.ShowEventCubeWhenBattle)
				{
					if (c is EventCubeObjectComponent cube)
					{
						eventCubes.Add(cube);
						continue;
					}
				}
				displayObjects.Add(c);
			}
			creationInfo = fsm.Factory.GenerateBattleCreateInfo(fsm.Config, ecs).ToList();
			if (fsm.Config.IncludeAroundUnit)
			{
				var updater = GetComponent<BattleNavMeshUpdater>();
				// not null than 有那張圖才有設定NavMesh會需要Updater
				if (updater)
				{
					updater.Build(fsm.Config.Position, 0.6f);
					NavMeshPath path = new NavMeshPath();
					for (int i = 0; i < creationInfo.Count; i++)
					{
						// Player and companion entries are never filtered by reachability.
						if (creationInfo[i].UnitParty == Party.Player || creationInfo[i].UnitParty == Party.Companion)
						{
							continue;
						}
						if (!NavMesh.CalculatePath(fsm.Config.Position, creationInfo[i].Position, 1, path)
					|| path.status != NavMeshPathStatus.PathComplete)
						{
							Logger.LogError(creationInfo[i].Name + " 無法到達 " + fsm.Config.Position + " 所以不參戰 !!");
							// The i-- makes the entry shifted into slot i be checked next;
							// removing index 2 of 5 re-checks the new index 2.
							creationInfo.RemoveAt(i--);
						}
					}
				}
			}
			fsm.CreateBattleUnits(creationInfo, true);

			foreach (var item in displayObjects)
			{
				item.Object.SetActive(false);
			}

			RearrangeUnitPosition(fsm.Controller.Unit);
			FacedToNearestEnemy();

			if (fsm.battlefieldProjector)
			{
				if (fsm.Config.Radius > 0)
				{
					// Lifts the projector by the radius above the centre and sizes it to the
					// diameter; a radius of zero or less parks it at the origin.
					fsm.battlefieldProjector.transform.position = fsm.Config.Position + Vector3.up * fsm.Config.Radius;
					fsm.battlefieldProjector.SetHeight(fsm.Config.Radius * 2);
					fsm.battlefieldProjector.SetSize(fsm.Config.Radius);
				}
				else
				{
					fsm.battlefieldProjector.transform.position = Vector3.zero;
				}
			}

			if (fsm.battlefieldIndicator)
			{
				if (fsm.Config.Radius > 0)
				{
					fsm.battlefieldIndicator.transform.position = fsm.Config.Position;
					// Covers the battlefield with a diameter-wide footprint that is 40 units tall.
					fsm.battlefieldIndicator.transform.localScale = new Vector3(fsm.Config.Radius * 2, 40, fsm.Config.Radius * 2);
				}
				else
				{
					fsm.battlefieldIndicator.transform.position = Vector3.zero;
				}
			}

			PlayAppearAnimation();
		}

		/// <summary>
		/// Each party member other than the main player with an appear animation starts that clip
		/// almost frozen at speed 0.0001. Members are then released one by one with random 0.05 to
		/// 0.33 s gaps, so the entrances are staggered.
		/// </summary>
		async void PlayAppearAnimation()
		{
			// 我方戰士登場動畫
			// 因為預設角色動畫不會登場動畫，所以有兩種做法
			// 1.在戰鬥過場過程中呼叫角色開始播動畫將animator的速度各別調整。
			// 2.直接在角色prefab中請animator有個開始動畫，就不用多寫一個table。

			// 變回事前的UserBattleUnit每個角色對應的BattleAnimationComponent
			List<Animator> animatorList = new List<Animator>();
			for (int i = 0; i < creationInfo.Count; i++)
			{
				var info = creationInfo[i];
				if (info.UnitParty != Party.Player)
				{
					continue;
				}
				if (info.NpcId == GameConfig.PlayerTag)
				{
					continue;
				}
				if (!info.AppearAnimation)
				{
					continue;
				}
				if (!(fsm.Controller[info.NpcId].Owner.GetComponent<BattleAnimationComponent>() is BattleAnimationComponent animation))
				{
					continue;
				}
				animation.Animator.Play(BattleAnimationComponent.State.Appear.ToString());
				animation.Animator.speed = 0.0001f;
				animatorList.Add(animation.Animator);
			}

			for (int i = 0; i < animatorList.Count; i++)
			{
				animatorList[i].speed = 1;
				await UniTask.Delay(TimeSpan.FromSeconds(UnityEngine.Random.Range(0.05f, 0.33f)));
			}
			await UniTask.Delay(TimeSpan.Zero);
			SendEvent(GlobalBlackboard.FINISHED);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// The controller starts only after this setup state is left.
			fsm.Controller.Start();
		}

		private void OnDestroy()
		{
			// 戰鬥結束 顯示被弄小的物件
			foreach (var item in displayObjects)
			{
				item?.Object?.SetActive(true);
			}
		}

		[Button]
		public void FacedToNearestEnemy()
		{
			FacedToNearestEnemy(fsm.Controller.Unit);
		}

		public void FacedToNearestEnemy(List<BattleUnit> unit)
		{
			for (int i = 0; i < unit.Count; i++)
			{
				fsm.Controller.FacedToNearestEnemy(unit[i]);
			}
		}

		[Button]
		public void RearrangeUnitPosition()
		{
			RearrangeUnitPosition(fsm.Controller.Unit);
		}

		/// <summary>
		/// Only player-party units are repositioned, each with the full unit list passed along.
		/// </summary>
		public void RearrangeUnitPosition(List<BattleUnit> unit)
		{
			for (int i = 0; i < unit.Count; i++)
			{
				if (unit[i].UnitParty != Party.Player)
				{
					continue;
				}
				fsm.RearrangeUnitPosition(unit, unit[i]);
			}
		}
	}
}
