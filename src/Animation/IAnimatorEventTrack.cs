using UnityEngine;

namespace Fenratro.Animation
{
    /// <summary>
    /// Events timed against one clip: Update fires those whose time the clip's normalized time
    /// (0 to 1 within a loop) has passed; Time is the last time it was updated with.
    /// </summary>
    public interface IAnimatorEventTrack
    {
        float Time { get; set; }

        void Update(GameObject go, float time);
    }
}
