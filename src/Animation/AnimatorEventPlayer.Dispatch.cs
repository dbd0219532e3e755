using UnityEngine;

namespace Fenratro.Animation
{
    /// <summary>
    /// The dispatch half: on every update of an animator state that carries an
    /// AnimatorEventForwarder, each clip playing on that layer with a weight of at least
    /// WeightThreshold moves its own copy of the clip's track to the state's time within the
    /// loop.
    /// </summary>
    public partial class AnimatorEventPlayer
    {
        void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetCurrentAnimatorClipInfo(layerIndex, clipInfo);
            var time = stateInfo.normalizedTime % 1f;
            for (int i = 0; i < clipInfo.Count; i++)
            {
                var clip = clipInfo[i].clip;
                if (clip == null || clipInfo[i].weight < WeightThreshold)
                {
                    continue;
                }

                var hash = clip.GetHashCode();
                if (!track.TryGetValue(hash, out var clipTrack))
                {
                    clipTrack = GetTrack(hash);
                    track.Add(hash, clipTrack);
                }
                clipTrack.Update(gameObject, time);
            }
        }
    }
}
