using System.Collections.Generic;

namespace Fenratro.Controller
{
    /// <summary>
    /// The DualShock 4 layout: the same axes as a generic pad with its own button numbers. It is
    /// read only while InputManager reports a DualShock 4 connected.
    /// </summary>
    public class DS4JoystickControl : JoystickControl
    {
        public DS4JoystickControl()
        {
        }

        public DS4JoystickControl(List<InputEventArgs> mapping) : base(mapping)
        {
        }

        protected override bool IsActive => DS4Controller;
    }
}
