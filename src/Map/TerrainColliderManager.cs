/*
 * Gives terrain scenes a Ground-layer physics collider built from their terrain mesh. When a scene
 * whose name ends with the configured suffix loads, the first root object whose name contains the
 * keyword and has a MeshFilter in its children gets a pooled collider. That collider copies the
 * mesh's positions and triangles into its own Mesh and assigns it to a MeshCollider. The collider
 * is stored by scene path and handed back to the pool, which deactivates it, when that scene
 * unloads. The pool retains up to 32 idle colliders under one root object.
 */
using Fenratro.Data;
using Fenratro.Map;
using Fenratro.Platform;
using Fenratro.UI;
using Microsoft.Extensions.ObjectPool;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Logger = Fenratro.Logger;

namespace Fenratro.Map
{
    /// <summary>
    /// 管理模型碰撞 Mesh 的創建與使用
    /// </summary>
    public class TerrainColliderManager
    {
        /// <summary>
        /// Reusable wrapper holding one GameObject with a MeshCollider and a private Mesh that each
        /// Enable refills.
        /// </summary>
        private class Collider
        {
            private GameObject gameObject;
            private Mesh mesh;
            private MeshCollider collider;

            //! 直接使用 Unity 的不要調用
            private static VertexAttributeDescriptor layout = new VertexAttributeDescriptor()
            {
                attribute = VertexAttribute.Position,
                format = VertexAttributeFormat.Float32,
                dimension = 3,
                stream = 0
            };

            public Collider(Transform parent)
            {
                gameObject = new GameObject("TerrainCollider");
                gameObject.layer = LayerMask.NameToLayer("Ground");
                gameObject.transform.SetParent(parent);
                gameObject.transform.localPosition = Vector3.zero;
                collider = gameObject.AddComponent<MeshCollider>();
                mesh = new Mesh
                {
                    name = "TerrainCollider",
                    subMeshCount = 1
                };
            }

            /// <summary>
            /// Resizes and refills the private mesh from original with one float3 position stream,
            /// 32-bit indices and one submesh spanning all the data, then assigns it to the
            /// collider. In Unity, each read of original.vertices or original.triangles returns a
            /// fresh array copy.
            /// </summary>
            public void Enable(Mesh original, string name, Vector3 position)
            {
                gameObject.SetActive(true);
                gameObject.transform.position = position;
                mesh.name = gameObject.name = name ?? original.name; // MeshID
                mesh.SetVertexBufferParams(original.vertices.Length, layout);
                // UInt32 indices allow meshes with more than 65535 vertices.
                mesh.SetIndexBufferParams(original.triangles.Length, IndexFormat.UInt32);
                //? 使用官方的效能分析器顯示 這兩個函式會一直調用 Array.GetLength 函式 
                mesh.SetVertexBufferData(original.vertices, 0, 0, original.vertices.Length);
                mesh.SetIndexBufferData(original.triangles, 0, 0, original.triangles.Length);
                mesh.SetSubMesh(0, new SubMeshDescriptor
                {
                    vertexCount = original.vertices.Length,
                    indexCount = original.triangles.Length
                });
                mesh.RecalculateBounds();
                // Assigned after the data is written, so the collider is built from the refilled
                // mesh.
                collider.sharedMesh = mesh;
            }

            public void Disable()
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 對 Collider 進行 pooling
        /// </summary>
        private class ColliderPoolPolicy : PooledObjectPolicy<Collider>
        {
            private Transform parent;

            public ColliderPoolPolicy(GameObject parent) : this(parent.transform)
            {
            }

            public ColliderPoolPolicy(Transform parent)
            {
                this.parent = parent;
            }

            public override Collider Create()
            {
                return new Collider(parent);
            }

            /// <remarks>
            /// The object should always be in uninitialized state when it is returned to the
            /// pool so that it will not retain references to other objects.
            /// </remarks>
            public override bool Return(Collider obj)
            {
                // Only deactivates the object, and the mesh data stays until the next Enable;
                // returning true lets the pool keep it.
                obj.Disable();
                return true;
            }
        }

        private DefaultObjectPool<Collider> pool;

        private Dictionary<string, Collider> mapping = new Dictionary<string, Collider>();

        public TerrainColliderManager()
        {
            SceneManager.sceneLoaded += OnSceneLoad;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            // All colliders are parented to one new root object; at most 32 idle ones are
            // retained.
            pool = new DefaultObjectPool<Collider>(
                new ColliderPoolPolicy(new GameObject("Terrain Collider Root")),
                32);
        }

        ~TerrainColliderManager()
        {
            SceneManager.sceneLoaded -= OnSceneLoad;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
        }

        private void OnSceneLoad(Scene scene, LoadSceneMode mode)
        {
            if (!scene.name.EndsWith(GameConfig.TerrainSceneNameSuffix))
            {
                return;
            }

            GameObject[] objects = scene.GetRootGameObjects();
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].name.Contains(GameConfig.TerrainNameKeyword))
                {
                    MeshFilter meshFilter = objects[i].GetComponentInChildren<MeshFilter>();
                    if (meshFilter == null)
                    {
                        continue;
                    }

                    Logger.Log(scene.path + " load collider !!");
                    var t = pool.Get();
                    t.Enable(meshFilter.sharedMesh, scene.name, objects[i].transform.root.position);
                    // Holds one entry per scene path, since Dictionary.Add throws if the path is
                    // already present. The return after it makes the first matching root the only
                    // one used.
                    mapping.Add(scene.path, t);
                    return;
                }
            }
        }

        private void OnSceneUnloaded(Scene scene)
        {
            if (!mapping.ContainsKey(scene.path))
            {
                return;
            }

            // Hands the collider back to the pool, which deactivates it, before its key is
            // dropped.
            pool.Return(mapping[scene.path]);
            mapping.Remove(scene.path);
        }
    }
}
