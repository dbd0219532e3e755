using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// The talent values drawn on the radar chart, each up to Max.
    /// </summary>
    public interface ITalnetRadar
    {
        EnumDictionary<TalentProperty, int> Values { get; }

        int Max { get; }
    }
}
