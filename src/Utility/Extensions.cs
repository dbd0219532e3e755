using System;
using System.IO;
using System.Reflection;
using Fenratro.Resource;
using Newtonsoft.Json;

namespace Fenratro.Utility
{
    public static class Extensions
    {
        public static bool HasAttribute<T>(this Type type) where T : Attribute
        {
            return type.IsDefined(typeof(T), true);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The text of a resource (a byte order mark is dropped), or null when no provider has it.
        /// </summary>
        public static string LoadString(this IResourceProvider resource, string path)
        {
            var bytes = resource.LoadBytes(path);
            if (bytes == null)
                return null;
            using (var reader = new StreamReader(new MemoryStream(bytes), true))
                return reader.ReadToEnd();
        }

        public static T LoadJsonObject<T>(this IResourceProvider resource, string path, JsonSerializerSettings settings = null)
        {
            var text = resource.LoadString(path);
            if (text == null)
                return default(T);
            return JsonConvert.DeserializeObject<T>(text, settings);
        }
    }
}
