using System;
using Fenratro.Animation;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The custom clips an NPC plays on its layer control.
    /// </summary>
    public partial class NpcAnimationComponent
    {
        /// <summary>
        /// Plays the clip on the NPC's layer. A duration of 0 loops it until StopCustom; any
        /// other duration plays it that many seconds, then ends it and calls the callback.
        /// </summary>
        public void PlayCustom(AnimationClip clip, float duration, Action callback = null)
        {
            this.callback = callback;
            timer?.Stop();
            if (duration <= 0f)
            {
                control.Play(clip, AnimationControl.Mode.Loop);
                return;
            }
            control.Play(clip, AnimationControl.Mode.Forever);
            timer = new Timer(duration, () =>
            {
                control.Stop(true);
                OnEndAnimation();
            });
            timer.Start();
        }
    }
}
