/*
 * Serves MoonSharp Lua sources from an in-memory cache. ScriptFileExists reads name plus ".txt"
 * under the battle buff script path through the resource provider and caches the text; LoadFile
 * returns only cached text, so a module must be checked before it loads.
 */
using System.Collections.Generic;
using UnityEngine;

using Fenratro.Utility;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace Fenratro.Resource
{
	public class LuaScriptLoader : ScriptLoaderBase
	{
		IResourceProvider resource;

		public LuaScriptLoader(IResourceProvider resource)
		{
			this.resource = resource;
			// With the single pattern "?", a required module name is looked up exactly as given.
			ModulePaths = new string[] { "?" };
		}

		private Dictionary<string, string> cache = new Dictionary<string, string> { };

		public override object LoadFile(string file, Table globalContext)
		{
			if (cache.ContainsKey(file) == false)
			{
				// An uncached name yields an empty chunk instead of an error.
				return string.Empty;
			}
			if (file == "helper")
				return string.Empty;
			return cache[file];
		}

		public override bool ScriptFileExists(string name)
		{
			string path = GameConfig.BattleBuffScriptPath + name + ".txt";
			string script = resource.LoadString(path);
			if (string.IsNullOrEmpty(script))
			{
				return false;
			}

			if (cache.ContainsKey(name))
			{
				return true;
			}

			cache.Add(name, script);
			return true;
		}
	}
}
