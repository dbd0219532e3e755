/*
 * A do-nothing track for callers that need an IAnimatorEventTrack; Default is one shared instance.
 */
using UnityEngine;

namespace Fenratro.Animation
{
    public class DummyAnimatorEventTrack : IAnimatorEventTrack
    {
        public static DummyAnimatorEventTrack Default { get; } = new DummyAnimatorEventTrack();

        public float Time { get; set; }

        public void Update(GameObject go, float time)
        {

        }
    }
}
