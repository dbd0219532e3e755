namespace Fenratro.Battle
{
    /// <summary>
    /// A single target reached through the air (thrown or shot); it picks like UnitSelector, and
    /// the attack does not need a free line of sight.
    /// </summary>
    public class UnitAirSelector : UnitSelector
    {
    }
}
