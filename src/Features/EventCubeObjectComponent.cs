/*
 * Manages the scene object of an event cube entity. Culling callbacks create or reactivate the
 * object when the player comes within the NPC-pool distance, provided the cube's cooldown timer
 * and condition pass, and raise the player-enter event at the near distance. Trigger boxes and
 * cubes with no object name get an empty GameObject. Other cubes are loaded through the preloader
 * queue or a create-object event, and SetObject then places the object and wires its mouse or
 * trigger behaviour. After an event fires, CheckRepeat either moves a one-shot cube away or starts
 * a cooldown that destroys the object until the blackboard timer lets it return.
 */
namespace Fenratro.Features
{
	using System;
	using UnityEngine;
	using UnityEngine.Events;
	using Artemis.Attributes;
	using Artemis;
	using Fenratro.Data;
	using Fenratro.Utility;
	using Fenratro.Flow;
	using Fenratro.Utility.Pool;
	using Fenratro.Events;
	using BehaviourMachine;
	using Fenratro.FSM.Main;

	[ArtemisComponentPool(
		InitialSize = 2000 ,
		ResizeSize = 100 ,
		IsResizable = true)]
	public partial class EventCubeObjectComponent : ObjectComponent
	{
		public EventCubeItem EventCube { get; set; }

		public bool IsStatic { get; set; }

		[Fenratro.Utility.Sample]
		public override void OnCullingLevelIncrease(float prevDistance , float currDistance)
		{
			// Acts only on the step that crosses the threshold from outside to inside. With an
			// NpcPool value of 50, a move from 60 to 40 qualifies, while a move from 40 to 30 does
			// not.
			if(prevDistance > CullValue(CullingLevel.NpcPool) && CullValue(CullingLevel.NpcPool) >= currDistance) {
				InCulling = true;
				if(CheckCondition()) {
					if(Object != null) {
						Object.SetActive(true);
					}
					else {
						CreateObject();
					}
				}
			}

			// Enter events need an existing object. If the object is still loading, SetObject
			// raises the event itself when the current culling range lies between Closest and
			// Near.
			if(prevDistance > CullValue(CullingLevel.Near) && CullValue(CullingLevel.Near) >= currDistance) {
				if(Object != null)
					PlayerEnterEvent();
			}
		}
		
		/// <summary>
		/// Runs after an enter or leave event has executed. A steal-type mouse box lowers the
		/// player's Moral by one before the repeat handling.
		/// </summary>
		public void CheckRepeat()
		{
			if(EventCube.EventMode == EventCubeMode.MouseEventBox) {
				if(EventCube.ClickType == MouseClickType.Steal) {
					Game.PlayData.Player.AddProperty(CharacterProperty.Moral , -1);
				}
			}

			if(EventCube.IsRepeat == false) {	
				// 丟到遠處 等待回收
				Owner.GetComponent<PositionComponent>().Position = Vector3.zero;
				if(Object) {
					Object.transform.position = Vector3.zero;
				}
			}
			else {
				// A repeating cube with a positive Hours value starts a cooldown; zero or less
				// leaves the cube as it is.
				SetTimer(EventCube.Hours);
			}
		}
		
		/// <summary> Hours > 0 時運作 </summary>
		void SetTimer(int duration)
		{
			// 取消激發後恢復時間 = 0或null
			if(duration <= 0) {
				return;
			}

			// Stores a blackboard timer under the cube id for the given number of hours, then
			// destroys the object. CheckTimer later reads the same key to decide when the object
			// may be created again.
			var setTime = new SetTimeBlackboardAction();
			setTime.flagName = EventCube.Id;
			setTime.hours = duration;
			setTime.GetValue();
			ObjectDestroy();
		}

		/// <summary>
		/// Passes when the blackboard has no entry for this cube id, meaning no cooldown was ever
		/// set; otherwise it defers to the timer check.
		/// </summary>
		bool CheckTimer()
		{
			if(!Game.Blackboard.EntryList().ContainsKey(EventCube.Id)) {
				return true;
			}

			var checkTime = new CheckTimeBlackboardAction();
			checkTime.flagName = EventCube.Id;

			return checkTime.CheckTime();
		}

		/// <summary>
		/// Static cubes keep their object through resets.
		/// </summary>
		public override void ObjectReset()
		{
			if(IsStatic)
				return;
			
			base.ObjectReset();
		}
		
		/// <summary>
		/// Clears per-use state before the component is reused, since the template sets EventCube
		/// and IsStatic anew for each entity.
		/// </summary>
		public override void OnDisabled(Entity e)
		{
			base.OnDisabled(e);
			IsStatic = false;
			EventCube = null;
		}
		
		/// <summary>
		/// Static cubes are never destroyed here. Otherwise the steal billboard is removed, and a
		/// pooled object is returned to its pool while any other is destroyed. Then the leave and
		/// OnDestroy notifications fire, and the preloader registration is dropped so CreateObject
		/// can register again.
		/// </summary>
		internal override void ObjectDestroy()
		{
			if(IsStatic)
				return;
			
			if(Object != null) {
				if(Owner.HasComponent<StealNoticeBillboardComponent>()) {
					Owner.RemoveComponent<StealNoticeBillboardComponent>();
				}

				if(Object.GetComponent<PooledObject>() != null) {
					ObjectPoolManager.Instance.ReturnObjectToPool(Object);
				}
				else {
					Object.Destroy();
				}
				Object = null;

				PlayerLeaveEvent();

				OnDestroy?.Invoke(EventCube.Id , Owner);
				
				if(GameConfig.PreloadEventCube) {
					Game.WorldPreLoader.UnRegistered(loader);
					loader = null;
				}
			}
		}

		void PlayerLeaveEvent()
		{
			if(EventCube.EventMode == EventCubeMode.MouseEventBox) {
				if(EventCube.ClickType != MouseClickType.None)
					PlayerLeave?.Invoke(Owner);
			}
		}

		void PlayerEnterEvent()
		{
			if(EventCube.EventMode == EventCubeMode.MouseEventBox) {
				if(EventCube.ClickType != MouseClickType.None)
					PlayerEnter?.Invoke(Owner);
			}
		}

		/// <summary>
		/// Fails while the cooldown timer is running, then evaluates the cube's optional condition
		/// and logs the outcome; a null condition passes.
		/// </summary>
		protected override bool CheckCondition()
		{
			if(!CheckTimer()) {
				return false;
			}

			if(EventCube.Condition != null) {
				bool enter = EventCube.Condition.GetValue<bool>();
				string str = EventCube.Condition.ToString();
				Logger.Log("EventBox : " + EventCube.Id + " 條件 : " + str + " 是否通過 : " + enter.ToString());
				if(!enter) {
					return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Preloader callback, guarded against starting a second load while one is pending and
		/// against rebuilding a static object that already exists.
		/// </summary>
		public void CreateEventCubePreload()
		{
			if(objLoading) {
				return;
			}

			if(IsStatic && Object != null) {
				return;
			}

			if(string.IsNullOrEmpty(EventCube.ObjectName) || EventCube.EventMode == EventCubeMode.TriggerEventBox) {
				Logger.Log("創造 EventBox : " + EventCube.Id);
				SetObject(new GameObject());
				return;
			}
			
			objLoading = true;
			AsyncTaskQueue.Instance.Add(
				new EventBoxQueueItem
				{
					item = EventCube,
					callback = OnObjectCreated,
					Position = EventCube.Position,
					Priority = PreLoaderType.EventBox
				}
			);
		}

		/// <summary>
		/// With preloading, it registers once with the preloader at the current distance to the
		/// player and lets the preloader call CreateEventCubePreload. Because loader stays set
		/// until ObjectDestroy, repeated calls do nothing. Without preloading, the same guards
		/// apply and the object is requested through a CreateObjectEventArgs event.
		/// </summary>
		public override void CreateObject()
		{
			if(GameConfig.PreloadEventCube) {
				if(loader != null) {
					return;
				}
				var dis = Vector3.Distance(Owner.GetComponent<PositionComponent>().Position , Game.PlayData.PlayerPostioion);		
				loader = Game.WorldPreLoader.Registered(PreLoaderType.EventBox , dis , CreateEventCubePreload);
			}
			else {
				if(objLoading) {
					return;
				}

				if(IsStatic && Object != null) {
					return;
				}

				if(string.IsNullOrEmpty(EventCube.ObjectName) || EventCube.EventMode == EventCubeMode.TriggerEventBox) {
					Logger.Log("創造 EventBox : " + EventCube.Id);
					SetObject(new GameObject());
					return;
				}
				
				objLoading = true;
				var createType = CreateObjectEventArgs.CreatePriority.LevelOne;
				if(GameConfig.IsMovieWaitNpc == false) {
					createType = (EventCube.EventMode == EventCubeMode.TriggerEventBox) ?
					 CreateObjectEventArgs.CreatePriority.LevelThree : CreateObjectEventArgs.CreatePriority.LevelOne;
				}
				Game.Event.Send<CreateObjectEventArgs>(new CreateObjectEventArgs
				{
					Priority = createType ,
					Path = EventCube.ObjectName ,
					Completed = OnObjectCreated
				});
			}
		}

		/// <summary>
		/// Any result that is not a GameObject counts as a failure. objLoading is cleared in both
		/// cases so that a later create can proceed.
		/// </summary>
		void OnObjectCreated(object obj)
		{
			GameObject gameObject;
			if((gameObject = obj as GameObject) != null) {
				OnLoadSucceed(EventCube.ObjectName , gameObject);
			}
			else {
				OnLoadFailed(EventCube.ObjectName);
			}
			objLoading = false;
		}

		void SetObject(GameObject go)
		{
			// 設定位置
			Object = go;
			var position = Owner.GetComponent<PositionComponent>();
			Object.transform.position = position.Position;
			Object.transform.eulerAngles = position.Forward;
			Object.name = EventCube.Id;

			OnCreated?.Invoke(EventCube.Id , Owner);

			if(EventCube.EventMode == EventCubeMode.MouseEventBox) {
				Object.transform.localScale = EventCube.ObjectScale;	
			
				// int.MaxValue marks no current culling level, so no enter event is raised.
				// Otherwise the event fires if the object arrives while the player is already
				// within the Closest to Near range, which covers a near crossing that happened
				// during loading.
				int cullValue = Owner.GetComponent<CullingComponent>().CurrentLevelIndex;
				if(cullValue == int.MaxValue) {
					return;
				}
				int range = (int) CullingManager.GetValueByIndex(cullValue);
				if(range > 0) {
					var start = (int) CullingManager.GetValueByLevel(CullingLevel.Closest);
					var end = (int) CullingManager.GetValueByLevel(CullingLevel.Near);

					if(range.Between(start , end)) {
						PlayerEnterEvent();
					}
				}
			}
			else {
				// Trigger-style cubes get a trigger box collider sized by SizeScale times
				// ObjectScale on each axis; for example, (2,1,2) and (1.5,1,1) give (3,1,2).
				Object.layer = LayerMask.NameToLayer("EventCube");
				BoxCollider collider = Object.AddComponentIfNotExist<BoxCollider>();
				collider.isTrigger = true;
				collider.size = new Vector3(
					EventCube.SizeScale.x * EventCube.ObjectScale.x ,
					EventCube.SizeScale.y * EventCube.ObjectScale.y ,
					EventCube.SizeScale.z * EventCube.ObjectScale.z);
				var trigger = Object.AddComponentIfNotExist<Trigger>();
				trigger.detectTag = GameConfig.PlayerTag;

				if(EventCube.Event != null) {
					trigger.triggerEnter = new TriggerEvent();
					trigger.triggerEnter.AddListener(OnTriggerEnter);
				}
				if(EventCube.LeaveEvent != null) {
					trigger.triggerExit = new TriggerEvent();
					trigger.triggerExit.AddListener(OnTriggerExit);
				}
			}
			
			SetAmbientSound(Object);

			// Tells the preloader that this load has completed.
			if(GameConfig.PreloadEventCube && loader != null) {
				loader.OnCompele?.Invoke();
			}
		}

		void OnTriggerEnter(Collider collider)
		{
			// Fires only while the main state machine is in InGame. Static cubes check the timer
			// and condition on every touch, because without a culling component nothing checked
			// them earlier, and they reset NPCs first.
			if(!(Game.FSM.enabledState is Fenratro.FSM.Main.InGame)) {
				return;
			}

			if(EventCube.Event == null) {
				return;
			}
			
			if(IsStatic == true && !CheckCondition()) {
				return;
			}
			
			if(IsStatic) {
				new ResetNPCAction().GetValue();
			}

			EventCube.Event.GetValue();
			CheckRepeat();
		}

		void OnTriggerExit(Collider collider)
		{
			if(!(Game.FSM.enabledState is Fenratro.FSM.Main.InGame)) {
				return;
			}

			if(EventCube.LeaveEvent == null) {
				return;
			}
			
			if(IsStatic == true && !CheckCondition()) {
				return;
			}
			
			if(IsStatic) {
				new ResetNPCAction().GetValue();
			}

			EventCube.LeaveEvent.GetValue();
			CheckRepeat();
		}
		
		/// <summary>
		/// When the cube names a clip, attaches a looping, fully 3D audio source routed to the
		/// ambient output; a missing clip is only logged.
		/// </summary>
		void SetAmbientSound(GameObject go)
		{
			if(string.IsNullOrEmpty(EventCube.AmbientPath)) {
				return;
			}

			AudioClip clip = Game.Resource.Load<AudioClip>(EventCube.AmbientPath);
			if(clip == null) {
				Logger.Log("找不到音檔，無法掛上環境音" + EventCube.AmbientPath);
				return;
			}

			var source = go.AddComponentIfNotExist<AudioSource>();
			source.loop = true;
			source.spatialBlend = 1f;
			Game.Audio.SetOutput(source , Fenratro.Audio.GameAudioType.Ambient);
			source.clip = clip;
			source.Play();
		}

			
		void OnLoadSucceed(string name , GameObject go)
		{
			SetObject(go);
		}

		/// <summary>
		/// A failed load is replaced by a primitive cube so that the entity still gets an object
		/// and its events.
		/// </summary>
		void OnLoadFailed(string name)
		{
			Logger.LogError("MouseEvent  " + name + " load failed !!");
			SetObject(GameObject.CreatePrimitive(PrimitiveType.Cube));
		}
	}
}
