namespace Fenratro.UI
{
    /// <summary>
    /// The loop scroll list that runs top to bottom.
    /// </summary>
    public class UILoopVerticalScrollRect : UILoopScrollRect
    {
    }
}
