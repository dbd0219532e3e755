/*
 * Converts a Vector3 to a JSON object holding only x, y and z and back again. Reading accepts any
 * casing, and missing members become zero.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a Vector3 as {"x":…,"y":…,"z":…} (the engine type's other properties would loop),
    /// and reads it back. Not the table cell converter Fenratro.Data.Vector3Converter.
    /// </summary>
    public class Vector3Converter : Newtonsoft.Json.JsonConverter<Vector3>
    {
        /// <summary>
        /// Each axis is written as its own token, so no other member of the engine type reaches the
        /// output.
        /// </summary>
        public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value.x);
            writer.WritePropertyName("y");
            writer.WriteValue(value.y);
            writer.WritePropertyName("z");
            writer.WriteValue(value.z);
            writer.WriteEndObject();
        }

        public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null returns the value already held by the target instead of a zero
                // vector.
                return existingValue;
            }
            var obj = JObject.Load(reader);
            // Each axis is looked up ignoring case and defaults to 0 when absent, so {"x":1,"Z":2}
            // reads as (1, 0, 2).
            return new Vector3(
                obj.GetValue("x", StringComparison.OrdinalIgnoreCase)?.Value<float>() ?? 0f,
                obj.GetValue("y", StringComparison.OrdinalIgnoreCase)?.Value<float>() ?? 0f,
                obj.GetValue("z", StringComparison.OrdinalIgnoreCase)?.Value<float>() ?? 0f);
        }
    }
}
