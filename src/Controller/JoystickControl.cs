using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Controller
{
    /// <summary>
    /// A game pad. Buttons are key codes (JoystickButton*); the sticks, triggers and D-pad are
    /// axes. A binding with no key code (KeyCode.None) is pressed by its axis: Up/Down/Left/Right by
    /// the left stick, NumberUp/NumberDown/NumberLeft/NumberRight by the right stick, LT and RT by
    /// the triggers and Dpad* by the D-pad, each once the axis passes half way. It stays silent
    /// while a DualShock 4 is connected, which DS4JoystickControl reads instead.
    /// </summary>
    public class JoystickControl : Control
    {
        public const string LeftStickX = "Left Stick X";
        public const string LeftStickY = "Left Stick Y";
        public const string RightStickX = "Right Stick X";
        public const string RightStickY = "Right Stick Y";
        /// <summary>
        /// Both triggers on one axis: LT toward 1, RT toward -1.
        /// </summary>
        public const string Triggers = "Triggers";
        public const string DpadX = "Dpad X";
        public const string DpadY = "Dpad Y";

        private const float PressThreshold = 0.5f;

        public override InputType InputType => InputType.Joystick;

        public JoystickControl()
        {
        }

        public JoystickControl(List<InputEventArgs> mapping) : base(mapping)
        {
        }

        /// <summary>
        /// Whether this layout is the one to read: the generic pad unless a DualShock 4 is connected.
        /// </summary>
        protected virtual bool IsActive => !DS4Controller;

        protected override void UpdateDirection()
        {
            if (!IsActive)
            {
                LeftDirection = Vector2.zero;
                RightDirection = Vector2.zero;
                LTRTDirection = 0f;
                return;
            }
            LeftDirection = new Vector2(Input.GetAxis(LeftStickX), Input.GetAxis(LeftStickY));
            RightDirection = new Vector2(Input.GetAxis(RightStickX), Input.GetAxis(RightStickY));
            LTRTDirection = Input.GetAxis(Triggers);
        }

        protected override bool IsHeld(InputEventArgs binding)
        {
            if (!IsActive)
                return false;
            if (binding.KeyCode != KeyCode.None)
                return base.IsHeld(binding);

            switch (binding.Key)
            {
                case Key.Up:
                    return LeftDirection.y > PressThreshold;
                case Key.Down:
                    return LeftDirection.y < -PressThreshold;
                case Key.Left:
                    return LeftDirection.x < -PressThreshold;
                case Key.Right:
                    return LeftDirection.x > PressThreshold;
                case Key.NumberUp:
                    return RightDirection.y > PressThreshold;
                case Key.NumberDown:
                    return RightDirection.y < -PressThreshold;
                case Key.NumberLeft:
                    return RightDirection.x < -PressThreshold;
                case Key.NumberRight:
                    return RightDirection.x > PressThreshold;
                case Key.LT:
                    return LTRTDirection > PressThreshold;
                case Key.RT:
                    return LTRTDirection < -PressThreshold;
                case Key.DpadUp:
                    return Input.GetAxis(DpadY) > PressThreshold;
                case Key.DpadDown:
                    return Input.GetAxis(DpadY) < -PressThreshold;
                case Key.DpadLeft:
                    return Input.GetAxis(DpadX) < -PressThreshold;
                case Key.DpadRight:
                    return Input.GetAxis(DpadX) > PressThreshold;
                default:
                    return false;
            }
        }
    }
}
