namespace Fenratro.Data
{
    public enum ConditionType
    {
        None,
        Property,
        Talent,
        InventoryItem,
        TalentType,
        Ask,
    }
}
