namespace Fenratro.Battle
{
    /// <summary>
    /// A skill shortcut slot.
    /// </summary>
    public enum SkillSlot
    {
        // The sixth slot, index 5: older saves hold six shortcuts (CharacterEventHandler copies 0..5).
        Battle06Key = 5,
    }
}
