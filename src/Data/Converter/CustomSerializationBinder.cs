using System;
using Newtonsoft.Json.Serialization;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes type names without their assembly and reads them from the game's own assembly first,
    /// so JSON written by another build (the editor's assembly) still finds the game's types.
    /// </summary>
    public class CustomSerializationBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return typeof(CustomSerializationBinder).Assembly.GetType(typeName)
                ?? base.BindToType(assemblyName, typeName);
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = serializedType.FullName;
        }
    }
}
