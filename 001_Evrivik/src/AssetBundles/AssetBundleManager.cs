using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Opens the game's asset bundles from the source folder (the platform's subfolder of the URL
    /// that SetSourceAssetBundleURL gives), counts their users and closes them when the last one
    /// unloads.
    /// </summary>
    public static class AssetBundleManager
    {
        private static string m_BaseDownloadingURL = string.Empty;
        private static readonly Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();

        public static AssetBundleManifest AssetBundleManifestObject { get; set; }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            m_BaseDownloadingURL = absolutePath + Utility.GetPlatformName() + "/";
        }

        /// <summary>
        /// Opens the platform bundle and loads its manifest.
        /// </summary>
        public static AssetBundleLoadManifestOperation Initialize()
        {
            string manifestBundleName = Utility.GetPlatformName();
            LoadAssetBundle(manifestBundleName);
            return new AssetBundleLoadManifestOperation(manifestBundleName, "AssetBundleManifest", typeof(AssetBundleManifest));
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type)
        {
            LoadAssetBundle(assetBundleName);
            return new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
        }

        /// <summary>
        /// Null when the bundle is not open.
        /// </summary>
        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName)
        {
            LoadedAssetBundle bundle;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            return bundle;
        }

        /// <summary>
        /// Opens the bundle, or counts one more user of an open one.
        /// </summary>
        private static void LoadAssetBundle(string assetBundleName)
        {
            LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName);
            if (bundle != null)
            {
                bundle.m_ReferencedCount++;
                return;
            }

            AssetBundle assetBundle = AssetBundle.LoadFromFile(m_BaseDownloadingURL + assetBundleName);
            if (assetBundle != null)
            {
                m_LoadedAssetBundles[assetBundleName] = new LoadedAssetBundle(assetBundle);
            }
        }

        /// <summary>
        /// One user fewer; the last one closes the bundle.
        /// </summary>
        public static void UnloadAssetBundle(string assetBundleName)
        {
            LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName);
            if (bundle == null)
            {
                return;
            }

            if (--bundle.m_ReferencedCount <= 0)
            {
                bundle.m_AssetBundle.Unload(false);
                m_LoadedAssetBundles.Remove(assetBundleName);
            }
        }
    }
}
