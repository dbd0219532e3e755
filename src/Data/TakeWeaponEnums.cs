namespace Fenratro.Data
{
    /// <summary>
    /// How a character holds its weapons.
    /// </summary>
    public enum TakeWeaponMode
    {
        None,

        // In a schedule entry: keep the current mode.
        Default,
        OneHand,
        BothHands,
    }

    /// <summary>
    /// The battle pose for the weapons held; the value is also the weapon number in the battle clip
    /// names (ml_idle{n}01.anim) and the key of AnimationMappingItem.BattleIdle.
    /// </summary>
    public enum TakeWeaponPose
    {
        None = 0,
        OneHand = 1,
        TwoHanded = 2,
        BothHands = 3,
        Bow = 4,
    }
}
