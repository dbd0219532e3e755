/*
 * Loads resources in two ways. BuiltinResourceProvider goes through Unity Resources and caches
 * each result by path. BundleManagerBySheet is a lazily built singleton that reads a bundle sheet,
 * stored as JSON or LZ4 MessagePack, mapping asset paths to bundle names and dependency lists. It
 * loads bundle files from AssetBundlePath and keeps one LoadedBundleReference per bundle in the
 * loaded dictionary. Loading a bundle also loads its dependencies and adds a reference to each
 * one. UnloadBundle subtracts one from the bundle and from each dependency, and unloads any that
 * reach zero. The sync and async paths share that dictionary: an async entry holds an
 * AssetBundleCreateRequest until SetBundle moves the finished bundle into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;
using MessagePack;
using System.IO;
using Fenratro.Resources;

using Debug = UnityEngine.Debug;
using UniRx.Async;

namespace Fenratro.Resource
{
    public class BuiltinResourceProvider : ObjectResourceProvider
    {
        /// <summary>
        /// Keyed by the path as passed, extension included, and it stores null results too, so a
        /// path that failed to load keeps returning null without another Resources call.
        /// </summary>
        private Dictionary<string, UnityEngine.Object> Loaded = new Dictionary<string, UnityEngine.Object>();
        private Dictionary<string, ResourceRequest> Loading = new Dictionary<string, ResourceRequest>();

        public BuiltinResourceProvider(ICoroutineRunner runner) : base(runner) { }

        public override T Load<T>(string path)
        {
            string asset = WithoutExtension(path);

            // A cached entry is cast to T, so asking for the same path with an unrelated type
            // returns null.
            if (Loaded.ContainsKey(path))
            {
                return Loaded[path] as T;
            }
            // Resources.Load is given the path without its extension, while the cache key keeps
            // it.
            var x = UnityEngine.Resources.Load<T>(asset);
            Loaded.Add(path, x);
            return x;
        }

        public override async Task<T> LoadAsync<T>(string path)
        {
            if (Loaded.ContainsKey(path))
            {
                return Loaded[path] as T;
            }
            var request = UnityEngine.Resources.LoadAsync<T>(WithoutExtension(path));
            if (request == null)
            {
                // A null request is cached as null, so later calls for this path return null
                // straight from the cache.
                Loaded.Add(path, null);
                return default(T);
            }

            await request;

            // Checked again because another call for the same path may have finished during the
            // await, and Dictionary.Add throws on a duplicate key.
            if (!Loaded.ContainsKey(path))
                Loaded.Add(path, request.asset);

            return request.asset as T;
        }

        /// <summary>
        /// Resources wants the path without extension, so "ui/icon.png" is loaded as "ui/icon"
        /// while the cache key keeps ".png".
        /// </summary>
        private static string WithoutExtension(string path)
        {
            int index = path.LastIndexOf('.');
            string asset = path;
            if (index != -1)
                asset = path.Substring(0, index);
            return asset;
        }
    }

    public class BundleManagerBySheet : IBundleManager, IDisposable
    {
        private AssetBundleSheet bundleSheet;

        private static BundleManagerBySheet _bundleManager;

        /// <summary>
        /// Bundle names are appended to this prefix with no separator added between them.
        /// </summary>
        public readonly string AssetBundlePath = GameConfig.AssetBundlePath;

        /// <summary>
        /// One entry per bundle name. An entry created by LoadAsync has a null Bundle until its
        /// request completes and SetBundle runs.
        /// </summary>
        private Dictionary<string, LoadedBundleReference> loaded = new Dictionary<string, LoadedBundleReference>();

        private Dictionary<string, AssetBundleCreateRequest> awaiters = new Dictionary<string, AssetBundleCreateRequest>();

        private BundleManagerBySheet()
        {
            if (File.Exists(GameConfig.AssetBundleSheet))
            {
                byte[] bytes = File.ReadAllBytes(GameConfig.AssetBundleSheet);
                // A first byte of '{' selects JSON; anything else is read as LZ4-compressed
                // MessagePack.
                if (bytes[0] == '{')
                {
                    bundleSheet = JsonConvert.DeserializeObject<AssetBundleSheet>(Encoding.UTF8.GetString(bytes));
                }
                else
                {
                    bundleSheet = LZ4MessagePackSerializer.Deserialize<AssetBundleSheet>
                                (bytes, MessagePack.Resolvers.ContractlessStandardResolverAllowPrivate.Instance);
                }
            }
            else
            {
                Logger.LogError(GameConfig.AssetBundleSheet + "檔案不存在，此為正式遊戲必要檔案。在編輯器中看到此訊息可不理會。");
                // A null sheet makes Instance discard this object.
                bundleSheet = null;
            }
        }

        ~BundleManagerBySheet()
        {
        }

        /// <summary>
        /// 無初始化開啟
        /// 有 GameConfig.AssetBundleSheet 存在才會有東西
        /// </summary>
        /// <returns></returns>
        public static BundleManagerBySheet Instance()
        {
            // When the sheet is missing, the instance is dropped, so each later call tries to read
            // the file again and returns null.
            if (_bundleManager == null)
                _bundleManager = new BundleManagerBySheet();
            if (_bundleManager.bundleSheet == null)
                _bundleManager = null;

            return _bundleManager;
        }

        public static async Task PreLoad()
        {
            var manager = Instance();
            if (manager != null)
                await manager.PreloadBundles();
        }

        private async Task PreloadBundles()
        {
            List<Task<AssetBundle>> tasks = new List<Task<AssetBundle>>();
            if (bundleSheet != null)
            {
                foreach (var bundle in bundleSheet.BundleList)
                {
                    // Only bundles larger than AssetBundlePreloadSizeMB are preloaded. LoadAsync
                    // adds its entry to loaded before its first await, so the count check sees the
                    // bundles started earlier in this loop. Example: with a limit of 10 and 3
                    // already loaded, at most 7 more are started. Dependencies are not loaded by
                    // this loop.
                    if (bundle.Value.FileSizeMB > GameConfig.AssetBundlePreloadSizeMB
                        && loaded.Count < GameConfig.AssetBundleMaxCount)
                    {
                        tasks.Add(LoadAsync(bundle.Key));
                    }
                }
                await Task.WhenAll(tasks);
            }
            Logger.Log("預載 Bundles 載入完畢.");
        }

        public string GetBundleName(string path)
        {
            if (bundleSheet == null)
                return null;
            return bundleSheet.GetBundleName(path);
        }

        private void LoadAllDependencies(string bundleName)
        {
            // A dependency that is already loaded gets one more reference, and SetBundle moves in
            // its bundle if an async request had been holding it. A new dependency starts at a
            // count of 1, and only in that case is bundleName recorded in ReferencedBy.
            var dependency = bundleSheet.GetAllDependencies(bundleName);
            foreach (string b in dependency)
            {
                if (loaded.ContainsKey(b))
                {
                    loaded[b].AddReference(bundleName);
                    loaded[b].SetBundle();
                }
                else
                {
                    var ab = AssetBundle.LoadFromFile(AssetBundlePath + b);
                    if (ab != null)
                    {
                        LoadedBundleReference lb = new LoadedBundleReference(ab);
                        lb.ReferencedBy.Add(bundleName);
                        loaded.Add(b, lb);
                    }
                }
            }
        }


        public AssetBundle LoadBundle(string bundleName)
        {
            if (bundleSheet == null)
                return null;

            // Dependencies are handled before the bundle itself, and all dictionary changes happen
            // under the lock on loaded. An existing entry gains one reference. A new file that
            // fails to load adds nothing, which makes the final lookup return null.
            lock (loaded)
            {
                LoadAllDependencies(bundleName);
                if (loaded.ContainsKey(bundleName))
                {
                    loaded[bundleName].AddReference(bundleName);
                    loaded[bundleName].SetBundle();
                }
                else
                {
                    var ab = AssetBundle.LoadFromFile(AssetBundlePath + bundleName);
                    if (ab != null)
                        loaded.Add(bundleName, new LoadedBundleReference(ab));
                }
            }
            LoadedBundleReference reference;
            if (!loaded.TryGetValue(bundleName, out reference))
                return null;
            return reference.Bundle;
        }

        public async Task<AssetBundle> LoadBundleAsync(string bundleName)
        {
            if (bundleSheet == null)
                return null;

            // Each dependency is awaited in the sheet's order before the bundle, and every
            // LoadAsync call adds a reference.
            string[] dependency = bundleSheet.GetAllDependencies(bundleName);
            for (int i = 0, l = dependency.Length; i < l; i++)
                await LoadAsync(dependency[i]);

            return await LoadAsync(bundleName);
        }

        private async Task<AssetBundle> LoadAsync(string bundleName)
        {
            if (string.IsNullOrEmpty(bundleName))
                return null;

            LoadedBundleReference lb = null;
            // Example: a first call adds an entry with a count of 1 and a pending request. A
            // second call made before the request finishes raises the count to 2 and awaits that
            // same request. Once the bundle is set, later calls return it from inside the lock.
            lock (loaded)
            {
                if (loaded.ContainsKey(bundleName))
                {
                    lb = loaded[bundleName];
                    lb.AddReference(bundleName);
                    //已經讀進來
                    if (lb.Bundle != null)
                    {
                        return lb.Bundle;
                    }
                }
                else
                {
                    AssetBundleCreateRequest abcr = null;
                    abcr = AssetBundle.LoadFromFileAsync(AssetBundlePath + bundleName);
                    lb = new LoadedBundleReference(bundleName, abcr);
                    loaded.Add(bundleName, lb);
                }
            }
            if (lb != null)
            {
                // Callers share one request. Whichever resumes first clears BundleRequest in
                // SetBundle, and the call does nothing for the others.
                if (lb.BundleRequest != null)
                    await lb.BundleRequest;
                lb.SetBundle();
            }
            return lb.Bundle;
        }

        public void UnloadALL()
        {
            // Only entries with a reference count of zero are unloaded. Their keys are collected
            // first because the dictionary cannot be changed while it is being enumerated.
            var u = new HashSet<string>();
            foreach (var b in loaded)
            {
                if (b.Value.ReferenceCount == 0)
                {
                    if (b.Value.Bundle != null)
                        b.Value.Bundle.Unload(true);
                    u.Add(b.Key);
                }
            }
            foreach (var b in u)
                loaded.Remove(b);
            UnityEngine.Resources.UnloadUnusedAssets();
        }

        private void _unloadBundle(string bundleName, bool unloadAllLoadedObjects = true)
        {
            // One reference is released. Example: a count of 2 drops to 1 and the bundle stays;
            // only the step that reaches zero unloads the bundle and removes its entry.
            if (loaded.ContainsKey(bundleName) && loaded[bundleName].SubReference(bundleName))
            {
                if (loaded[bundleName].Bundle != null)
                    loaded[bundleName].Bundle.Unload(unloadAllLoadedObjects);
                loaded.Remove(bundleName);
            }
        }

        public void UnloadBundle(string bundleName, bool unloadAllLoadedObjects = true)
        {
            if (bundleSheet == null)
                return;

            // Dependencies are released first and then the bundle, matching the one reference per
            // bundle that each load added.
            var dependency = bundleSheet.GetAllDependencies(bundleName);
            foreach (string d in dependency)
            {
                _unloadBundle(d, unloadAllLoadedObjects);
            }
            _unloadBundle(bundleName, unloadAllLoadedObjects);
        }

        public string[] GetAllBundleReferenceCount()
        {
            List<string> contents = new List<string>();
            foreach (var l in loaded)
            {
                // Each entry starts with the same prefix followed by the bundle name, so the sort
                // below orders the lines by name. Each line is followed by the names in
                // ReferencedBy.
                string e = string.Format("名稱 : {0} 被使用次數 = {1}\r\n", l.Key, l.Value.ReferenceCount);
                foreach (string str in l.Value.ReferencedBy)
                {
                    e += "\t" + str + "\r\n";
                }
                contents.Add(e);
            }
            contents.Sort();
            return contents.ToArray();
        }

        public Dictionary<string, LoadedBundleReference> GetLoadedBundleInfo()
        {
            // Returns the live dictionary, so callers see, and can change, the manager's current
            // state.
            return loaded;
        }

        public Dictionary<string, AssetBundleCreateRequest> GetLoadingBundleInfo()
        {
            return awaiters;
        }

        public bool HasResource(string path)
        {
            // The path must match a key in assetBuildInfos exactly, including case.
            return bundleSheet.assetBuildInfos.ContainsKey(path);
        }

        public void Dispose()
        {
            // Every bundle is unloaded with its objects whatever its reference count, and the
            // static instance is cleared.
            foreach (var b in loaded)
            {
                if (b.Value.Bundle != null)
                    b.Value.Bundle.Unload(true);
            }
            _bundleManager = null;
        }
    }

    /// <summary>
    /// Reference count for one bundle. It either holds the bundle directly or holds the pending
    /// async request that will produce it.
    /// </summary>
    public class LoadedBundleReference
    {
        private AssetBundle _bundle;
        public AssetBundle Bundle
        {
            get
            {
                return _bundle;
            }
            set { _bundle = value; }
        }

        public AssetBundleCreateRequest BundleRequest;
        public int ReferenceCount { get; private set; }
        public List<string> ReferencedBy { get; private set; }

        private string bundleName = "";

        /// <summary>
        /// Used by async loads: the bundle stays null until SetBundle takes it from the request.
        /// </summary>
        public LoadedBundleReference(string bundleName, AssetBundleCreateRequest bundleRequest)
        {
            _bundle = null;
            BundleRequest = bundleRequest;
            ReferenceCount = 1;
            ReferencedBy = new List<string>();
            this.bundleName = bundleName;
        }



        /// <summary>
        /// Used by sync loads: the bundle is already available, and its name is read from it.
        /// </summary>
        public LoadedBundleReference(AssetBundle bundle)
        {
            _bundle = bundle;
            ReferenceCount = 1;
            ReferencedBy = new List<string>();
            bundleName = _bundle.name;
        }



        internal void SetBundle()
        {
            // Copies the request's bundle into the entry and clears the request, so later calls do
            // nothing.
            if (BundleRequest != null)
            {
                _bundle = BundleRequest.assetBundle;
                BundleRequest = null;
            }
        }

        /// <summary>
        /// Only the count changes; parent is not recorded.
        /// </summary>
        internal void AddReference(string parent)
        {
            ReferenceCount++;
        }

        internal bool SubReference(string parent)
        {
            // Returns true only on the step that reaches zero. Example: 1 goes to 0 and returns
            // true; 2 goes to 1 and returns false.
            ReferenceCount--;
            if (ReferenceCount == 0)
                return true;
            return false;
        }
    }
}
