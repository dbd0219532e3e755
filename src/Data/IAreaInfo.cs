namespace Fenratro.Data
{
    /// <summary>
    /// An area of the world on the map.
    /// </summary>
    public interface IAreaInfo : IMapInfoBase
    {
    }
}
