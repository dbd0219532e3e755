/*
 * Logs a message with the node's time and the current frame count when its track reaches it; the
 * target object is ignored.
 */
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Animation
{
    /// <summary>
    /// Debug用的事件節點
    /// </summary>
    public class DebugEventNode : AnimatorEventNode
    {
        public string Message { get; set; }

        public override void Execute(GameObject go)
        {
            Logger.Log(time + " : " + Message + ", " + Time.frameCount);
        }
    }
}
