/*
 * Converts objects assignable to T to and from JSON objects tagged with a "Type" member holding
 * the concrete class name. Reading finds that name among GetClassTypes(), creates the class and
 * fills it from the other members. Writing puts the tag first and leaves the remaining members to
 * ObjectJsonConverter.WriteMembers.
 */
using System;
using System.Linq;
using Fenratro.Data.Converter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenratro.Utility
{
    /// <summary>
    /// Reads and writes objects of T whose concrete class is one of GetClassTypes(): the JSON
    /// object carries "Type" (the class name) beside the object's own members.
    /// </summary>
    public abstract class InheritedClassJsonConverter<T> : JsonConverter
    {
        private const string TypeProperty = "Type";

        protected abstract Type[] GetClassTypes();

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var json = JObject.Load(reader);
            var name = json[TypeProperty]?.ToString();
            // Classes are matched by short name, so the first listed type with that name wins; a
            // missing tag gives null and so the exception.
            var type = GetClassTypes().FirstOrDefault(t => t.Name == name);
            if (type == null)
            {
                throw new JsonSerializationException("Unknown " + typeof(T).Name + " type " + (name ?? "(none)") + " at " + reader.Path);
            }
            // The true argument lets a non-public parameterless constructor be used.
            var value = Activator.CreateInstance(type, true);
            // The tag is removed so Populate does not treat it as a member of the object.
            json.Remove(TypeProperty);
            serializer.Populate(json.CreateReader(), value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var json = new JObject { [TypeProperty] = value.GetType().Name };
            ObjectJsonConverter.WriteMembers(json, value, serializer);
            json.WriteTo(writer);
        }
    }
}
