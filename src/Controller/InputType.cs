namespace Fenratro.Controller
{
    /// <summary>
    /// The kind of device; the value is the device's index in InputManager's list of controls.
    /// </summary>
    public enum InputType
    {
        Keyboard = 0,
        Joystick = 1,
        Mouse = 2,
    }
}
