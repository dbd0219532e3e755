using Newtonsoft.Json;
using Fenratro.Data.Converter;

namespace Fenratro.Data.Graph
{
    /// <summary>
    /// Reads a talent tree file: a node's Item is a TalentItem id, Postion is {"x","y","z"}.
    /// </summary>
    public class TalentTreeSerializerSettings : JsonSerializerSettings
    {
        public TalentTreeSerializerSettings(IDataProvider data)
        {
            Converters.Add(new ItemIdConverter<TalentItem>(data));
            Converters.Add(new Fenratro.Data.Converter.Vector3Converter());
        }
    }
}
