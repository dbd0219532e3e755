using System.Collections.Generic;

namespace Fenratro.Controller
{
    /// <summary>
    /// The keyboard: every binding is a key, and the sticks are read from the bound keys.
    /// </summary>
    public class KeyboardControl : Control
    {
        public override InputType InputType => InputType.Keyboard;

        public KeyboardControl()
        {
        }

        public KeyboardControl(List<InputEventArgs> mapping) : base(mapping)
        {
        }
    }
}
