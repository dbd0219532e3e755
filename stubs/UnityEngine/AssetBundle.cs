// Stand-in for the Unity engine's asset bundles and asynchronous loads. Bundles are engine files that
// cannot be read here: loading one gives null, as the engine does for a file it cannot open.
using System;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => null;

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => AsyncOperation.Finish(new AssetBundleCreateRequest());

        public bool Contains(string name) => false;

        public T LoadAsset<T>(string name) where T : Object => null;

        public AssetBundleRequest LoadAssetAsync(string name, Type type) => AsyncOperation.Finish(new AssetBundleRequest());

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));

        public void Unload(bool unloadAllLoadedObjects) => Engine.DestroyNow(this);
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleRequest : ResourceRequest { }

    public static partial class Resources
    {
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => AsyncOperation.Finish(new ResourceRequest { asset = Load<T>(path) });

        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Finish(new AsyncOperation());
    }
}
