using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Controller
{
    /// <summary>
    /// The mouse buttons (Mouse0, Mouse1, Mouse2). The mouse has no sticks: the camera reads the
    /// mouse movement itself.
    /// </summary>
    public class MouseControl : Control
    {
        public override InputType InputType => InputType.Mouse;

        public MouseControl()
        {
        }

        public MouseControl(List<InputEventArgs> mapping) : base(mapping)
        {
        }

        protected override void UpdateDirection()
        {
            LeftDirection = Vector2.zero;
            RightDirection = Vector2.zero;
            LTRTDirection = 0f;
        }
    }
}
