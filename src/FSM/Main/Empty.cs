namespace Fenratro.FSM.Main
{
    /// <summary>
    /// Where MainStateMachine.QuitGame leaves the game once the player is paused: the world is
    /// cleared for the next game (Game.LeaveWorld), and nothing runs until TITLE returns to the
    /// main menu, LOADING loads a save or GAMEOVER ends a lost game at the main menu.
    /// </summary>
    public class Empty : MainState
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            Game.LeaveWorld();
        }
    }
}
