// Stand-in for the Unity engine: physics keeps the colliders and bodies the code sets; queries answer
// from the active colliders' world bounds. In the fixed step a free body moves by its velocity, falls
// with gravity and comes to rest on the collider below it; nothing else is simulated. Trigger messages
// follow the bounds that meet or part each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotation = 112, FreezeAll = 126 }

    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }

    /// <summary>
    /// A set of layers. The layer names are a fixed table: Unity's built-in ones (Default 0,
    /// TransparentFX 1, Ignore Raycast 2, Water 4, UI 5) and, from 8 up, the names the game asks for.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Walkable", "Not Walkable", "uNature_Terrain", "Building", "Ground", "uNature_Collider", "ForBushBend",
            "FogVolumeShadowCaster", "FogVolume", "FogVolumeSurrogate", "SmallObjects", "BigObjects",
            "ForSmallObjNoCollider", "RockWithCollider", "SkyDoom", "FarBigObject", "BigObjectNoGrass", "EventCube", "NPC",
        };

        private int mask;

        public int value { get => mask; set => mask = value; }

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { mask = mask };

        /// <summary>The layer of that name, or -1.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) m |= 1 << layer;
            }
            return m;
        }
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The box around the collider in world space; a plain collider is a point at its position.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The world box around a local box of this object.</summary>
        internal Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => WorldBounds(center, Vector3.one * radius * 2f);
    }

    /// <summary>An upright capsule (along the local y axis).</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public override Bounds bounds => WorldBounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh == null ? base.bounds : WorldBounds(sharedMesh.bounds.center, sharedMesh.bounds.size);
    }

    /// <summary>Keeps what the code sets; AddForce changes the velocity at once (mass 1); the fixed step moves a free body.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            velocity += mode == ForceMode.Force || mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force;
        }

        /// <summary>
        /// One fixed step of a body that is not kinematic: gravity when useGravity, then it moves by its velocity
        /// on the axes not frozen. Going down, its solid colliders come to rest on the highest top, under its
        /// position, of a solid collider that their bottom was on or above (by the engine's contact offset,
        /// 0.01), and it stops falling.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * dt;
            var move = velocity * dt;
            for (int axis = 0; axis < 3; axis++)
                if (((int)constraints & (2 << axis)) != 0) move[axis] = 0f;
            if (move == Vector3.zero) return;
            var own = GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToArray();
            float Bottom() => own.Length == 0 ? position.y : own.Min(c => c.bounds.min.y);
            float before = Bottom();
            position += move;
            if (move.y >= 0f) return;
            float bottom = Bottom(), top = float.NegativeInfinity;
            var p = position;
            foreach (var c in Physics.Solids())
            {
                var b = c.bounds;
                if (!own.Contains(c) && p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z
                    && b.max.y >= bottom && b.max.y <= before + 0.01f) top = Mathf.Max(top, b.max.y);
            }
            if (float.IsNegativeInfinity(top)) return;
            position += Vector3.up * (top - bottom);
            velocity = new Vector3(velocity.x, 0f, velocity.z);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    /// <summary>
    /// Queries against the world bounds of the enabled colliders on active objects, filtered by the
    /// layer of their object. As in the engine, a cast does not find a collider it starts inside.
    /// </summary>
    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        /// <summary>Fills the array with the nearest hits first; answers how many it wrote.</summary>
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Colliders(layerMask, queryTriggerInteraction).Any(c => c.bounds.SqrDistance(position) <= radius * radius);

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            foreach (var go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.GetComponents<Collider>())
                    if (c.enabled && !(c.isTrigger && query == QueryTriggerInteraction.Ignore)) yield return c;
            }
        }

        internal static IEnumerable<Collider> Solids() => Colliders(~0, QueryTriggerInteraction.Ignore);

        /// <summary>The fixed step of the bodies on active objects.</summary>
        internal static void Simulate()
        {
            foreach (var go in Engine.AllObjects().Where(g => g.activeInHierarchy))
                foreach (var body in go.GetComponents<Rigidbody>()) body.Step(Time.fixedDeltaTime);
        }

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// After FixedUpdate: a trigger and another collider, one of them with a body, whose bounds
        /// begin to meet get OnTriggerEnter on both objects, and OnTriggerExit when they part while
        /// both are still there.
        /// </summary>
        internal static void SendTriggerMessages()
        {
            var all = Colliders(~0, QueryTriggerInteraction.Collide).Select(c => (collider: c, bounds: c.bounds, body: c.attachedRigidbody != null)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].collider.isTrigger || all[j].collider.isTrigger) && (all[i].body || all[j].body) && all[i].bounds.Intersects(all[j].bounds))
                        now.Add((all[i].collider, all[j].collider));
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Message(pair, "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToList()) Message(pair, "OnTriggerExit");
            touching = now;
        }

        private static void Message((Collider a, Collider b) pair, string message)
        {
            Engine.SendMessage(pair.a.gameObject, message, pair.b);
            if (pair.b) Engine.SendMessage(pair.b.gameObject, message, pair.a);
        }

        /// <summary>A sphere swept along the ray, as a ray against each box grown by the radius; nearest first.</summary>
        private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (var c in Colliders(layerMask, query))
            {
                var box = c.bounds;
                box.Expand(radius * 2f);
                if (box.Contains(origin) || !Enter(box, origin, dir, out float distance, out Vector3 normal) || distance > maxDistance) continue;
                hits.Add(new RaycastHit { point = origin + dir * distance - normal * radius, normal = normal, distance = distance, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        /// <summary>Where a ray from outside enters the box (slab test), with the normal of the face it crosses.</summary>
        private static bool Enter(Bounds box, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            normal = Vector3.zero;
            distance = 0f;
            Vector3 lo = box.min, hi = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(dir[axis]) < 1e-8f)
                {
                    if (origin[axis] < lo[axis] || origin[axis] > hi[axis]) return false;
                    continue;
                }
                float t1 = (lo[axis] - origin[axis]) / dir[axis], t2 = (hi[axis] - origin[axis]) / dir[axis];
                var n = Vector3.zero;
                n[axis] = t1 < t2 ? -1f : 1f;
                if (Mathf.Min(t1, t2) > near)
                {
                    near = Mathf.Min(t1, t2);
                    normal = n;
                }
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near > far || near < 0f) return false;
            distance = near;
            return true;
        }
    }
}
