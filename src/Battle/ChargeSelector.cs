namespace Fenratro.Battle
{
    /// <summary>
    /// A charge: the caster dashes along the strip (as RectangleSelector) to its far end and hits
    /// everyone on the way. Resolved by the controller's charge process.
    /// </summary>
    public class ChargeSelector : RectangleSelector
    {
    }
}
