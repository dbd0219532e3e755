// Stand-in for two MoonSharp calls the game makes that the served MoonSharp package lacks: code is
// loaded once at an address, and each closure made from it runs with its own environment table.
// Both hand on to MoonSharp's Script.LoadString.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MoonSharp.Interpreter
{
    public static class ScriptExtensions
    {
        private static readonly ConditionalWeakTable<Script, List<KeyValuePair<string, string>>> Codes =
            new ConditionalWeakTable<Script, List<KeyValuePair<string, string>>>();

        public static int LoadAddress(this Script script, string code, string name = null)
        {
            var codes = Codes.GetOrCreateValue(script);
            codes.Add(new KeyValuePair<string, string>(code, name));
            return codes.Count - 1;
        }

        /// <summary>A function of the code at the address whose globals are the table.</summary>
        public static DynValue MakeClosure(this Script script, int address, Table environment)
        {
            var code = Codes.GetOrCreateValue(script)[address];
            return script.LoadString(code.Key, environment, code.Value);
        }
    }
}
