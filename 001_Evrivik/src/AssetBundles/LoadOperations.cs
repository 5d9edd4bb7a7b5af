using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace AssetBundles
{
    /// <summary>
    /// Base class for asset bundle load operations that can be yielded on in a coroutine.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public abstract bool Update();

        public abstract bool IsDone();

        /// <summary>
        /// Implement IEnumerator interface - Use standard coroutine mechanism which checks this
        /// </summary>
        public object Current
        {
            get
            {
                // A null Current makes a Unity coroutine wait one frame between MoveNext checks.
                return null;
            }
        }

        /// <summary>
        /// Implement IEnumerator interface - Use standard coroutine mechanism
        /// </summary>
        public bool MoveNext()
        {
            // Coroutines keep stepping this operation until IsDone reports true, so a subclass
            // that never completes stalls its caller forever.
            return !IsDone();
        }

        /// <summary>
        /// Implement IEnumerator interface
        /// </summary>
        public void Reset()
        {
        }
    }

    /// <summary>
    /// Provides an interface to load asset from the given asset bundle.
    /// </summary>
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    /// <summary>
    /// Provides an interface to load asset bundle manifest.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type) :
            base(bundleName, assetName, type)
        {
        }

        /// <summary>
        /// Call Update of AssetBundleLoadAssetOperationFull and query the result of loading manifest
        /// from the AssetBundle;
        /// </summary>
        /// <returns>Return true if done, otherwise false</returns>
        public override bool Update()
        {
            base.Update();
            // The manifest is read only after the underlying request finishes, so the result is
            // false once it is stored and true while still pending.
            if ((m_Request != null) && m_Request.isDone)
            {
                // Stores the manifest on the manager so it is available to later bundle loads.
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// This class takes care of loading bundle from file.
    /// </summary>
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            // Starts at 1 because the load that creates this entry counts as its first user.
            m_ReferencedCount = 1;
        }
    }
}
