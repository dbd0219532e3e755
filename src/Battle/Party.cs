namespace Fenratro.Battle
{
    /// <summary>
    /// The side of a battle unit.
    /// </summary>
    public enum Party
    {
        Player,
        Enemy,
        Companion,
        Third,
        PlayerAssistance,
        Enemy_punitive,
    }
}
