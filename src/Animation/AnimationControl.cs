/*
 * Abstract base for driving an Animator through two clips whose mix is set by a mixer weight and a
 * blend weight, both implemented by subclasses. Both constructors route through Initial, which
 * stores the animator and creates a zero-length timer wired to raise EndAnimation. Stop kills any
 * running mixer and blend tweens. It then either fades the mixer weight to zero over CrossfadeTime
 * or zeroes both weights at once.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Fenratro.Utility;

namespace Fenratro.Animation
{
    public abstract class AnimationControl : IDisposable
    {
        public enum Mode
        {
            Once,
            Loop,
            Duration,
            Forever
        }

        public const float CrossfadeTime = 0.2f;

        protected Animator animator;

        protected bool flip;

        protected Sequence mixerTween;
        protected Tweener blendTween;

        protected Timer timer;

        public event Action BeginAnimation, EndAnimation;

        public abstract float MixerWeight { set; get; }

        public abstract float BlenderWeight { set; get; }

        public AnimationControl(Animator animator)
        {
            // The first clip info on layer 0 is read directly, so a clip must be playing there;
            // that one clip fills both the first and second slot.
            var clip = animator.GetCurrentAnimatorClipInfo(0)[0].clip;
            Initial(animator, clip, clip);
        }

        public AnimationControl(Animator animator, AnimationClip first, AnimationClip second)
        {
            Initial(animator, first, second);
        }

        /// <summary>
        /// Virtual and called from the base constructors, so an override runs before the derived
        /// class's own constructor body.
        /// </summary>
        protected virtual void Initial(Animator animator, AnimationClip first, AnimationClip second)
        {
            this.animator = animator;
            timer = new Timer(0, OnEndAnimation);
        }

        protected abstract bool CheckStatus();

        protected abstract void SetInitialClip(AnimationClip clip);

        protected abstract void SetFirstClip(AnimationClip clip);
        protected abstract void SetSecondClip(AnimationClip clip);

        public void Stop(bool useTween = true)
        {
            // Both tweens are killed first so an earlier fade cannot keep writing the same weights
            // while the new one runs.
            mixerTween?.Kill();
            blendTween?.Kill();
            if (useTween)
            {
                // The starting weight is captured once, so the tween runs from that fixed value,
                // e.g. from 0.8 down to 0 over 0.2 seconds, and leaves BlenderWeight as it is.
                var origMixerWeight = MixerWeight;
                mixerTween = DOTween.Sequence()
                    .Append(DOTween.To(
                        () => origMixerWeight,
                        (n) => MixerWeight = n,
                        0, CrossfadeTime));
            }
            else
            {
                // Only this immediate path also clears the blend weight.
                MixerWeight = BlenderWeight = 0;
            }
        }

        public abstract void Dispose();

        void OnBeginAnimation()
        {
            BeginAnimation?.Invoke();
        }

        void OnEndAnimation()
        {
            EndAnimation?.Invoke();
        }
    }
}
