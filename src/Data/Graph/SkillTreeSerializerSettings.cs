using Newtonsoft.Json;
using Fenratro.Data.Converter;

namespace Fenratro.Data.Graph
{
    /// <summary>
    /// Reads a skill tree file: a node's Item is a SkillNodeItem id, Postion is {"x","y","z"}.
    /// </summary>
    public class SkillTreeSerializerSettings : JsonSerializerSettings
    {
        public SkillTreeSerializerSettings(IDataProvider data)
        {
            Converters.Add(new ItemIdConverter<SkillNodeItem>(data));
            Converters.Add(new Fenratro.Data.Converter.Vector3Converter());
        }
    }
}
