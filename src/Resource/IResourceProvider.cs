/*
 * Declares loading of assets, bytes and scenes by path, in blocking and Task forms, with unloading
 * by path or in full, a presence check, bundle reference counts and Reset.
 */
using System;
using System.Threading.Tasks;
using Object = UnityEngine.Object;

namespace Fenratro.Resource
{
    /// <summary>
    /// Loads assets, bytes and scenes by path.
    /// </summary>
    public interface IResourceProvider
    {
        T Load<T>(string path) where T : Object;

        Task<T> LoadAsync<T>(string path) where T : Object;

        byte[] LoadBytes(string path);

        Task<bool> LoadSceneAsync(string path);

        void Unload(string path);

        void Unload();

        bool CheckHasResource(string path);

        string[] GetAllBundleReferenceCount();

        void Reset(ICoroutineRunner runner, Mod.IModManager modManager, params Type[] dontCatchType);
    }
}
