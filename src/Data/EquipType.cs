namespace Fenratro.Data
{
    /// <summary>
    /// An equipment slot of a character.
    /// </summary>
    public enum EquipType
    {
        // Slots start at 1: WgUnitProfile maps its first equipment button to (EquipType)1.
        MajorWeapon = 1,
        MinorWeapon,
        Cloth,
        Jewelry,
        Fashion,
        Book,
        // Only slots from Accessory1 onward add their items' buffs in battle (BattleTemplate).
        Accessory1,
    }
}
