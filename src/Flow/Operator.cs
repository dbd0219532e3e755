namespace Fenratro.Flow
{
    /// <summary>
    /// A comparison; GreaterThen and LessThen include equality.
    /// </summary>
    public enum Operator
    {
        // GreaterThen is the default, for conditions written without an operator.
        GreaterThen,
        Equal,
        LessThen,
        NotEqual,
    }
}
