namespace Fenratro.Battle
{
    /// <summary>
    /// How a battle config picks the player's units.
    /// </summary>
    public enum PlayerUnitSettingType
    {
        Default,
        Custom,
        Teammate,
    }
}
