namespace Fenratro.Data
{
    /// <summary>
    /// A teleport point on the map.
    /// </summary>
    public interface ITeleporterInfo : IMapInfoBase
    {
    }
}
