/*
 * Turns on a ghost trail for a limited time on each object under the parent that has a
 * SkinnedMeshRenderer or MeshRenderer. Each such object gets a GhostTrail through
 * AddComponentIfNotExist, set up with this node's interval, lifetime and fade times and a material
 * loaded from materialPath.
 */
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Animation
{
    [EventNode("播放殘影")]
    public class GhostTrailEventNode : AnimatorEventNode
    {
        [JsonIgnore]
        public Material material;

        [InputField("持續時間")]
        public float duration = 1;

        [InputField("間隔時間")]
        public float intervalTime;

        [InputField("生存時間")]
        public float lifeTime;

        [InputField("漸變時間")]
        public float fadeTime;

        public string materialPath = string.Empty;

        public override void Execute(GameObject parent)
        {
            // A null parent sends nothing and adds no trail.
            if (parent == null)
                return;

            var skinnedMeshRenderers = parent.GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < skinnedMeshRenderers.Length; i++)
            {
                SetGhostTrail(skinnedMeshRenderers[i].gameObject);
            }

            var meshRenderers = parent.GetComponentsInChildren<MeshRenderer>();
            for (int j = 0; j < meshRenderers.Length; j++)
            {
                SetGhostTrail(meshRenderers[j].gameObject);
            }
        }

        void SetGhostTrail(GameObject go)
        {
            var ghostTrail = go.AddComponentIfNotExist<GhostTrail>();
            // The material is loaded for every object in turn, and the trail's OnDestroy later
            // destroys whatever is assigned to its Material.
            var mtl = Game.Resource.Load<Material>(GameConfig.EffectPrefabPath + "/" + materialPath + ".mat");
            ghostTrail.Material = mtl.Instantiate();
            ghostTrail.IntervalTime = intervalTime;
            ghostTrail.LifeTime = lifeTime;
            ghostTrail.FadeTime = fadeTime;
            // Set last, so the trail starts snapshotting only once its timings and material are in
            // place.
            ghostTrail.ShowGhostTrail = true;
            // Removes the trail component after the duration; snapshots it still holds are then no
            // longer drawn and are destroyed with it.
            Object.Destroy(ghostTrail, duration);
        }
    }
}
