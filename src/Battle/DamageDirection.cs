namespace Fenratro.Battle
{
    /// <summary>
    /// Given to battle scripts as "Direction". No file names a member yet.
    /// </summary>
    public enum DamageDirection
    {
    }
}
