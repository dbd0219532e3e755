namespace Fenratro.Data
{
    /// <summary>
    /// A value that talents add up (TalentData.Values, each up to its Max), drawn on the talent
    /// radar (Hexagonal), a corner each in the corners' order: left, top-left, top-right, right,
    /// bottom-right, bottom-left.
    /// </summary>
    public enum TalentProperty
    {
        Speed,
        Strength,
        Defense,
        Technique,
        Insight,
        Endurance,
    }
}
