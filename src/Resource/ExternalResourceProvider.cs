using System.IO;
using UnityEngine;

namespace Fenratro.Resource
{
    /// <summary>
    /// Loads files from disk: the current mod's folder first, then the working folder. Text and
    /// bytes come as TextAssets; other asset types are left to the next provider.
    /// </summary>
    public class ExternalResourceProvider : ObjectResourceProvider
    {
        private Mod.IModManager modManager;

        public ExternalResourceProvider(ICoroutineRunner runner, Mod.IModManager modManager) : base(runner)
        {
            this.modManager = modManager;
        }

        private string FindFile(string path)
        {
            string modPath = modManager.GetCurrentModPath();
            if (!string.IsNullOrEmpty(modPath) && File.Exists(Path.Combine(modPath, path)))
                return Path.Combine(modPath, path);
            return File.Exists(path) ? path : null;
        }

        public override T Load<T>(string path)
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
                return null;
            string file = FindFile(path);
            if (file == null)
                return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) } as T;
        }

        public override byte[] LoadBytes(string path)
        {
            string file = FindFile(path);
            return file == null ? null : File.ReadAllBytes(file);
        }

        public override bool CheckHasResource(string path)
        {
            return FindFile(path) != null;
        }
    }
}
