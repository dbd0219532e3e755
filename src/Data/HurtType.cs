namespace Fenratro.Data
{
    /// <summary>
    /// A kind of damage. The "Hurt{n}" strings name it; values 7 to 10 are the bagua damage bonuses
    /// (WgInventoryTip), which no weapon or skill of the data deals.
    /// </summary>
    public enum HurtType
    {
        // The kind bare hands deal (BattleUnit.WeaponCheck).
        Plain = 0,
        Sword = 1,
    }
}
