/*
 * Leaves fading afterimages of the object's mesh. While ShowGhostTrail is set, LateUpdate
 * snapshots the mesh every IntervalTime seconds into a GhostItem with its own material copy. Each
 * frame it then fades snapshots older than LifeTime to zero over FadeTime, removes finished ones,
 * and draws and ages the rest with Graphics.DrawMesh. A skinned renderer is baked into a new mesh
 * per snapshot, which the trail destroys; a MeshFilter's shared mesh is reused and is not
 * destroyed.
 */
using UnityEngine;
using Fenratro.Utility;
using System.Collections.Generic;

namespace Fenratro.Animation
{
    public class GhostTrail : MonoBehaviour
    {
        public bool ShowGhostTrail = false;
        public Material Material;
        public float IntervalTime = 0.2f;
        public float LifeTime = 0.5f;
        public float FadeTime = 0.3f;
        float time;
        SkinnedMeshRenderer skinnedMeshRenderer;
        MeshFilter meshFilter;
        List<GhostItem> list = new List<GhostItem>();
        /// <summary>
        /// Submesh count used to draw every snapshot, taken from the renderer's material count at
        /// the latest snapshot.
        /// </summary>
        int count;

        string testName = "";

        private void Start()
        {
            skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
            meshFilter = GetComponent<MeshFilter>();
        }

        private void LateUpdate()
        {
            // When Start found neither renderer, the component does nothing.
            if (skinnedMeshRenderer == null && meshFilter == null)
                return;

            if (ShowGhostTrail)
            {
                time += Time.deltaTime;
                if (time >= IntervalTime)
                {
                    // Reset to zero instead of reduced by IntervalTime, so leftover time is
                    // dropped: with 0.2 s intervals and 0.15 s frames, time reaches 0.30 on the
                    // second frame and snapshots come every 0.3 s.
                    time = 0;
                    CreateGhostItem();
                }
            }

            if (list.Count > 0)
            {
                FadeGhostItem();
                DrawGhostItem();
            }
        }

        void CreateGhostItem()
        {
            Mesh mesh = new Mesh();
            bool isSkinnedMeshRenderer = true;

            if (skinnedMeshRenderer != null)
            {
                skinnedMeshRenderer.BakeMesh(mesh);
                count = skinnedMeshRenderer.materials.Length;
            }
            else
            {
                mesh = meshFilter.sharedMesh;
                count = meshFilter.GetComponent<MeshRenderer>().materials.Length;
                isSkinnedMeshRenderer = false;
            }

            GhostItem item = new GhostItem(mesh, transform.localToWorldMatrix, new Material(Material), isSkinnedMeshRenderer);
            list.Add(item);
        }

        void FadeGhostItem()
        {
            // Iterates backward so RemoveAt does not skip the snapshot after a removed one.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                // Materials with a _des property are faded through it, all others through
                // _Opacity.
                string colorName = list[i].Material.HasProperty("_des") ? "_des" : "_Opacity";
                //如果超過生存時間，則開始逐漸淡出至刪除
                if (list[i].LifeTime > LifeTime)
                {
                    // FadeLerp grows by deltaTime / FadeTime, so with FadeTime 0.3 it passes 1
                    // about 0.3 s after the snapshot outlives LifeTime; Alpha is 1 minus FadeLerp,
                    // clamped at 0.
                    list[i].FadeLerp += 1f / FadeTime * Time.deltaTime;
                    list[i].Alpha = Mathf.Lerp(1, 0, list[i].FadeLerp);

                    if (list[i].FadeLerp > 1)
                    {
                        if (list[i].IsSkinnedMeshRenderer)
                        {
                            // Only baked meshes belong to the trail; a shared MeshFilter mesh is
                            // left alone.
                            Destroy(list[i].Mesh);
                        }
                        Destroy(list[i].Material);
                        list.RemoveAt(i);
                    }
                    else
                    {
                        list[i].Material.SetFloat(colorName, list[i].Alpha);
                    }
                }
            }
        }

        void DrawGhostItem()
        {
            for (int i = 0; i < list.Count; i++)
            {
                GhostItem item = list[i];
                // Age advances in the draw pass, so a snapshot starts fading on the frame after it
                // passes LifeTime.
                item.LifeTime += Time.deltaTime;
                for (int j = 0; j < count; j++)
                {
                    // One draw per submesh index up to count, each using the snapshot's material.
                    Graphics.DrawMesh(item.Mesh, item.Matrix, item.Material, gameObject.layer, null, j);
                }
            }
        }

        /// <summary>
        /// The snapshots still held and the trail's own material copy go with the trail.
        /// </summary>
        private void OnDestroy()
        {
            foreach (GhostItem item in list)
            {
                if (item.IsSkinnedMeshRenderer)
                {
                    Destroy(item.Mesh);
                }
                Destroy(item.Material);
            }
            Destroy(Material);
        }
    }
}
