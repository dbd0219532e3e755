namespace Fenratro.Data
{
    /// <summary>
    /// A skill book: its id and the node its tree starts from.
    /// </summary>
    public interface ISkillTree
    {
        string Id { get; }

        SkillNodeItem FirstSkill { get; }
    }
}
