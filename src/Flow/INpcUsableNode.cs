namespace Fenratro.Flow
{
    /// <summary>
    /// A node that acts on one NPC, named by its id.
    /// </summary>
    public interface INpcUsableNode
    {
        string GetNpcId();
    }
}
