namespace Fenratro.Data
{
    public enum SkillNodeType
    {
        Active,
        Passive,
        Operative,
        PropertyAdd,

        // The active skills, under the name CharacterEventHandler uses for shortcut bookkeeping;
        // SkillTreeItem keeps lists for the four types above only.
        Skill = Active,
    }
}
