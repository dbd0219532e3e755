using DG.Tweening;
using UnityEngine;

namespace Fenratro.Animation
{
    /// <summary>
    /// A clip layer over the animator's own animation: MixerWeight is how much the layer covers
    /// the animator (faded in on Play, out on Stop), BlenderWeight crossfades between its two clip
    /// slots (0 = first, 1 = second), so a clip played while another still shows blends into it.
    /// A clip played Once (or for its Duration) fades out at its end and raises EndAnimation; Loop
    /// and Forever hold until Stop.
    /// </summary>
    public class LayerControl : AnimationControl
    {
        private AnimationClip firstClip;
        private AnimationClip secondClip;
        private float mixerWeight;
        private float blenderWeight;
        private Timer playTimer;
        private bool disposed;

        public override float MixerWeight
        {
            get => mixerWeight;
            set => mixerWeight = Mathf.Clamp01(value);
        }

        public override float BlenderWeight
        {
            get => blenderWeight;
            set => blenderWeight = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Both slots start with the clip layer 0 plays, if any.
        /// </summary>
        public LayerControl(Animator animator)
            : base(animator, PlayingClip(animator), PlayingClip(animator))
        {
        }

        private static AnimationClip PlayingClip(Animator animator)
        {
            var clips = animator.GetCurrentAnimatorClipInfo(0);
            return clips.Length > 0 ? clips[0].clip : null;
        }

        protected override void Initial(Animator animator, AnimationClip first, AnimationClip second)
        {
            base.Initial(animator, first, second);
            SetFirstClip(first);
            SetSecondClip(second);
        }

        public void Play(AnimationClip clip, Mode mode)
        {
            if (clip == null || !CheckStatus())
            {
                return;
            }

            mixerTween?.Kill();
            blendTween?.Kill();
            playTimer?.Stop();
            timer.Stop();

            if (MixerWeight <= 0f)
            {
                // Nothing shows yet, so there is nothing to blend from.
                SetInitialClip(clip);
            }
            else
            {
                flip = !flip;
                if (flip)
                {
                    SetSecondClip(clip);
                }
                else
                {
                    SetFirstClip(clip);
                }
                var origBlenderWeight = BlenderWeight;
                blendTween = DOTween.To(() => origBlenderWeight, n => BlenderWeight = n, flip ? 1f : 0f, CrossfadeTime);
            }

            var origMixerWeight = MixerWeight;
            mixerTween = DOTween.Sequence()
                .Append(DOTween.To(() => origMixerWeight, n => MixerWeight = n, 1f, CrossfadeTime));

            if (mode == Mode.Once || mode == Mode.Duration)
            {
                playTimer = new Timer(clip.length, OnPlayed);
                playTimer.Start();
            }
        }

        /// <summary>
        /// The clip has played through: the layer fades out and EndAnimation follows.
        /// </summary>
        private void OnPlayed()
        {
            playTimer = null;
            if (!CheckStatus())
            {
                return;
            }
            Stop(true);
            timer.Start();
        }

        protected override bool CheckStatus()
        {
            return !disposed && animator != null;
        }

        /// <summary>
        /// Both slots take the clip, and the blender rests on the slot in use.
        /// </summary>
        protected override void SetInitialClip(AnimationClip clip)
        {
            firstClip = clip;
            secondClip = clip;
            BlenderWeight = flip ? 1f : 0f;
        }

        protected override void SetFirstClip(AnimationClip clip)
        {
            firstClip = clip;
        }

        protected override void SetSecondClip(AnimationClip clip)
        {
            secondClip = clip;
        }

        public override void Dispose()
        {
            disposed = true;
            mixerTween?.Kill();
            blendTween?.Kill();
            playTimer?.Stop();
            timer?.Stop();
            MixerWeight = BlenderWeight = 0f;
        }
    }
}
