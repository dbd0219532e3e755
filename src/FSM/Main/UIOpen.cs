namespace Fenratro.FSM.Main
{
    /// <summary>
    /// A talk or rest form is open over the world (UIOPEN); the form sends FINISHED when it closes.
    /// While here the world does not start events of its own.
    /// </summary>
    public class UIOpen : MainState
    {
    }
}
