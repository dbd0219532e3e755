using System;
using Fenratro.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes the equipment as {"MajorWeapon":{…},"Book":{…}}, the slots that hold something, and
    /// reads it back.
    /// </summary>
    public class CharacterEquipArrayJsonConverter : Newtonsoft.Json.JsonConverter<CharacterEquipArray>
    {
        public override void WriteJson(JsonWriter writer, CharacterEquipArray value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            foreach (var member in EnumCacheFor<EquipType>.Members)
            {
                var equip = value[member.value];
                if (equip != null)
                {
                    writer.WritePropertyName(member.name);
                    serializer.Serialize(writer, equip);
                }
            }
            writer.WriteEndObject();
        }

        public override CharacterEquipArray ReadJson(JsonReader reader, Type objectType, CharacterEquipArray existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var result = existingValue ?? new CharacterEquipArray();
            foreach (var pair in JObject.Load(reader))
            {
                EquipType key;
                if (Enum.TryParse(pair.Key, out key))
                {
                    result[key] = pair.Value.ToObject<InventoryEx>(serializer);
                }
            }
            return result;
        }
    }
}
