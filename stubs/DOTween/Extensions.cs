// Stand-in for DOTween: the settings, the controls and the shortcuts on the engine stand-in's objects.
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // Ease.Linear is this stub's only ease, and the stored value is never read when a
            // tween is applied, so every tween moves linearly. DOTween shapes the motion by the
            // ease, and its default ease is OutQuad rather than Linear.
            t.ease = ease;
            return t;
        }

        /// <summary>Plays the tween that many times (-1: endlessly); Yoyo plays every other time backwards.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = Mathf.Max(0f, delay);
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween for good; with complete, it first jumps to its end and completes.</summary>
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);

        /// <summary>Jumps to the end and completes now.</summary>
        public static void Complete(this Tween t) => t?.Finish();

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null) t.paused = false;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null) t.paused = true;
            return t;
        }

        /// <summary>Alive, not paused and not yet complete.</summary>
        public static bool IsPlaying(this Tween t) => t != null && !t.killed && !t.completed && !t.paused;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.position;
            return f => target.position = Vector3.LerpUnclamped(from, endValue, f);
        });

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.localPosition;
            return f => target.localPosition = Vector3.LerpUnclamped(from, endValue, f);
        });

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.localPosition.y;
            return f =>
            {
                var p = target.localPosition;
                p.y = Mathf.LerpUnclamped(from, endValue, f);
                target.localPosition = p;
            };
        });

        /// <summary>Turns the world rotation to the one of the given Euler angles.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.rotation;
            var to = Quaternion.Euler(endValue);
            return f => target.rotation = Quaternion.SlerpUnclamped(from, to, f);
        });

        public static Tweener DOScale(this Transform target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.localScale;
            return f => target.localScale = Vector3.LerpUnclamped(from, Vector3.one * endValue, f);
        });

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.localScale.y;
            return f =>
            {
                var s = target.localScale;
                s.y = Mathf.LerpUnclamped(from, endValue, f);
                target.localScale = s;
            };
        });

        /// <summary>
        /// Shakes the local position about where it was: about vibrato shakes a second, each of strength
        /// (mostly across the local x/y plane) in a direction turned about 180 degrees from the last,
        /// give or take randomness degrees;
        /// with fadeOut the strength falls to nothing. It ends where it began. The same arguments give
        /// the same shake.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut) => new Tweener(target, duration, () =>
        {
            var origin = target.localPosition;
            int count = Math.Max(1, (int)Math.Round(vibrato * duration));
            var points = new Vector3[count + 1];
            // Seeding the generator with the shake count makes the same arguments give the same
            // shake every time. DOTween draws its shake from Unity's random generator, so each
            // call shakes differently.
            var random = new Random(count);
            float angle = (float)random.NextDouble() * 360f;
            for (int i = 1; i < count; i++)
            {
                angle += 180f + ((float)random.NextDouble() * 2f - 1f) * randomness;
                float tilt = ((float)random.NextDouble() * 2f - 1f) * randomness * 0.5f;
                points[i] = Quaternion.Euler(0f, tilt, angle) * Vector3.right * (fadeOut ? strength * (count - i) / count : strength);
            }
            return f =>
            {
                float x = Mathf.Clamp01(f) * count;
                int i = Math.Min((int)x, count - 1);
                var p = origin + Vector3.LerpUnclamped(points[i], points[i + 1], x - i);
                target.localPosition = snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
            };
        });

        /// <summary>Kills the tweens made on this object (not those played by a sequence).</summary>
        public static void DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.color.a;
            return f =>
            {
                var c = target.color;
                c.a = Mathf.LerpUnclamped(from, endValue, f);
                target.color = c;
            };
        });

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.alpha;
            return f => target.alpha = Mathf.LerpUnclamped(from, endValue, f);
        });

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.fillAmount;
            return f => target.fillAmount = Mathf.LerpUnclamped(from, endValue, f);
        });

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.anchoredPosition.x;
            return f => target.anchoredPosition = new Vector2(Mathf.LerpUnclamped(from, endValue, f), target.anchoredPosition.y);
        });

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) => new Tweener(target, duration, () =>
        {
            var from = target.anchoredPosition.y;
            return f => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Mathf.LerpUnclamped(from, endValue, f));
        });
    }
}
