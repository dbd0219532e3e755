namespace Fenratro.Battle
{
    /// <summary>
    /// A lunge: the caster rushes up to the single target at the aimed point (between MinRange and
    /// Range away) and strikes it. Resolved by the controller's move process.
    /// </summary>
    public class MoveSelector : UnitSelector
    {
    }
}
