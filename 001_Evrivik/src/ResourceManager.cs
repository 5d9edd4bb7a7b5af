using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using AssetBundles;

using Copper.Utils;

using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Debugging;

using System;

/// <summary>
/// A singleton handling all kinds of resources.
/// Only a few large apps or games need a system that advance.
/// </summary>
public class ResourceManager
{
    /// <summary>
    /// Relative path for the Asset Bundle folder under the project folder.
    /// </summary>
    public static readonly string ASSET_BUNDLE_FOLDER_RELATIVE_PATH = "/AssetBundles/";

    public static readonly string
        IOS_ASSET_BUNDLE_RELATIVE_PATH = ASSET_BUNDLE_FOLDER_RELATIVE_PATH + Utility.GetPlatformName();

    /// <summary>
    /// All prop asset bundle names from scenery asset bundles.
    /// </summary>
    private static readonly string PROP_BUNDLE_BASE_NAME = "props_";

    private static readonly string PROP_BUNDLE_ACHIEVEMENT = "props_achievement";
    private static readonly string PROP_BUNDLE_ADVENTURE = "props_adventure";
    private static readonly string PROP_BUNDLE_CLASSIC = "props_classic";
    private static readonly string PROP_BUNDLE_FLAG = "props_flag";
    private static readonly string PROP_BUNDLE_SCIFI = "props_scifi";
    private static readonly string PROP_BUNDLE_WESTERN = "props_western";
    private static readonly string FENCE_BUNDLE = "fence";
    private static readonly string PATH_PROP_BUNDLE = "pathprop";
    private static readonly string GAME_UTILITY_BUNDLE = "gameutility";

    /// <summary>
    /// Android only: paths of the APK expansion (.obb) file from which the asset bundles are loaded.
    /// </summary>
    private string expPath;
    private string mainPath;

    /// <summary>
    /// Singleton instance for ResourceManager.
    /// </summary>
    private static ResourceManager instance = null;

    Dictionary<FilterEnum, string> propAssetBundleMapping = new Dictionary<FilterEnum, string>();
    Dictionary<int, string> knownPropSeasonalBundles = new Dictionary<int, string>();

    private ResourceManager()
    {
        // On iOS the constructor returns here, before the expansion-file, manager and mapping
        // setup below.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            expPath = GooglePlayDownloader.GetExpansionFilePath();
            // mainPath must be set before InitializeAssetBundleManager builds its source URL from
            // it.
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            if (null == mainPath)
            {
                // When no main OBB is found yet, a fetch is started and the lookup retried;
                // mainPath can still be null afterwards.
                GooglePlayDownloader.FetchOBB();
                mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            }
        }
        CoroutineRunner.RunCoroutine(InitializeAssetBundleManager());

        // Initialize prop to asset bundle mapping so dictionary lookups can replace 
        // a bunch of string comparisons on a theme, sub-category and now filter.
        propAssetBundleMapping[FilterEnum.Classic] = PROP_BUNDLE_CLASSIC;
        // Foliage props share the classic bundle.
        propAssetBundleMapping[FilterEnum.Foliage] = PROP_BUNDLE_CLASSIC;
        propAssetBundleMapping[FilterEnum.Adventure] = PROP_BUNDLE_ADVENTURE;
        propAssetBundleMapping[FilterEnum.Flag] = PROP_BUNDLE_FLAG;
        propAssetBundleMapping[FilterEnum.SciFi] = PROP_BUNDLE_SCIFI;
        // Statue props live in the achievement bundle.
        propAssetBundleMapping[FilterEnum.Statue] = PROP_BUNDLE_ACHIEVEMENT;
        propAssetBundleMapping[FilterEnum.Western] = PROP_BUNDLE_WESTERN;
    }

    /// <summary>
    /// Singleton instance for ResourceManager.
    /// </summary>
    public static ResourceManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Must be called before Instance is used, since Instance returns null until then; repeat calls
    /// keep the first instance.
    /// </summary>
    public static void Initialize()
    {
        if (instance == null)
        {
            instance = new ResourceManager();
        }
    }

    /// <summary>
    /// Initializes the AssetBundleManager and waits for the manifest to be loaded.
    /// On Android the bundles are read from the expansion file.
    /// </summary>
    private IEnumerator InitializeAssetBundleManager()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // The jar URL reads bundles straight out of the zip-format OBB; "!/" separates the
            // archive path from the entry path inside it.
            AssetBundleManager.SetSourceAssetBundleURL("jar:file://" + mainPath + "!/");
        }

        AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
        // A null request means there is nothing to wait for.
        if (request != null)
        {
            yield return CoroutineRunner.RunCoroutine(request);
        }
    }

    /// <summary>
    /// Method to instantiate the Game Object (asynchronously). This method calls AssetBundleManager
    /// to load assetBundle.
    /// </summary>
    private IEnumerator InstantiateGameObjectAsync(string assetBundleName, string assetName, object callbackParameter, System.Action<object, GameObject> OnPrefabLoaded)
    {
        // Load asset from assetBundle and add it to scene asynchronously
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(
            assetBundleName, assetName, typeof(GameObject));
        if (request == null)
        {
            // With no request the callback is never invoked.
            yield break;
        }

        // Continue the coroutine when we have loaded the object
        try
        {
            // The finally block runs when the wait ends and also if this enumerator is disposed
            // while suspended, so the callback is raised either way.
            yield return CoroutineRunner.RunCoroutine(request);
        }
        finally
        {
            GameObject finishedObject = request.GetAsset<GameObject>();
            if (finishedObject == null)
            {
                DebugTools.LogError("ResourceManager::InstantiateGameObjectAsync - Error loading asset bundle " +
                                  assetBundleName + "! Will unload it to clean up and allow another attempt.");
                // A failed load releases the bundle so a later request loads it again rather than
                // reusing the broken one.
                UnloadAssetBundle(assetBundleName);
            }

            if (OnPrefabLoaded != null)
            {
                // The callback receives null when loading failed.
                OnPrefabLoaded(callbackParameter, finishedObject);
            }
        }
    }

    /// <summary>
    /// Method to get propAssetBundleName for specified parkEntityData
    /// </summary>
    private string GetPropAssetBundleName(BaseCardData parkEntityData)
    {
        string propAssetBundleName = null;

        // Seasonal props get a bundle named from the season, e.g. "Winter" gives "props_winter";
        // seasonal must not be null or GetHashCode throws.
        if (parkEntityData.subCategory == SubCategoryEnum.Seasonal)
        {
            string seasonal = parkEntityData.seasonal.ToString();
            int seasonHash = seasonal.GetHashCode();
            // Caches the name per season hash so ToLower and concatenation run only once for each
            // season.
            if (!knownPropSeasonalBundles.TryGetValue(seasonHash, out propAssetBundleName))
            {
                propAssetBundleName = PROP_BUNDLE_BASE_NAME + seasonal.ToLower();
                knownPropSeasonalBundles[seasonHash] = propAssetBundleName;
            }
        }
        else if (!propAssetBundleMapping.TryGetValue(parkEntityData.filter, out propAssetBundleName))
        {
            DebugTools.LogError("ResourceManager::GetPrefabFromAsset - ERROR: Unknown prop asset bundle! Subcategory is " + parkEntityData.subCategory.ToString());
        }

        return propAssetBundleName;
    }

    /// <summary>
    /// Method to call the Get Game Object Method and Instantiate that Game Object
    /// This wraps around the Asset Bundle loading process.
    /// </summary>
    public void GetParkEntityPrefabFromAsset(
        BaseCardData parkEntityData, ParkEntityComponent.OnParkEntityComponentLoadedParam callbackParameter, System.Action<object, UnityEngine.GameObject> OnPrefabLoaded)
    {
        string theAssetBundleName = null;

        if (parkEntityData.cardType == CardTypeEnum.Prop)
        {
            theAssetBundleName = GetPropAssetBundleName(parkEntityData);
        }
        else
        {
            // Non-prop bundles are named after the lowercase identification name, while the asset
            // inside keeps the original case.
            theAssetBundleName = parkEntityData.identificationName.ToLower();
        }

        if (theAssetBundleName != null)
        {
            // Records which bundle was used on the callback parameter before loading starts.
            callbackParameter.assetBundleName = theAssetBundleName;
            CoroutineRunner.RunCoroutine(InstantiateGameObjectAsync(
                theAssetBundleName, parkEntityData.identificationName, callbackParameter, OnPrefabLoaded));
        }
        else if (OnPrefabLoaded != null)
        {
           // No bundle could be resolved, so the callback is raised at once with a null prefab.
           OnPrefabLoaded(callbackParameter, null);
        }
    }

    public void GetPropParkEntityPrefabFromAsset(
        BaseCardData parkEntityData, ParkEntityComponent.OnCompoundPropSubPrefabLoadedParam callbackParameter, System.Action<object, GameObject> OnPrefabLoaded)
    {
        string theAssetBundleName = GetPropAssetBundleName(parkEntityData);

        if (theAssetBundleName != null)
        {
            callbackParameter.assetBundleName = theAssetBundleName;
            CoroutineRunner.RunCoroutine(InstantiateGameObjectAsync(
                theAssetBundleName, parkEntityData.identificationName, callbackParameter, OnPrefabLoaded));
        }
        else if (OnPrefabLoaded != null)
        {
            OnPrefabLoaded(callbackParameter, null);
        }
    }

    /// <summary>
    /// Get the Prefab Without Knowing the Asset Bundle Name, just the prefabs own name (e.g item ID)
    /// STATIC: the prefabs or asset bundles must be named the same as the operation Id
    /// </summary>
    public void GetParkEntityPrefabFromAsset(string parkEntityId, object callbackParameter, System.Action<object, GameObject> OnPrefabLoaded)
    {
        // The bundle name is the lowercase ID and the asset name is the ID as given.
        CoroutineRunner.RunCoroutine(InstantiateGameObjectAsync(parkEntityId.ToLower(), parkEntityId, callbackParameter, OnPrefabLoaded));
    }

    /// <summary>
    /// Use this method for getting a fence prefab from an asset bundle.
    /// </summary>
    public void GetFencePrefabFromAsset(string fenceId, object callbackParameter, System.Action<object, GameObject> OnPrefabLoaded)
    {
        CoroutineRunner.RunCoroutine(InstantiateGameObjectAsync(
            FENCE_BUNDLE, fenceId, callbackParameter, OnPrefabLoaded));
    }

    /// <summary>
    /// Use this method to get a path prop from an asset bundle.
    /// </summary>
    public void GetPathPropPrefabFromAsset(string pathPropId, object callbackParameter, System.Action<object, GameObject> OnPrefabLoaded)
    {
        CoroutineRunner.RunCoroutine(InstantiateGameObjectAsync(PATH_PROP_BUNDLE, pathPropId, callbackParameter, OnPrefabLoaded));
    }

    /// <summary>
    /// Get a Game Utility prefab from an asset bundle.
    /// </summary>
    /// <param name="gameUtilityId"> ID of the game utility prefab.</param>
    public void GetGameUtilityPrefabFromAsset(string gameUtilityId, object callbackParameter, System.Action<object, GameObject> OnPrefabLoaded)
    {
        CoroutineRunner.RunCoroutine(InstantiateGameObjectAsync(GAME_UTILITY_BUNDLE, gameUtilityId, callbackParameter, OnPrefabLoaded));
    }

    public void UnloadAssetBundle(string assetBundleName)
    {
        // Unloading is a no-op on iOS.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        if (assetBundleName != null)
        {
            AssetBundleManager.UnloadAssetBundle(assetBundleName);
        }
    }

    public void UnloadAssetBundle(BaseCardData parkEntityData)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        // Compound entities are skipped here, and null data is ignored.
        if (parkEntityData != null && parkEntityData.subCategory != SubCategoryEnum.Compound)
        {
            // The bundle name is resolved the same way as when loading: props by filter or season,
            // other entities by identification name.
            string theAssetBundleName =
                parkEntityData.cardType == CardTypeEnum.Prop ? GetPropAssetBundleName(parkEntityData)
                : parkEntityData.identificationName.ToLower();

            AssetBundleManager.UnloadAssetBundle(theAssetBundleName);
        }
    }
}
