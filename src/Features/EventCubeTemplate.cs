/*
 * Builds an event cube entity from the EventCubeItem in args[0], with an optional Vector3 in
 * args[1] overriding its position. When trigger cubes load on start, a trigger box with no object
 * name is marked static, gets no culling component and has its object created at once. All other
 * cubes get a culling component wired to the object component, which creates the object when the
 * player approaches.
 */
namespace Fenratro.Features
{
	using Artemis;
	using Artemis.Attributes;
	using Artemis.Interface;
	using Fenratro;
	using Fenratro.Utility;
	using Fenratro.Data;
	using Fenratro.Flow;
	using UnityEngine;

	[ArtemisEntityTemplate("EventCubeTemplate")]
	public class EventCubeTemplate : IEntityTemplate
	{
		public Entity BuildEntity(Entity entity , EntityWorld entityWorld , params object[] args)
		{
			EventCubeItem data = args[0] as EventCubeItem;
			//多存一個位置，以實現可複寫的功用
			Vector3 pos = args.Length > 1 ? (Vector3) args[1] : data.Position;

			Vector3 rotate = data.EulerAngles;
			bool isStaticCreated = GameConfig.IsLoadTriggerCubeOnStart ? data.EventMode == EventCubeMode.TriggerEventBox && data.ObjectName.IsNullOrEmpty() : false;
			

			var comp = entityWorld.GetComponentFromPool<PositionComponent>();
			var objComp = entityWorld.GetComponentFromPool<EventCubeObjectComponent>();
			objComp.EventCube = data;
			objComp.IsStatic = isStaticCreated;
			comp.Position = pos;
			comp.Forward = rotate;
			entity.AddComponent(objComp);
			entity.AddComponent(comp);
			if(!isStaticCreated){
				var culling = entityWorld.GetComponentFromPool<CullingComponent>();
				entity.AddComponent(culling);
				culling.OnCullingLevelIncrease += objComp.OnCullingIncreaseDelegate;
				culling.OnCullingLevelDecrease += objComp.OnCullingDecreaseDelegate;
			}else{
				objComp.CreateObject();
			}
			

			return entity;
		}
	}
}
