using Fenratro.Data.Converter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Fenratro.Battle
{
    /// <summary>
    /// Reads a battle config file: vectors in their short "x,y,z" form, enums by name or number,
    /// and lists replaced rather than appended to the defaults.
    /// </summary>
    public class BattleConfigSerializerSettings : JsonSerializerSettings
    {
        public BattleConfigSerializerSettings()
        {
            Converters.Add(new ShortVector3Converter());
            Converters.Add(new StringEnumConverter());
            ObjectCreationHandling = ObjectCreationHandling.Replace;
            MissingMemberHandling = MissingMemberHandling.Ignore;
        }
    }
}
