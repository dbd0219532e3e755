namespace Fenratro.FSM.Main
{
    /// <summary>
    /// Where MainStateMachine.QuitGame leaves the game once the player is paused: nothing runs until
    /// TITLE returns to the main menu or LOADING loads a save.
    /// </summary>
    public class Empty : MainState
    {
    }
}
