using System.Collections.Generic;
using Fenratro.Battle;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// Keeps a NavMesh for the battlefield: each Build replaces the previous one with a mesh for the
    /// given volume in which the other units stand as obstacles (a disc of their radius), so the
    /// unit that moves walks around them.
    /// </summary>
    public class BattleNavMeshUpdater : MonoBehaviour
    {
        /// <summary> Size of the volume built around a unit when none is given. </summary>
        [SerializeField]
        private Vector3 defaultSize = new Vector3(40, 10, 40);

        /// <summary> The engine's built-in area that no agent walks. </summary>
        private const int NotWalkableArea = 1;

        /// <summary> Draws the built volume and the obstacles. </summary>
        public bool showDebugMesh;

        private NavMeshDataInstance instance;

        private bool hasInstance;

        private readonly List<(Vector3 position, float radius)> obstacles = new List<(Vector3, float)>();

        /// <summary> The volume of the last build. </summary>
        public Bounds Bounds { get; private set; }

        /// <summary> The obstacles of the last build: where the other units stand. </summary>
        public IReadOnlyList<(Vector3 position, float radius)> Obstacles => obstacles;

        /// <summary>
        /// Builds around the moving unit, big enough for the whole battlefield.
        /// </summary>
        public void Build(List<BattleUnit> units, BattleUnit unit)
        {
            Build(units, unit, unit.Position, defaultSize);
        }

        /// <summary>
        /// Builds the volume (centre, size) with every living unit but the given one as an
        /// obstacle.
        /// </summary>
        public void Build(List<BattleUnit> units, BattleUnit unit, Vector3 center, Vector3 size)
        {
            obstacles.Clear();
            foreach (var other in units)
            {
                if (other == unit || other.HP <= 0 || other.IsDead)
                {
                    continue;
                }
                obstacles.Add((other.Position, other.Radius));
            }
            Bake(new Bounds(center, size), unit.Radius);
        }

        /// <summary>
        /// Builds a volume around the battle's centre with no obstacles; radius is the walking
        /// agent's radius and keeps the mesh that far from walls.
        /// </summary>
        public void Build(Vector3 position, float radius)
        {
            obstacles.Clear();
            var size = defaultSize;
            size.x += radius * 2;
            size.z += radius * 2;
            Bake(new Bounds(position, size), radius);
        }

        /// <summary>
        /// Bakes the volume for an agent of that radius, each obstacle a not walkable cylinder the
        /// height of the volume.
        /// </summary>
        private void Bake(Bounds bounds, float agentRadius)
        {
            Bounds = bounds;
            Clear();
            var settings = NavMesh.GetSettingsByID(0);
            settings.agentRadius = agentRadius;
            var sources = new List<NavMeshBuildSource>();
            foreach (var obstacle in obstacles)
            {
                sources.Add(new NavMeshBuildSource
                {
                    shape = NavMeshBuildSourceShape.Capsule,
                    transform = Matrix4x4.TRS(obstacle.position, Quaternion.identity, Vector3.one),
                    size = new Vector3(obstacle.radius * 2, bounds.size.y, obstacle.radius * 2),
                    area = NotWalkableArea,
                });
            }
            var data = NavMeshBuilder.BuildNavMeshData(settings, sources, new Bounds(Vector3.zero, bounds.size), bounds.center, Quaternion.identity);
            instance = NavMesh.AddNavMeshData(data);
            hasInstance = true;
        }

        private void Clear()
        {
            if (hasInstance)
            {
                NavMesh.RemoveNavMeshData(instance);
                hasInstance = false;
            }
        }

        private void OnDestroy()
        {
            Clear();
        }

        private void OnDrawGizmos()
        {
            if (!showDebugMesh)
            {
                return;
            }
            Gizmos.color = Color.cyan;
            var min = Bounds.min;
            var max = Bounds.max;
            Gizmos.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z));
            Gizmos.DrawLine(new Vector3(max.x, min.y, min.z), new Vector3(max.x, min.y, max.z));
            Gizmos.DrawLine(new Vector3(max.x, min.y, max.z), new Vector3(min.x, min.y, max.z));
            Gizmos.DrawLine(new Vector3(min.x, min.y, max.z), new Vector3(min.x, min.y, min.z));
            Gizmos.color = Color.red;
            foreach (var obstacle in obstacles)
            {
                Gizmos.DrawWireSphere(obstacle.position, obstacle.radius);
            }
        }
    }
}
