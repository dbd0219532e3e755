using UnityEngine;

namespace Fenratro.Controller
{
    /// <summary>
    /// A receiver of input: InputManager delivers the sticks and keys to the one on top of its
    /// stack only.
    /// </summary>
    public interface IControllable
    {
        void OnKeyDown(InputEventArgs e);

        void OnKeyUp(InputEventArgs e);

        void OnKeyHeld(InputEventArgs e);

        void OnMove(Vector2 direction);

        void OnRightStickMove(Vector2 direction);

        /// <summary>
        /// Told whether the mouse is the device in use.
        /// </summary>
        void OnMouseControl(bool isControl);
    }
}
