// Stand-in for DOTween: tweens, played on the engine stand-in's frames and counted in its Time.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    /// <summary>
    /// A tween plays from the frame it is made (it applies its start in that frame and then advances
    /// by Time.deltaTime each frame): it waits its delay, starts (OnStart), runs its loops over its
    /// duration and completes (OnComplete), after which it is killed unless SetAutoKill(false). One
    /// put in a sequence is played by the sequence instead. One made on an object stops when that
    /// object is destroyed.
    /// </summary>
    public abstract class Tween
    {
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.Linear;
        internal bool autoKill = true;
        internal TweenCallback onStart, onComplete;
        internal readonly Object target;
        internal Sequence sequence;
        internal float position;
        internal bool started, completed, killed, paused;
        private readonly float duration;
        private readonly int madeInFrame;
        private float elapsed;

        internal Tween(Object target, float duration)
        {
            this.target = target;
            this.duration = Mathf.Max(0f, duration);
            madeInFrame = Time.frameCount;
            if (!ReferenceEquals(target, null)) DOTween.AddTargeted(this);
            Engine.EachFrameUntil(Tick);
        }

        internal virtual float Duration => duration;

        /// <summary>The delay and every loop; endless loops count once (as in a sequence).</summary>
        internal float FullDuration => delay + Duration * Math.Max(1, loops);

        private bool Endless => loops < 0;

        internal abstract void Begin();

        internal abstract void Apply(float fraction);

        private bool Tick()
        {
            if (killed || sequence != null) return true;
            if (paused) return false;
            if (Time.frameCount != madeInFrame) elapsed += Time.deltaTime;
            Goto(elapsed);
            return killed || completed;
        }

        /// <summary>Puts the tween where it is that long after it was made (or, in a sequence, placed).</summary>
        internal void Goto(float time)
        {
            if (completed || killed || time < delay) return;
            if (!ReferenceEquals(target, null) && !target)
            {
                Kill(false);
                return;
            }
            float local = time - delay;
            int loopCount = Math.Max(1, loops);
            if (!Endless && local >= Duration * loopCount)
            {
                Finish();
                return;
            }
            Run(() =>
            {
                StartOnce();
                int loop = Duration > 0f ? (int)(local / Duration) : 0;
                float fraction = Duration > 0f ? (local - loop * Duration) / Duration : 1f;
                Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - fraction : fraction);
            });
        }

        /// <summary>Jumps to the end and completes (OnComplete), once.</summary>
        internal void Finish()
        {
            if (completed || killed) return;
            Run(() =>
            {
                StartOnce();
                Apply(loopType == LoopType.Yoyo && Math.Max(1, loops) % 2 == 0 ? 0f : 1f);
                completed = true;
                if (autoKill && sequence == null) killed = true;
                onComplete?.Invoke();
            });
        }

        internal virtual void Kill(bool complete)
        {
            if (killed) return;
            if (complete) Finish();
            killed = true;
        }

        private void StartOnce()
        {
            if (started) return;
            started = true;
            Begin();
            onStart?.Invoke();
        }

        /// <summary>An exception (in a setter or a callback) is logged and kills the tween, so the frame goes on.</summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                killed = true;
            }
        }
    }

    /// <summary>A tween of one value: its start is read when it starts, then each frame sets the value between start and end.</summary>
    public sealed class Tweener : Tween
    {
        private readonly Func<Action<float>> begin;
        private Action<float> set;

        /// <param name="begin">Reads the start value and gives the setter for a fraction (0 at the start, 1 at the end).</param>
        internal Tweener(Object target, float duration, Func<Action<float>> begin) : base(target, duration)
        {
            this.begin = begin;
        }

        internal override void Begin() => set = begin();

        internal override void Apply(float fraction) => set(fraction);
    }

    /// <summary>Tweens on one timeline: Append places a tween after everything so far, Join at the place of the last one added.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> tweens = new List<Tween>();
        private float lastPosition;

        internal Sequence() : base(null, 0f) { }

        internal override float Duration
        {
            get
            {
                float end = 0f;
                foreach (var tween in tweens) end = Math.Max(end, tween.position + tween.FullDuration);
                return end;
            }
        }

        public Sequence Append(Tween tween) => Insert(Duration, tween);

        public Sequence Join(Tween tween) => Insert(lastPosition, tween);

        private Sequence Insert(float at, Tween tween)
        {
            if (tween == null || tween.sequence != null || tween == this) return this;
            tween.sequence = this;
            tween.position = lastPosition = at;
            tweens.Add(tween);
            return this;
        }

        internal override void Begin() { }

        internal override void Apply(float fraction)
        {
            float time = fraction * Duration;
            foreach (var tween in tweens.ToArray()) tween.Goto(time - tween.position);
        }

        internal override void Kill(bool complete)
        {
            if (killed) return;
            base.Kill(complete);
            foreach (var tween in tweens) tween.Kill(false);
        }
    }
}
