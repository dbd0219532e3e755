namespace Fenratro.Data
{
    public enum BufferOrder
    {
        Zero,
    }

    /// <summary>
    /// How a buffer acts over time: Continued applies its change once for its whole duration,
    /// Unlimited never runs out.
    /// </summary>
    public enum BufferTimimg
    {
        // 0 is the ordinary kind, which acts on every event and runs out.
        Continued = 1,
        Unlimited = 2,
    }

    /// <summary>
    /// How a buffer amount is read: Percent is a share of the maximum or of the current value.
    /// </summary>
    public enum ArithmeticType
    {
        // 0 adds the amount as it is.
        Percent = 1,
    }
}
