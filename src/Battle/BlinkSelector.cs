namespace Fenratro.Battle
{
    /// <summary>
    /// A single target that the caster flashes to before striking; it picks like UnitSelector.
    /// </summary>
    public class BlinkSelector : UnitSelector
    {
    }
}
