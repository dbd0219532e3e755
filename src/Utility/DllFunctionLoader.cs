/*
 * Loads native functions from DLLs in the Plugins folder under Application.dataPath and wraps each
 * one as a delegate of type T. It keeps one module handle per DLL name in a static dictionary.
 */
using System;
using System.Runtime.InteropServices;

using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Utility
{
	public class DllFunctionLoader
	{
		[DllImport("Kernel32.dll")]
		private static extern System.IntPtr LoadLibrary(string path);

		[DllImport("Kernel32.dll")]
		private static extern System.IntPtr GetProcAddress(System.IntPtr hModule, string procName);

		private static Dictionary<string, System.IntPtr> loadedLibrary = new Dictionary<string, System.IntPtr>();

		public static T LoadFunction<T>(string dllName, string functionName)
		{
			if (!loadedLibrary.ContainsKey(dllName))
			{
				// For dllName "Foo" this builds dataPath + "/Plugins/Foo.dll". The handle is
				// cached whatever LoadLibrary returns, so later calls reuse it without loading
				// again.
				var s = Application.dataPath + "/Plugins/" + dllName + ".dll";
				Logger.Log("Load " + s);
				var p = LoadLibrary(s);
				loadedLibrary.Add(dllName, p);
			}

			if (loadedLibrary.TryGetValue(dllName, out var prt))
			{
				var add = GetProcAddress(prt, functionName);
				var t = (T)(object)Marshal.GetDelegateForFunctionPointer(add, typeof(T));
				if(t != null)
					Logger.Log(dllName + "." + functionName + " = " + add);
				return t;
			}
			return default;
		}
	}
}
