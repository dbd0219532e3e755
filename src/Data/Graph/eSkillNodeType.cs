namespace Fenratro.Data.Graph
{
    /// <summary>
    /// The state of a node in a skill or talent tree.
    /// </summary>
    public enum eSkillNodeType
    {
        // 0 is a node not yet learned, so a new node is not Clicked.
        Clicked = 1,
    }
}
