using System;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a Vector3 in its short form, the text "x,y,z" that the tables use too, and reads it
    /// back.
    /// </summary>
    public class ShortVector3Converter : Newtonsoft.Json.JsonConverter<Vector3>
    {
        public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
        {
            writer.WriteValue(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", value.x, value.y, value.z));
        }

        public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var parts = ((string)reader.Value).Split(',');
            return new Vector3(
                float.Parse(parts[0], CultureInfo.InvariantCulture),
                float.Parse(parts[1], CultureInfo.InvariantCulture),
                float.Parse(parts[2], CultureInfo.InvariantCulture));
        }
    }
}
