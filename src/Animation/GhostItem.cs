/*
 * Holds one frozen snapshot of a mesh for the ghost trail: its mesh, world matrix and material
 * copy, plus the age, alpha and fade progress that GhostTrail advances each frame.
 */
using UnityEngine;

namespace Fenratro.Animation
{
    public class GhostItem
    {
        public Mesh Mesh;
        public Matrix4x4 Matrix;
        public Material Material;
        public float LifeTime;
        public float Alpha;
        public float FadeLerp;
        public bool IsSkinnedMeshRenderer;

        public GhostItem(Mesh mesh, Matrix4x4 matrix, Material material, bool isSkinnedMeshRenderer)
        {
            Mesh = mesh;
            Matrix = matrix;
            Material = material;
            IsSkinnedMeshRenderer = isSkinnedMeshRenderer;
        }
    }
}
