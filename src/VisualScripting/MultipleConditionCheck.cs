/*
 * Node that counts objects handed in through the Collider input. It raises onEnter when the first
 * is added and onExit when the list becomes empty again. Each call consumes the input by clearing
 * it.
 */
using System.Collections.Generic;
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  多個碰撞體判斷同條件
    [Node("多個碰撞體判斷同條件")]
    public class MultipleConditionCheck : MonoBehaviour
    {
        /// 碰撞體
        [Input("碰撞體")] public GameObject Collider { get; set; }
        [Output("進入")]
        public VoidEvent onEnter;
        [Output("離開")]
        public VoidEvent onExit;
        List<GameObject> colliders = new List<GameObject>();

        [Input("進入")]
        public void EnterObject()
        {
            if (colliders.Count == 0)
            {
                onEnter?.Invoke();
            }
            // Null or repeated objects are added as separate entries, and each needs its own
            // matching exit.
            colliders.Add(Collider);
            Collider = null;
        }

        [Input("離開")]
        public void ExitObject()
        {
            // Remove takes out only the first matching entry. onExit fires whenever the list is
            // empty afterwards, even if nothing was removed.
            colliders.Remove(Collider);
            if (colliders.Count == 0)
            {
                onExit?.Invoke();
            }
            Collider = null;
        }
    }
}
