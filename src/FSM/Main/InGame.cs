namespace Fenratro.FSM.Main
{
    /// <summary>
    /// Exploring the world after loading: the state in which event cubes trigger, NPC schedules run
    /// and companions talk. Battles, cutscenes, open talk or rest forms and teleports leave it and
    /// come back to it.
    /// </summary>
    public class InGame : MainState
    {
    }
}
