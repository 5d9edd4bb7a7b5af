/*
 * On the first Awake, installs the Android API binding and wires Unity scene events, scene count,
 * scene lookup and JSON conversion into UnityDependency.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by all instances across scene loads; once set, every later Awake
        /// returns at once.
        /// </summary>
        static bool initialized = false;

        void Awake()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;

            ApiBindingAndroid.Install();

            SceneManager.sceneLoaded   += ((scene, mode) => UnityDependency.OnSceneLoaded  (scene, scene.buildIndex, scene.name, scene.path, (int)mode));
            SceneManager.sceneUnloaded += ((scene)       => UnityDependency.OnSceneUnloaded(scene, scene.buildIndex, scene.name, scene.path));

            UnityDependency.sceneCount  = ()    => SceneManager.sceneCount;
            UnityDependency.GetSceneAt  = (o)   => SceneManager.GetSceneAt(o);
            UnityDependency.ToJson      = JsonUtility.ToJson;
        }
    }
}
