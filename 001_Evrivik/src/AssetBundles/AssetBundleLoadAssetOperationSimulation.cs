/*
 * Wraps an object that is already in hand as an asset load operation that completes at once, so a
 * coroutine yielding on it resumes without waiting.
 */
using UnityEngine;

namespace AssetBundles
{
    // Operation to asynchronously load a particular asset from assets bundle.
    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
    {
        private UnityEngine.Object m_SimulatedObject;

        public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
        {
            m_SimulatedObject = simulatedObject;
        }

        public override T GetAsset<T>()
        {
            // The "as" cast gives null when the held object is null or is not a T.
            return m_SimulatedObject as T;
        }

        public override bool Update()
        {
            return false;
        }

        public override bool IsDone()
        {
            // Because this is always true, the base MoveNext returns false on its first call.
            return true;
        }
    }
}
