using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Resource
{
    /// <summary>
    /// Maps asset paths to asset bundles and loads and unloads the bundles.
    /// </summary>
    public interface IBundleManager : IDisposable
    {
        string GetBundleName(string path);

        AssetBundle LoadBundle(string bundleName);

        Task<AssetBundle> LoadBundleAsync(string bundleName);

        void UnloadBundle(string bundleName, bool unloadAllLoadedObjects = true);

        string[] GetAllBundleReferenceCount();

        bool HasResource(string path);
    }
}
