// Stand-in for the Unity engine's UI: graphics keep their colour and mesh data; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultMaterial;
        private Material _material;

        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        /// <summary>The material set, or the shared default UI material.</summary>
        public virtual Material material
        {
            get => _material ?? (defaultMaterial ?? (defaultMaterial = new Material((Shader)null) { name = "Default UI Material" }));
            set => _material = value;
        }

        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));

        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        /// <summary>
        /// Does nothing in this stub; in Unity it marks the graphic so that its mesh is rebuilt
        /// before the canvas draws.
        /// </summary>
        public virtual void SetVerticesDirty() { }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            // Leaves the mesh empty, unlike Unity's Graphic, which adds a quad of four vertices
            // and two triangles over the pixel-adjusted rect in the graphic's colour.
            vh.Clear();
        }

        /// <summary>Builds the mesh the renderer would draw, with the object's mesh effects applied, so that it can be checked.</summary>
        public VertexHelper PopulateMesh()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var modifier in GetComponents<IMeshModifier>())
                if (!(modifier is Behaviour b) || b.enabled) modifier.ModifyMesh(vh);
            return vh;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        private Sprite _overrideSprite;
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Shown in place of sprite while set.</summary>
        public Sprite overrideSprite
        {
            get => _overrideSprite ?? sprite;
            set => _overrideSprite = value;
        }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        /// <summary>Sizes the rectangle to the sprite's.</summary>
        public void SetNativeSize()
        {
            // Copies the sprite rect's size as it is, whereas Unity divides it by the image's
            // pixels per unit and also sets anchorMax to anchorMin.
            if (overrideSprite != null) rectTransform.sizeDelta = overrideSprite.rect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class VertexHelper
    {
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<Color32> colors = new List<Color32>();
        private readonly List<Vector2> uvs = new List<Vector2>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => positions.Count;
        public int currentIndexCount => indices.Count;
        public Vector3 GetPosition(int i) => positions[i];

        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            uvs.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            positions.Add(position);
            colors.Add(color);
            uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        /// <summary>The vertices of each triangle in turn, three a triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in indices) stream.Add(new UIVertex { position = positions[i], color = colors[i], uv0 = uvs[i] });
        }

        /// <summary>Replaces the mesh with the triangles of the stream.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            Clear();
            foreach (var v in verts)
            {
                indices.Add(positions.Count);
                AddVert(v.position, v.color, v.uv0);
            }
        }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>Changes the mesh of the graphic on its object (Graphic.PopulateMesh applies it).</summary>
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }
}
