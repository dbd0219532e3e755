/*
 * Builds a detail-thing entity from the SceneDetailThing passed as the first template argument. It
 * attaches a pooled position, a pooled culling component and a new SceneDetailThingComponent, and
 * wires the culling level changes to that component's handlers.
 */
namespace Fenratro.Features
{
	using Artemis;
	using Artemis.Attributes;
	using Artemis.Interface;
	using BehaviourMachine;
	using DG.Tweening;
	using Fenratro;
	using Fenratro.Data;
	using Fenratro.Flow;
	using Fenratro.Utility;
	using UnityEngine;
	using Fenratro.FSM.Main;
	using Fenratro.Utility.Pool;

	[ArtemisEntityTemplate("DetailThingTemplate")]
	public class DetailThingTemplate : IEntityTemplate
	{
		public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
		{
			SceneDetailThing data = args[0] as SceneDetailThing;
			var culling = entityWorld.GetComponentFromPool<CullingComponent>();
			var pos = entityWorld.GetComponentFromPool<PositionComponent>();
			var comp = new SceneDetailThingComponent(data , Game.WorldPreLoader);

			// The radius scales with the length of the extent vector, so an extent of (3,4,0) with
			// a scale of 2 gives a radius of 10.
			culling.Radius = data.Extend.magnitude * GameConfig.TerrainRadiusScale;
			pos.Position = data.Position;

			culling.OnCullingLevelIncrease += comp.OnCullingLevelIncrease;
			culling.OnCullingLevelDecrease += comp.OnCullingLevelDecrease;

			entity.AddComponent(comp);
			entity.AddComponent(pos);
			entity.AddComponent(culling);

			return entity;
		}
	}
}
