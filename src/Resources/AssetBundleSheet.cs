using System.Collections.Generic;

namespace Fenratro.Resources
{
    /// <summary>
    /// The asset bundle sheet (AssetBundles/AssetBundle.sheet): which bundle holds each asset,
    /// each bundle's size and the bundles it depends on.
    /// </summary>
    public class AssetBundleSheet
    {
        public class BundleInfo
        {
            public float FileSizeMB;
            public string[] Dependencies = new string[0];
        }

        /// <summary>
        /// Asset path (lowercase) to the name of the bundle that holds it.
        /// </summary>
        public Dictionary<string, string> assetBuildInfos = new Dictionary<string, string>();

        public Dictionary<string, BundleInfo> BundleList = new Dictionary<string, BundleInfo>();

        public string GetBundleName(string path)
        {
            string bundle;
            return assetBuildInfos.TryGetValue(path.ToLower(), out bundle) ? bundle : null;
        }

        public string[] GetAllDependencies(string bundleName)
        {
            BundleInfo info;
            return BundleList.TryGetValue(bundleName, out info) ? info.Dependencies : new string[0];
        }
    }
}
