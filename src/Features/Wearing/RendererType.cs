namespace Fenratro.Features.Wearing
{
    /// <summary>
    /// A renderer of the avatar; the name is its child object's. Names with a 0 are the base parts.
    /// </summary>
    public enum RendererType
    {
        none,
        head0,
        hair,
        body0,
        body,
        feet0,
        feet,
        foot0,
        foot,
    }
}
