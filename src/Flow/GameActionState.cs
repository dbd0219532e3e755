namespace Fenratro.Flow
{
    /// <summary>
    /// Create/remove states that a movie handles beyond a node's own Create and Remove.
    /// </summary>
    public static class GameActionState
    {
        /// <summary>
        /// Creates the NPC before the movie starts and keeps it hidden until its turn.
        /// </summary>
        public const CreateRemoveAction.ObjectState CreateAllAndHide = (CreateRemoveAction.ObjectState)2;
    }
}
