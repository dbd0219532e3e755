/*
 * Converts a Vector2 to the compact string "x,y" and back, using the invariant culture in both
 * directions so that a comma decimal separator never splits a number.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a Vector2 in its short form, the text "x,y", and reads it back.
    /// </summary>
    public class ShortVector2Converter : Newtonsoft.Json.JsonConverter<Vector2>
    {
        public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
        {
            writer.WriteValue(string.Format(CultureInfo.InvariantCulture, "{0},{1}", value.x, value.y));
        }

        public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Only the first two parts are read, so "1.5,-2" gives (1.5, -2). A non-string token
            // fails the cast, and fewer than two parts throws.
            var parts = ((string)reader.Value).Split(',');
            return new Vector2(
                float.Parse(parts[0], CultureInfo.InvariantCulture),
                float.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
