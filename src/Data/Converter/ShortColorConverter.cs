using System;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a Color in its short form, the text "#RRGGBBAA" that the tables use too, and reads
    /// it back.
    /// </summary>
    public class ShortColorConverter : Newtonsoft.Json.JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            Color32 c = value;
            writer.WriteValue(string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a));
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = ((string)reader.Value).Trim().TrimStart('#');
            var value = uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }
    }
}
