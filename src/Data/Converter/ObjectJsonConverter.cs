/*
 * Converts values of one base type to and from JSON by tagging each object with an integer key
 * from the given map. Reading loads the whole object, uses the "Type" key to choose the concrete
 * class, creates it, removes the key and lets the serializer populate the remaining members.
 * Writing looks up the key by searching the map for the value's exact class, then builds the
 * members through WriteMembers rather than handing the same value back to the serializer, which
 * could pick this converter for it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Reads and writes objects of a base type whose concrete class is told by a number: the JSON
    /// object carries "Type" (the key of the class in the map) beside the object's own members,
    /// e.g. {"Type": 101, "time": 0.5, ...}.
    /// </summary>
    public class ObjectJsonConverter : JsonConverter
    {
        public const string TypeProperty = "Type";

        private readonly Type baseType;
        /// <summary>
        /// Keys are the numbers stored in JSON. If a class appears under several keys, WriteJson
        /// writes whichever key FirstOrDefault meets first in the dictionary's enumeration order.
        /// </summary>
        private readonly Dictionary<int, Type> types;

        public ObjectJsonConverter(Type baseType, Dictionary<int, Type> types)
        {
            this.baseType = baseType;
            this.types = types;
        }

        public override bool CanConvert(Type objectType)
        {
            // Any subclass is accepted, even one missing from the map. Such a value is written
            // without a Type key, and ReadJson then rejects it.
            return baseType.IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var json = JObject.Load(reader);
            var id = json[TypeProperty];
            // A missing key, a key that is not an integer (for example the string "101"), or a
            // number absent from the map all end in this exception.
            if (id == null || id.Type != JTokenType.Integer || !types.TryGetValue(id.Value<int>(), out var type))
            {
                throw new JsonSerializationException("Unknown " + baseType.Name + " type " + (id?.ToString() ?? "(none)") + " at " + reader.Path);
            }
            // Passing true lets a non-public parameterless constructor be used.
            var value = Activator.CreateInstance(type, true);
            // Removed before Populate so that a member named Type is never filled from the tag.
            json.Remove(TypeProperty);
            serializer.Populate(json.CreateReader(), value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var type = value.GetType();
            var json = new JObject();
            // A class that is not a map value yields the default pair, whose Value is null, so no
            // Type key is written.
            var entry = types.FirstOrDefault(t => t.Value == type);
            if (entry.Value != null)
            {
                json[TypeProperty] = entry.Key;
            }
            WriteMembers(json, value, serializer);
            json.WriteTo(writer);
        }

        /// <summary>
        /// The object's serialized members, each written with the serializer's own settings and
        /// converters.
        /// </summary>
        internal static void WriteMembers(JObject json, object value, JsonSerializer serializer)
        {
            // A type that resolves to a non-object contract, such as a primitive or a collection,
            // adds no members.
            if (!(serializer.ContractResolver.ResolveContract(value.GetType()) is JsonObjectContract contract))
            {
                return;
            }
            foreach (var property in contract.Properties.Where(p => !p.Ignored && p.Readable))
            {
                var member = property.ValueProvider.GetValue(value);
                if (member == null && serializer.NullValueHandling == NullValueHandling.Ignore)
                {
                    continue;
                }
                // A member with its own converter is serialized by JsonConvert with that converter
                // alone, and the text is parsed back into a token. Every other member goes through
                // this serializer.
                json[property.PropertyName] = member == null ? JValue.CreateNull()
                    : property.Converter != null ? JToken.Parse(JsonConvert.SerializeObject(member, property.Converter))
                    : JToken.FromObject(member, serializer);
            }
        }
    }
}
