using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Loads one asset from an asset bundle that AssetBundleManager has opened. A bundle that
    /// could not be opened ends the operation at once, with no asset.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected System.Type m_Type;
        protected AssetBundleRequest m_Request;
        private bool m_BundleMissing;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, System.Type type)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        public override T GetAsset<T>()
        {
            return m_Request != null && m_Request.isDone ? m_Request.asset as T : null;
        }

        /// <summary>
        /// Starts the asset request once the bundle is open. Returns false once nothing is left to
        /// do.
        /// </summary>
        public override bool Update()
        {
            if (m_Request != null || m_BundleMissing)
            {
                return false;
            }

            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName);
            if (bundle == null)
            {
                m_BundleMissing = true;
                return false;
            }

            m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
            return false;
        }

        /// <summary>
        /// Coroutines only ask IsDone, so it steps the operation first.
        /// </summary>
        public override bool IsDone()
        {
            Update();
            return m_BundleMissing || (m_Request != null && m_Request.isDone);
        }
    }
}
