namespace Fenratro.Data
{
    public enum CreatureType
    {
        // Creatures from Jialuo to Monto cannot be stolen from (UITargetEntity); 0, the ordinary
        // creature, lies outside that range.
        Jialuo = 1,
        Monto = 2,
    }
}
