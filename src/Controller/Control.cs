using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Controller
{
    /// <summary>
    /// One input device and its key mapping. InputManager calls Update once a frame: the device
    /// reads its sticks into LeftDirection, RightDirection and LTRTDirection, then raises KeyDown on
    /// the frame a binding goes down, KeyHeld on each later frame it stays down and KeyUp on the
    /// frame it is let go. Two bindings of one Key (Up and Up2) are separate keys.
    /// </summary>
    public abstract class Control
    {
        private readonly HashSet<InputEventArgs> pressed = new HashSet<InputEventArgs>();

        public List<InputEventArgs> Mapping { get; private set; } = new List<InputEventArgs>();

        public Action<InputEventArgs> KeyDown { get; set; }

        public Action<InputEventArgs> KeyUp { get; set; }

        public Action<InputEventArgs> KeyHeld { get; set; }

        /// <summary>
        /// The move stick, each axis from -1 to 1, up and right positive.
        /// </summary>
        public Vector2 LeftDirection { get; set; }

        /// <summary>
        /// The camera stick, each axis from -1 to 1, up and right positive.
        /// </summary>
        public Vector2 RightDirection { get; set; }

        /// <summary>
        /// The triggers: LT toward 1, RT toward -1.
        /// </summary>
        public float LTRTDirection { get; set; }

        /// <summary>
        /// Set by InputManager each frame: whether the connected pad is a DualShock 4.
        /// </summary>
        public bool DS4Controller { get; set; }

        public abstract InputType InputType { get; }

        protected Control()
        {
        }

        protected Control(List<InputEventArgs> mapping)
        {
            SetMapping(mapping);
        }

        public void SetMapping(List<InputEventArgs> mapping)
        {
            Mapping = mapping;
            pressed.Clear();
        }

        public virtual void Update()
        {
            UpdateDirection();

            for (int i = 0; i < Mapping.Count; i++)
            {
                var binding = Mapping[i];
                bool held = IsHeld(binding);
                // A key let go and pressed again between two frames is a new press.
                if (held && pressed.Contains(binding) && IsPressedAgain(binding))
                {
                    pressed.Remove(binding);
                    Raise(KeyUp, binding);
                }
                if (held && pressed.Add(binding))
                {
                    Raise(KeyDown, binding);
                }
                else if (held)
                {
                    Raise(KeyHeld, binding);
                }
                else if (pressed.Remove(binding))
                {
                    Raise(KeyUp, binding);
                }
            }
        }

        /// <summary>
        /// Whether the binding is down this frame; by default its key code is held.
        /// </summary>
        protected virtual bool IsHeld(InputEventArgs binding)
        {
            return binding.KeyCode != KeyCode.None && Input.GetKey(binding.KeyCode);
        }

        private bool IsPressedAgain(InputEventArgs binding)
        {
            return binding.KeyCode != KeyCode.None && Input.GetKeyDown(binding.KeyCode);
        }

        /// <summary>
        /// By default the directions come from the bound keys: Up/Down/Left/Right move,
        /// NumberUp/NumberDown/NumberLeft/NumberRight turn the camera, LT and RT are the triggers.
        /// </summary>
        protected virtual void UpdateDirection()
        {
            LeftDirection = KeyDirection(Key.Up, Key.Down, Key.Left, Key.Right);
            RightDirection = KeyDirection(Key.NumberUp, Key.NumberDown, Key.NumberLeft, Key.NumberRight);
            LTRTDirection = (IsKeyHeld(Key.LT) ? 1f : 0f) - (IsKeyHeld(Key.RT) ? 1f : 0f);
        }

        private Vector2 KeyDirection(Key up, Key down, Key left, Key right)
        {
            var direction = new Vector2(
                (IsKeyHeld(right) ? 1f : 0f) - (IsKeyHeld(left) ? 1f : 0f),
                (IsKeyHeld(up) ? 1f : 0f) - (IsKeyHeld(down) ? 1f : 0f));
            // A diagonal is as fast as a straight line.
            return Vector2.ClampMagnitude(direction, 1f);
        }

        /// <summary>
        /// Whether any binding of the key is down.
        /// </summary>
        private bool IsKeyHeld(Key key)
        {
            for (int i = 0; i < Mapping.Count; i++)
            {
                if (Mapping[i].Key == key && IsHeld(Mapping[i]))
                    return true;
            }
            return false;
        }

        private void Raise(Action<InputEventArgs> handler, InputEventArgs binding)
        {
            handler?.Invoke(new InputEventArgs
            {
                ID = binding.ID,
                Key = binding.Key,
                KeyCode = binding.KeyCode,
                Type = InputType,
            });
        }
    }
}
