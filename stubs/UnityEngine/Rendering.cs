// Stand-in for the Unity engine: renderers, meshes and materials keep the data the code sets; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Mesh data as plain arrays; blend shapes are names only (their deltas come with the art).</summary>
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private int[] _triangles = new int[0];
        private readonly List<string> blendShapes = new List<string>();

        /// <summary>As in the engine, a copy each time it is read.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = (Vector3[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set => _triangles = (int[])value.Clone();
        }

        public Bounds bounds { get; set; }
        public int subMeshCount { get; set; } = 1;
        public int blendShapeCount => blendShapes.Count;

        public string GetBlendShapeName(int shapeIndex) => blendShapes[shapeIndex];

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            // Only the shape name is recorded; the frame weight and the delta arrays are ignored,
            // unlike Unity, which stores each frame's vertex, normal and tangent deltas.
            if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName);
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>
        /// Only the position array is resized, keeping existing positions and zero-filling new
        /// ones; the attribute descriptors are ignored, unlike Unity, which sets the vertex layout
        /// from them.
        /// </summary>
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes) => System.Array.Resize(ref _vertices, vertexCount);

        /// <summary>Positions given as Vector3 are kept; the layout of other data is not modelled.</summary>
        public void SetVertexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count) where T : struct
        {
            if (data is Vector3[] positions) System.Array.Copy(positions, dataStart, _vertices, meshBufferStart, count);
        }

        public void SetIndexBufferParams(int indexCount, IndexFormat format) => System.Array.Resize(ref _triangles, indexCount);

        public void SetIndexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count) where T : struct
        {
            for (int i = 0; i < count; i++) _triangles[meshBufferStart + i] = System.Convert.ToInt32(data[dataStart + i]);
        }

        public void SetSubMesh(int index, SubMeshDescriptor desc)
        {
            // The descriptor is not stored, unlike Unity, which keeps the sub-mesh's index range.
            // The count only grows, here to index + 1.
            if (index >= subMeshCount) subMeshCount = index + 1;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, int> globalInts = new Dictionary<int, int>();

        /// <summary>One id per property name, the same for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void SetGlobalInt(string name, int value) => globalInts[PropertyToID(name)] = value;
    }

    /// <summary>Keeps the colours, floats and textures set on it by name or id; HasProperty answers for the ones set.</summary>
    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            properties = new Dictionary<int, object>(source.properties);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public bool HasProperty(string name) => properties.ContainsKey(Shader.PropertyToID(name));

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out var v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public float GetFloat(int nameID) => properties.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public void SetTextureOffset(string name, Vector2 value) => properties[Shader.PropertyToID(name + "_ST.offset")] = value;
        public void SetTextureScale(string name, Vector2 value) => properties[Shader.PropertyToID(name + "_ST.scale")] = value;
    }

    /// <summary>
    /// Draws nothing; keeps enabled and its materials. Reading material (or materials) gives this
    /// renderer its own copy of the shared one, as the engine does.
    /// </summary>
    public class Renderer : Component
    {
        // Serialized as the engine does, so a clone keeps its materials.
        [SerializeField]
        private Material[] shared = new Material[0];
        private bool instanced;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.FirstOrDefault();
            set => sharedMaterials = value == null ? new Material[0] : new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set
            {
                shared = (Material[])(value ?? new Material[0]).Clone();
                instanced = false;
            }
        }

        public Material material
        {
            get => materials.FirstOrDefault();
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set => sharedMaterials = value;
        }

        /// <summary>The world box of the mesh drawn (or of a point at the position where there is none).</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        public void SetBlendShapeWeight(int index, float value) => blendShapeWeights[index] = value;

        public float GetBlendShapeWeight(int index) => blendShapeWeights.TryGetValue(index, out var w) ? w : 0f;

        /// <summary>Copies the mesh as it stands (nothing is skinned here).</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null) return;
            mesh.vertices = sharedMesh.vertices;
            mesh.triangles = sharedMesh.triangles;
            mesh.bounds = sharedMesh.bounds;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public enum VertexAttribute { Position }

    public enum VertexAttributeFormat { Float32 }

    public enum IndexFormat { UInt16, UInt32 }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute { get; set; }
        public VertexAttributeFormat format { get; set; }
        public int dimension { get; set; }
        public int stream { get; set; }
    }

    public struct SubMeshDescriptor
    {
        public int indexCount { get; set; }
        public int vertexCount { get; set; }
    }
}
