namespace Fenratro.FSM
{
    /// <summary>
    /// The names of the main menu's events.
    /// </summary>
    public static class GameBlackboard
    {
        public const string NewGame = "NEWGAME";
        public const string LoadGame = "LOADGAME";
    }
}
