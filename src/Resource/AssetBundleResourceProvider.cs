/*
 * Serves assets and scenes out of asset bundles through the shared BundleManagerBySheet. For each
 * request it asks the manager which bundle holds the path, has the manager load that bundle and
 * its dependencies, then pulls the asset or scene out of the bundle. Before any lookup, every path
 * is given an "Assets/" prefix unless it already has one. A failure at any step returns
 * default(T), false, or nothing rather than throwing. The manager is fetched once in the
 * constructor and can be null when no bundle sheet was read, which CheckActive reports.
 */
using System;
using System.Threading.Tasks;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fenratro.Resource
{
    public class AssetBundleResourceProvider : ObjectResourceProvider, IDisposable
    {
        private IBundleManager assetbundles;
        /// <summary>
        /// Instance() returns null when the bundle sheet could not be read, so assetbundles can
        /// stay null for the life of this provider; CheckActive lets callers test for that.
        /// </summary>
        public AssetBundleResourceProvider(ICoroutineRunner runner) : base(runner)
        {
            assetbundles = BundleManagerBySheet.Instance();
        }

        public bool CheckActive()
        {
            if (assetbundles == null)
                return false;
            else
                return true;
        }

        public override T Load<T>(string path)
        {
            if (assetbundles == null)
            {
                Logger.LogError("BundleManager 初始化出了問題");
                return default(T);
            }

            string asset = string.Empty;
            // Example: "ui/icon.prefab" becomes "Assets/ui/icon.prefab", while
            // "assets/ui/icon.prefab" is kept as is; any other casing, such as "ASSETS/", still
            // gets the prefix.
            if (!path.StartsWith("Assets/") && !path.StartsWith("assets/"))
                asset = "Assets/" + path;
            else
                asset = path;

            string bundleName = assetbundles.GetBundleName(asset);
            if (string.IsNullOrEmpty(bundleName))
                return default(T);

            // LoadBundle also loads or references every dependency of the bundle, so each
            // successful call adds one reference to the bundle and to each dependency, and Unload
            // releases them.
            AssetBundle ab = assetbundles.LoadBundle(bundleName);
            if (ab == null)
                return default(T);
            // Checking Contains first means a bundle that does not hold the asset gives default(T)
            // without LoadAsset being called.
            if (!ab.Contains(asset))
                return default(T);
            T t = default(T);
            // For a MonoBehaviour type on a prefab, the GameObject is loaded and the component is
            // taken from it. Example: Load<PlayerView>("ui/player.prefab") returns the prefab's
            // PlayerView, or null if it has none.
            if (asset.EndsWith(".prefab") && typeof(MonoBehaviour).IsAssignableFrom(typeof(T)))
                t = ab.LoadAsset<GameObject>(asset).GetComponent<T>();
            else
                t = ab.LoadAsset<T>(asset);
            return t;
        }

        public override async Task<T> LoadAsync<T>(string path)
        {
            if (assetbundles == null)
            {
                Logger.LogError("BundleManager 初始化出了問題");
                return default(T);
            }

            string asset = string.Empty;
            if (!path.StartsWith("Assets/") && !path.StartsWith("assets/"))
                asset = "Assets/" + path;
            else
                asset = path;

            string bundleName = assetbundles.GetBundleName(asset);
            if (bundleName == null)
                return default(T);

            // LoadBundleAsync awaits each dependency one after another before the bundle itself.
            var bundleTask = assetbundles.LoadBundleAsync(bundleName);
            if (bundleTask == null)
                return default(T);
            await bundleTask;

            if (bundleTask.Result == null)
                return default(T);
            if (!bundleTask.Result.Contains(asset))
                return default(T);

            // Same rule as in Load: when a component is wanted from a prefab, the bundle is asked
            // for a GameObject and the component is read from it after the request finishes.
            bool loadComponent = asset.EndsWith(".prefab") && typeof(MonoBehaviour).IsAssignableFrom(typeof(T));
            var request = bundleTask.Result.LoadAssetAsync(asset, loadComponent ? typeof(GameObject) : typeof(T));

            if (request == null)
                return default(T);
            await request;

            if (loadComponent)
            {
                var go = request.asset as GameObject;
                return go == null ? default(T) : go.GetComponent<T>();
            }
            // The "as" cast gives null when the loaded asset is not a T.
            return request.asset as T;
        }

        public override async Task<bool> LoadSceneAsync(string path)
        {
            string asset = path;
            // This prefix check ignores case, so "ASSETS/x.unity" is left unchanged here.
            if (!asset.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase))
                asset = "Assets/" + asset;

            var bundleName = assetbundles.GetBundleName(asset);
            if (bundleName == null)
            {
                Logger.Log("AssetBundleResourceProvider bundleName == null");
                return false;
            }

            var bundleTask = assetbundles.LoadBundleAsync(bundleName);
            if (bundleTask == null)
            {
                Logger.Log("AssetBundleResourceProvider request == null");
                return false;
            }
            await bundleTask;

            if (bundleTask.Result == null)
            {
                Logger.Log("AssetBundleResourceProvider request.Result == null");
                return false;
            }

            // Additive mode keeps the scenes that are already open. The scene is loaded by its
            // full asset path once its bundle is in memory.
            var sceneRequest = SceneManager.LoadSceneAsync(asset, LoadSceneMode.Additive);

            if (sceneRequest == null)
            {
                Logger.Log("AssetBundleResourceProvider sceneRequest == null");
                return false;
            }
            await sceneRequest;
            return sceneRequest.isDone;
        }

        public override void Unload(string assetPath)
        {
            // Releases one reference on the bundle that holds the asset and on each of its
            // dependencies. Passing true means objects loaded from a bundle are destroyed when
            // that bundle's count reaches zero.
            if (!(assetPath.Contains("Assets/")) && !assetPath.StartsWith("assets/"))
            {
                assetPath = "Assets/" + assetPath;
            }
            string bundleName = assetbundles.GetBundleName(assetPath);
            if (String.IsNullOrEmpty(bundleName))
                return;
            assetbundles.UnloadBundle(bundleName, true);
        }

        public override string[] GetAllBundleReferenceCount()
        {
            return assetbundles.GetAllBundleReferenceCount();
        }

        public override string ToString()
        {
            // Joins the manager's per-bundle report lines, adding "\r\n" after each one, for debug
            // display.
            string l = string.Empty;
            string[] strs = GetAllBundleReferenceCount();
            for (int i = 0; i < strs.Length; i++)
                l += strs[i] + "\r\n";
            return l;
        }

        public override void Unload()
        {
        }

        /// <summary>
        /// Unloads every bundle the shared manager holds and clears its singleton, so the next
        /// Instance() call builds a new manager.
        /// </summary>
        public void Dispose()
        {
            assetbundles.Dispose();
        }

        public override bool CheckHasResource(string path)
        {
            if (!path.StartsWith("Assets/") && !path.StartsWith("assets/"))
                path = "Assets/" + path;

            // The sheet is looked up with a lowercased path. Example: "UI/Icon.png" becomes
            // "Assets/UI/Icon.png" and then "assets/ui/icon.png".
            path = path.ToLower();
            return assetbundles.HasResource(path);
        }
    }
}
