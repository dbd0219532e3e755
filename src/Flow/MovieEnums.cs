namespace Fenratro.Flow
{
    /// <summary>
    /// What a movie's positions are relative to.
    /// </summary>
    public enum ReferencePoint
    {
        None,
        Player,
        EventBox,
    }

    public enum ObjectMode
    {
        LogicODisplayX,
        LogicOnly,
    }

    public enum TransformType
    {
        Move,
    }
}
