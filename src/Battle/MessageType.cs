namespace Fenratro.Battle
{
    /// <summary>
    /// The kind of a battle message, which decides what shows over the unit (BattleController.Print).
    /// </summary>
    public enum MessageType
    {
        Normal,
        Heal,
        Mana,
        Critical,
        Debuff,
        Release,
        Combo,
        Trick,
        Dodge,
        Message,
    }
}
