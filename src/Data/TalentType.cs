namespace Fenratro.Data
{
    /// <summary>
    /// A talent tree; the name also names the tree file "Talent/{type}_TalentTree".
    /// </summary>
    public enum TalentType
    {
        // Contiguous from 0: WgUnitInformation uses index i as (TalentType)i and loops Fast..AllAround.
        Fast = 0,
        AllAround = 1,
    }
}
