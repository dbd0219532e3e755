// Stand-in for the Unity engine's navigation: the whole world is walkable, so a path is the straight
// line, a point samples to itself and nothing blocks a ray, but for the holes of the navmesh data
// added: each source of the Not Walkable area (1) given to NavMeshBuilder cuts a disc out of the
// world, its horizontal size widened by the agent's radius. A point in a hole samples to the nearest
// point outside every hole, a target in one has no path, and a path or ray from outside stops at the
// edge of the first hole it meets (a partial path). Links added only get a handle.

using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];

        public Vector3[] corners => (Vector3[])points.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshData : Object
    {
        /// <summary>The discs cut out of the walkable world: centre and radius.</summary>
        internal readonly List<(Vector3 center, float radius)> holes = new List<(Vector3, float)>();
    }

    public enum NavMeshBuildSourceShape { Mesh, Terrain, Box, Sphere, Capsule, ModifierBox }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
    }

    public static class NavMeshBuilder
    {
        /// <summary>The built-in area that no agent walks.</summary>
        private const int NotWalkable = 1;

        /// <summary>The whole world, less a disc for each Not Walkable source.</summary>
        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            var data = new NavMeshData();
            foreach (var source in sources)
            {
                if (source.area == NotWalkable)
                {
                    data.holes.Add((source.transform.MultiplyPoint3x4(Vector3.zero), Mathf.Max(source.size.x, source.size.z) * 0.5f + buildSettings.agentRadius));
                }
            }
            return data;
        }
    }

    public struct NavMeshDataInstance
    {
        internal int id;
    }

    public struct NavMeshLinkData
    {
        public Vector3 startPosition { get; set; }
        public Vector3 endPosition { get; set; }
        public float width { get; set; }
        public float costModifier { get; set; }
        public bool bidirectional { get; set; }
        public int area { get; set; }
        public int agentTypeID { get; set; }
    }

    public struct NavMeshLinkInstance
    {
        internal int id;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>How far outside a hole's edge a point put on it lies.</summary>
        private const float EdgeMargin = 0.01f;

        private static int nextId;

        private static readonly Dictionary<int, NavMeshData> added = new Dictionary<int, NavMeshData>();

        internal static void Reset() => added.Clear();

        /// <summary>The straight line from source to target, up to the first hole in the way.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (InHole(targetPosition, out _))
            {
                path.points = new Vector3[0];
                path.status = NavMeshPathStatus.PathInvalid;
                return false;
            }
            var end = FirstEdge(sourcePosition, targetPosition, out var blocked);
            path.points = new[] { sourcePosition, end };
            path.status = blocked ? NavMeshPathStatus.PathPartial : NavMeshPathStatus.PathComplete;
            return true;
        }

        /// <summary>
        /// The point itself, or for a point in a hole the nearest point outside every hole within maxDistance: on
        /// the edge of one hole, or where the edges of two meet.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            if (!InHole(sourcePosition, out _))
            {
                hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, hit = true };
                return true;
            }
            var holes = new List<(Vector3 center, float radius)>();
            foreach (var data in added.Values)
            {
                holes.AddRange(data.holes);
            }
            var candidates = new List<Vector3>();
            for (int i = 0; i < holes.Count; i++)
            {
                var away = sourcePosition - holes[i].center;
                away.y = 0;
                if (away.sqrMagnitude < 1e-6f)
                {
                    away = Vector3.forward;
                }
                candidates.Add(holes[i].center + away.normalized * (holes[i].radius + EdgeMargin));
                for (int j = i + 1; j < holes.Count; j++)
                {
                    EdgesMeet(holes[i], holes[j], candidates);
                }
            }
            hit = new NavMeshHit();
            var best = float.MaxValue;
            foreach (var candidate in candidates)
            {
                var point = new Vector3(candidate.x, sourcePosition.y, candidate.z);
                var distance = Vector3.Distance(sourcePosition, point);
                if (distance <= maxDistance && distance < best && !InHole(point, out _))
                {
                    best = distance;
                    hit = new NavMeshHit { position = point, normal = Vector3.up, distance = distance, hit = true };
                }
            }
            return hit.hit;
        }

        /// <summary>Adds the points (none, or two) where the edges of two holes, each less the margin, meet.</summary>
        private static void EdgesMeet((Vector3 center, float radius) a, (Vector3 center, float radius) b, List<Vector3> points)
        {
            var ra = a.radius + EdgeMargin;
            var rb = b.radius + EdgeMargin;
            var d = b.center - a.center;
            d.y = 0;
            var length = d.magnitude;
            if (length < 1e-6f || length > ra + rb || length < Mathf.Abs(ra - rb))
            {
                return;
            }
            var along = (ra * ra - rb * rb + length * length) / (2 * length);
            var across = Mathf.Sqrt(Mathf.Max(0f, ra * ra - along * along));
            var middle = a.center + d * (along / length);
            var side = new Vector3(-d.z, 0f, d.x) * (across / length);
            points.Add(middle + side);
            points.Add(middle - side);
        }

        /// <summary>Blocked by the first hole in the way: true, with the hit at its edge; else false, with the hit at the target.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            var end = FirstEdge(sourcePosition, targetPosition, out var blocked);
            hit = new NavMeshHit { position = end, normal = Vector3.up, distance = Vector3.Distance(sourcePosition, end), hit = blocked };
            return blocked;
        }

        private static bool InHole(Vector3 point, out (Vector3 center, float radius) hole)
        {
            foreach (var data in added.Values)
            {
                foreach (var h in data.holes)
                {
                    var offset = point - h.center;
                    offset.y = 0;
                    if (offset.sqrMagnitude < h.radius * h.radius)
                    {
                        hole = h;
                        return true;
                    }
                }
            }
            hole = default;
            return false;
        }

        /// <summary>
        /// Where the segment from a to b first enters a hole (less the margin), or b. A hole that
        /// holds a itself does not block.
        /// </summary>
        private static Vector3 FirstEdge(Vector3 a, Vector3 b, out bool blocked)
        {
            var d = b - a;
            d.y = 0;
            var length = d.magnitude;
            var first = float.MaxValue;
            foreach (var data in added.Values)
            {
                foreach (var h in data.holes)
                {
                    var f = a - h.center;
                    f.y = 0;
                    var c = f.sqrMagnitude - h.radius * h.radius;
                    var qa = d.sqrMagnitude;
                    var qb = 2 * Vector3.Dot(f, d);
                    var discriminant = qb * qb - 4 * qa * c;
                    if (c < 0 || qa < 1e-8f || discriminant < 0)
                    {
                        continue;
                    }
                    var t = (-qb - Mathf.Sqrt(discriminant)) / (2 * qa);
                    if (t >= 0 && t <= 1 && t < first)
                    {
                        first = t;
                    }
                }
            }
            blocked = first <= 1;
            return blocked ? a + (b - a) * Mathf.Max(0, first - EdgeMargin / length) : b;
        }

        /// <summary>The point itself.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, hit = true };
            return true;
        }

        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => new NavMeshBuildSettings { agentTypeID = agentTypeID, agentRadius = 0.5f };

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            var handle = new NavMeshDataInstance { id = ++nextId };
            added[handle.id] = navMeshData;
            return handle;
        }

        public static void RemoveNavMeshData(NavMeshDataInstance handle) => added.Remove(handle.id);

        public static NavMeshLinkInstance AddLink(NavMeshLinkData link) => new NavMeshLinkInstance { id = ++nextId };

        public static void RemoveLink(NavMeshLinkInstance handle) { }
    }
}
