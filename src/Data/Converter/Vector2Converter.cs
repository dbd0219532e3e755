/*
 * Converts a Vector2 to a JSON object with only x and y, written token by token, and reads such an
 * object back while tolerating missing or differently cased members.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a Vector2 as {"x":…,"y":…} (the engine type's other properties would loop), and
    /// reads it back.
    /// </summary>
    public class Vector2Converter : Newtonsoft.Json.JsonConverter<Vector2>
    {
        public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value.x);
            writer.WritePropertyName("y");
            writer.WriteValue(value.y);
            writer.WriteEndObject();
        }

        public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null keeps the value already in the target rather than producing a zero
                // vector.
                return existingValue;
            }
            var obj = JObject.Load(reader);
            // Names match in any case and a missing axis becomes 0, so {"X":3} reads as (3, 0).
            return new Vector2(
                obj.GetValue("x", StringComparison.OrdinalIgnoreCase)?.Value<float>() ?? 0f,
                obj.GetValue("y", StringComparison.OrdinalIgnoreCase)?.Value<float>() ?? 0f);
        }
    }
}
