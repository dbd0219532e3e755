// Stand-in for DOTween: the entry points (DOTween.To, DOTween.Sequence), the delegates and the settings' enums.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>The eases the game names; a tween is linear unless SetEase says otherwise.</summary>
    public enum Ease { Linear }

    public enum LoopType { Restart, Yoyo }

    public static class DOTween
    {
        /// <summary>The live tweens made on an object, for DOKill.</summary>
        private static readonly List<Tween> targeted = new List<Tween>();

        /// <summary>Tweens a value from what the getter gives when the tween starts to endValue, through the setter.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(null, duration, () =>
            {
                var from = getter();
                return f => setter(Mathf.LerpUnclamped(from, endValue, f));
            });
        }

        /// <summary>As To for a float, rounded to whole numbers.</summary>
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new Tweener(null, duration, () =>
            {
                var from = getter();
                return f => setter(Mathf.RoundToInt(Mathf.LerpUnclamped(from, endValue, f)));
            });
        }

        /// <summary>An empty sequence; Append and Join fill it.</summary>
        public static Sequence Sequence() => new Sequence();

        internal static void AddTargeted(Tween tween)
        {
            targeted.RemoveAll(t => t.killed || t.completed || !t.target);
            targeted.Add(tween);
        }

        internal static void Kill(Object target, bool complete)
        {
            foreach (var tween in targeted.ToArray())
                if (ReferenceEquals(tween.target, target) && tween.sequence == null) tween.Kill(complete);
        }
    }
}
