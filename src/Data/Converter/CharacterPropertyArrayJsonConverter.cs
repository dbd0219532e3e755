using System;
using Fenratro.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes the Base of every stat as {"HP":120,"MaxHP":150,…} and reads it back (into the
    /// existing array when there is one, so its handlers stay). Extra is not kept, as in
    /// CharacterPropertyArrayFormatter.
    /// </summary>
    public class CharacterPropertyArrayJsonConverter : Newtonsoft.Json.JsonConverter<CharacterPropertyArray>
    {
        public override void WriteJson(JsonWriter writer, CharacterPropertyArray value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            foreach (var member in EnumCacheFor<CharacterProperty>.Members)
            {
                writer.WritePropertyName(member.name);
                writer.WriteValue(value[member.value]?.Base ?? 0);
            }
            writer.WriteEndObject();
        }

        public override CharacterPropertyArray ReadJson(JsonReader reader, Type objectType, CharacterPropertyArray existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var result = existingValue ?? new CharacterPropertyArray();
            foreach (var pair in JObject.Load(reader))
            {
                CharacterProperty key;
                if (Enum.TryParse(pair.Key, out key) && pair.Value.Type == JTokenType.Integer)
                {
                    result[key].Base = pair.Value.Value<int>();
                }
            }
            return result;
        }
    }
}
