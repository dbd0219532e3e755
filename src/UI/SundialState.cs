namespace Fenratro.UI
{
    public enum SundialState
    {
        // 0 is the ordinary state of an hour cell.
        Confirm = 1,
    }
}
