namespace Fenratro.Data
{
    /// <summary>
    /// The book a character is studying: its experience so far and the experience that masters it.
    /// </summary>
    public interface ILearningSkillNode
    {
        int CurrentExp { get; }

        int MaxExp { get; }
    }
}
