using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// An input handler that ignores everything: pushed on the input stack, it blocks the input
    /// while something runs (a rest, an animation) until it is popped.
    /// </summary>
    public class EmptyController : IControllable
    {
        public void OnKeyDown(InputEventArgs e)
        {
        }

        public void OnKeyHeld(InputEventArgs e)
        {
        }

        public void OnKeyUp(InputEventArgs e)
        {
        }

        public void OnMouseControl(bool isControl)
        {
        }

        public void OnMove(Vector2 direction)
        {
        }

        public void OnRightStickMove(Vector2 direction)
        {
        }
    }
}
