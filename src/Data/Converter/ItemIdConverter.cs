using System;
using Newtonsoft.Json;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a row as its Id and reads it back from its table; an id the table lacks reads as
    /// null (and is logged).
    /// </summary>
    public class ItemIdConverter<T> : Newtonsoft.Json.JsonConverter<T> where T : Item
    {
        private readonly IDataProvider data;

        public ItemIdConverter(IDataProvider data)
        {
            this.data = data;
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(value.Id);
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var id = reader.Value as string;
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            var item = data?.Get<T>(id);
            if (item == null)
            {
                Logger.LogError($"找不到 ID = {id} 的 {typeof(T).Name}");
            }
            return item;
        }
    }
}
