namespace Fenratro.Battle
{
    /// <summary>
    /// How far a debuff has built up.
    /// </summary>
    public enum Accumulate
    {
        // Ordered: WgBuffers shows a debuff whose level is above None.
        None = 0,
        Half = 1,
        All = 2,
    }
}
