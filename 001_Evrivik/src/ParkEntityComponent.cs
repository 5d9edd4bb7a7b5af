/*
 * Builds and then drives the on-screen model of one park entity.
 * LoadAndGetParkEntityGameObjectFromPrefab picks a prefab from a skin id or the card's
 * identificationName. It either reuses the source prefab of a same-id entity already shown or
 * reads the prefab from Resources. OnPrefabLoaded instantiates it under this component's
 * GameObject and reports through a callback, and InitializeParkEntity binds the ParkEntity, moves
 * the model under visualComponentsParent and sets up colors. Later calls add editor aids (arrows,
 * footprint tiles, influence area), VFX placed at tagged anchor nodes, tint highlights and a
 * recolor system with three channels per part group (station or body, track, train). Shared state:
 * statically cached VFX prefabs, a renderers cache reloaded when it goes stale, and three
 * MaterialPropertyBlocks that each hold both tint values and channel colors.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DG.Tweening;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Views;

public class ParkEntityComponent : MonoBehaviour
{
	/// <summary>
	/// Name of the container object CreateOrUpdateRadiusOfInfluenceTiles creates under
	/// visualComponentsParent to hold the single scaled blue tile.
	/// </summary>
	private static readonly string AOI_GAMEOBJECT_NAME = "AreaOfInfluenceTiles";
	/// <summary>
	/// Unity's per-texture scale and offset vector; DelayShowAreaOfInfluenceTiles writes the tile's
	/// scale into its x and y so the texture repeats once per grid cell instead of stretching.
	/// </summary>
	private static readonly string MAIN_TEXTURE_PROPERTY_NAME = "_MainTex_ST";
	/// <summary>
	/// Shader color property on the broken-effect particle materials; set to the default color when
	/// the effect starts and tweened to the fade color when it ends.
	/// </summary>
	private static readonly string BROKEN_VFX_MATERIAL_COLOR_PROPERTY_NAME = "_TintColor";
	/// <summary>
	/// Same RGB as the fade color with alpha 0.5, so restarting a broken effect that was faded to
	/// alpha 0 makes it visible again.
	/// </summary>
	private readonly Color BROKEN_VFX_DEFAULT_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	/// <summary>
	/// Target of the two-second DOColor fade when the entity is repaired; only the alpha differs
	/// from the default color, so the particles vanish without shifting hue.
	/// </summary>
	private readonly Color BROKEN_VFX_FADE_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.0f);
	public MeshFilter shadowCasterMeshFilterCache;
	public MeshRenderer shadowCasterMeshRendererCache;
	/// <summary>
	/// Used both as the radius of the camera-distance check in PlaySoundOnPeeps (compared squared,
	/// 75 * 75 = 5625) and as the range passed to the 3D broken, flush and cha-ching sounds.
	/// </summary>
	private const int DISTANCE_FOR_PEEPS_SOUND = 75;
	private const float ZOOM_RATIO_FOR_SOUND = 0.5f;
	/// <summary>
	/// Seconds between AddCash calls in Update; nextTime is pushed forward by this amount after
	/// each check, whether or not cash was added.
	/// </summary>
	private const float CashUpdateFrequency = 3f;
	/// <summary>
	/// Lifetime of every one-shot VFX instance (placed, removed, track close, collect) and the
	/// delay before a faded broken effect is destroyed.
	/// </summary>
	public const float VFXDurationInSeconds = 5f;
	/// <summary>
	/// The upgrade fireworks run this long before the particle system and looping sound stop, then
	/// the instance waits the same time again before being destroyed, so it lives about 9 seconds.
	/// </summary>
	private const float FireworksVFXDurationInSeconds = 4.5f;

	/// <summary>
	/// Classic park models are read from this Resources folder; in water park the WP folder below
	/// is tried first and this one is the fallback for the main model.
	/// </summary>
	private static readonly string RESOURCE_ASSET_PATH = "Items/";
	private static readonly string RESOURCE_WP_ASSET_PATH = "ItemsWP/";
	private static readonly string RESOURCE_VFX_PATH = "ParkEntityVFX/";

	/// <summary>
	/// These names do double duty: appended to RESOURCE_VFX_PATH they load the effect prefab, and
	/// as a tag they mark the anchor node where an instance is attached. Names without AND_TAG are
	/// used only as prefab names.
	/// </summary>
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_BROKEN_VFX = "BrokenVFX";
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_SOFT_COLLECT_VFX = "SoftCollectVFX";
	private static readonly string PREFAB_PARK_ENTITY_HARD_COLLECT_VFX = "HardCollectVFX";
	private static readonly string PREFAB_PARK_ENTITY_HEART_COLLECT_VFX = "HeartCollectVFX";
	private static readonly string PREFAB_PARK_ENTITY_FAME_COLLECT_VFX = "FameCollectVFX";
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_UPGRADE_VFX = "CardUpgradeVFX";
	private static readonly string PREFAB_AND_TAG_PARK_ENTITY_PLACED_VFX = "EntityPlacedVFX";
	/// <summary>
	/// Loaded as a prefab only; PlayRemovedVFXRecursive attaches it at the nodes tagged with the
	/// placed-VFX tag, since no removed-VFX tag exists.
	/// </summary>
	private static readonly string PREFAB_PARK_ENTITY_REMOVED_VFX = "EntityRemoveVFX";
	private static readonly string PREFAB_AND_TAG_PARK_COASTER_CLOSE_TRACK_VFX = "CloseTrackVFX";
	private static readonly string TAG_PARK_ENTITY_EXTRA = "ParkEntityExtra";
	private static readonly string TAG_PROP_LIGHT_VFX = "PropLightVFX";
	/// <summary>
	/// Matched with string Contains against node tags, so any tag containing these letters (for
	/// example the placed-VFX or prop-light tags) is skipped by tinting and recoloring and is kept
	/// visible by HideAllVisualsExceptVFX.
	/// </summary>
	private static readonly string TAG_VFX_MARKER = "VFX";

	/// <summary>
	/// Animator bool parameter that SetAnimationEnabled sets to the inverse of the requested state,
	/// and only when the controller declares it.
	/// </summary>
	private static readonly string ANIMATION_PARAMETER_PAUSED = "Paused";

	/// <summary>
	/// Shared across all instances and loaded once; brokenVFXPrefab being null is the single gate
	/// for loading all nine effect prefabs in LoadAndGetParkEntityGameObjectFromPrefab, so they
	/// must be loaded together.
	/// </summary>
	private static GameObject brokenVFXPrefab = null;
	public static GameObject softCollectVFXPrefab = null;
	private static GameObject hardCollectVFXPrefab = null;
	private static GameObject heartCollectVFXPrefab = null;
	public static GameObject fameCollectVFXPrefab = null;
	private static GameObject cardUpgradeVFXPrefab = null;
	private static GameObject entityPlacedVFXPrefab = null;
	private static GameObject entityRemovedVFXPrefab = null;
	private static GameObject coasterCloseTrackVFXPrefab = null;

	/// <summary>
	/// Cached WaitForSeconds objects shared by every removal coroutine in all instances, to avoid
	/// creating a new one per effect.
	/// </summary>
	private static WaitForSeconds waitForSecondsVFXStopCoroutine = new WaitForSeconds(VFXDurationInSeconds);
	private static WaitForSeconds waitForSecondsFireworksVFXStopCoroutine = new WaitForSeconds(FireworksVFXDurationInSeconds);

	/// <summary>
	/// At most one broken effect per component; repeated SetBrokenVFX(true) calls reuse it and only
	/// recolor it, and RemoveBrokenVFXInstance clears it.
	/// </summary>
	private GameObject brokenVFXPrefabInstance;
	/// <summary>
	/// While non-null, PlayUpgradeVFXRecursive returns at once, so an upgrade effect cannot start
	/// twice until StopUpgradeVFX destroys and clears it.
	/// </summary>
	private GameObject cardUpgradeVFXPrefabInstance;
	// The prefab the model was made from, which a later copy of the same id clones in turn.
	private GameObject loadedPrefab;

	/// <summary>
	/// A renderer takes part in recoloring only when its shader name contains this or the water
	/// park shader name; all other renderers are skipped by the color methods.
	/// </summary>
	private static readonly string CustomColorShaderName = "ColorZone";

	/// <summary>
	/// Part names are lowercase because they are matched against lowercased material names
	/// (renderer object names in InitializeMainDefaultColors) to route renderers to the station,
	/// train or track property block.
	/// </summary>
	private static readonly string StationPartName = "station";
	private static readonly string TrainPartName = "train";
	private static readonly string SupportPartName = "support";
	private static readonly string RailPartName = "rail";
	private static readonly string TrackPartName = "track";
	private static readonly string NodePartName = "node";
	/// <summary>
	/// The three color parts map to shader channels: Main to R, Secondary to G and Detail to B, in
	/// every setter, getter and default reader below.
	/// </summary>
	private static readonly string ChannelR = "_ChannelR";
	private static readonly string ChannelG = "_ChannelG";
	private static readonly string ChannelB = "_ChannelB";
	private static readonly string WPColorShaderName = "_WaterParkBuilding";
	/// <summary>
	/// Coaster materials whose lowercased name contains this prefix are treated as station parts
	/// alongside names containing "station".
	/// </summary>
	private static readonly string WaterParkMaterialName = "waterpark_";

    /// <summary>
    /// Gate for reading or applying defaults: GetDefaultColor returns null, ApplyLoadedColors and
    /// ApplyCurrentColors do nothing, and ApplyLoadedColorsAsync keeps waiting until it is true.
    /// </summary>
    private bool defaultColorsInitialized = false;
	/// <summary>
	/// Defaults per part group, white until one of the Initialize*DefaultColors methods or the
	/// compound prop path fills them; SetDefaultColor pushes these into the property blocks.
	/// </summary>
	private Color defaultEntityMainColor = Color.white;
	private Color defaultEntitySecondaryColor = Color.white;
	private Color defaultEntityDetailColor = Color.white;
	private Color defaultTrackMainColor = Color.white;
	private Color defaultTrackSecondaryColor = Color.white;
	private Color defaultTrackDetailColor = Color.white;
	private Color defaultTrainMainColor = Color.white;
	private Color defaultTrainSecondaryColor = Color.white;
	private Color defaultTrainDetailColor = Color.white;

	/// <summary>
	/// True means ApplyCurrentColorPart restores the default for that channel; ApplyLoadedColorPart
	/// sets it false when a color card is applied.
	/// </summary>
	private bool isMainColorDefault = true;
	private bool isSecondaryColorDefault = true;
	private bool isDetailColorDefault = true;
	private bool isTrackMainColorDefault = true;
	private bool isTrackSecondaryColorDefault = true;
	private bool isTrackDetailColorDefault = true;
	private bool isTrainMainColorDefault = true;
	private bool isTrainSecondaryColorDefault = true;
	private bool isTrainDetailColorDefault = true;

	/// <summary>
	/// Color card ids per channel and group, looked up in CardDatabase by ApplyCurrentColorPart; a
	/// null or empty id counts as not customized in IsEntityCustomized.
	/// </summary>
	private string currentCustomMainColor = null;
	private string currentCustomSecondaryColor = null;
	private string currentCustomDetailColor = null;
	private string currentCustomTrackMainColor = null;
	private string currentCustomTrackSecondaryColor = null;
	private string currentCustomTrackDetailColor = null;
	private string currentCustomTrainMainColor = null;
	private string currentCustomTrainSecondaryColor = null;
	private string currentCustomTrainDetailColor = null;

	/// <summary>
	/// Set after every model load by scanning for prop-light nodes; SetNightLightsState skips the
	/// light-toggle walk when it is false.
	/// </summary>
	private bool hasLightVFX = false;

	/// <summary>
	/// Container for the influence area, created lazily by CreateOrUpdateRadiusOfInfluenceTiles and
	/// shown or hidden as a whole.
	/// </summary>
	public GameObject areaOfInfluenceTiles;
	private GameObject blueTile;
	private static GameObject blueTilePrefab = null;
	private MaterialPropertyBlock materialPropertyBlockBlueTile;
	/// <summary>
	/// Influence range in tiles at the entity's current level; 0 means no area is created or shown.
	/// </summary>
	private int rangeOfInfluence = 0;
	/// <summary>
	/// Sound handles start at -1 before any looping sound has been started; StopLoopingSound3D is
	/// still called with them.
	/// </summary>
	private int brokenSoundId = -1;
	private int upgradeSoundId = -1;

	/// <summary>
	/// Boxed into the object parameter of OnCompoundPropSubPrefabLoaded; parentTransform is the
	/// placeholder child the sub-part is placed under.
	/// </summary>
	public struct OnCompoundPropSubPrefabLoadedParam
	{
		public Transform parentTransform;
		public BaseCardData parkEntityData;
		public BaseCardData subPrefabData;
		public bool isFirstAttempt;
		public string assetBundleName;
	}

	/// <summary>
	/// Boxed into the object parameter of OnPrefabLoaded; isFirstAttempt is true only when
	/// LoadAndGetParkEntityGameObjectFromPrefab created the component itself.
	/// </summary>
	public struct OnParkEntityComponentLoadedParam
	{
		public BaseCardData cardData;
		public bool isNewEntity;
		public bool isFirstAttempt;
		public string assetBundleName;
	}

	/// <summary>
	/// Invoked as (this component, whether a prefab was instantiated, isFirstAttempt) once a load
	/// finishes; wired only when a new component is created.
	/// </summary>
	private Action<ParkEntityComponent, bool, bool> OnParkEntityComponentCreatedAction;
	/// <summary>
	/// MeshRenderers under this GameObject used for tinting and night lights; BYO and compound
	/// entities fill it later, and the tint methods reload it when it is null or holds a destroyed
	/// renderer.
	/// </summary>
	private MeshRenderer[] renderers;
	/// <summary>
	/// One block per part group. Each carries the tint toggle and color plus the three channel
	/// colors, so a renderer's single SetPropertyBlock call carries both its tint and its recolor.
	/// </summary>
	private MaterialPropertyBlock materialPropertyBlockEntity;
	private MaterialPropertyBlock materialPropertyBlockTrain;
	private MaterialPropertyBlock materialPropertyBlockRail;
	/// <summary>
	/// AudioSources of the model, enabled and disabled with animation; refetched from all children
	/// when empty or holding a destroyed source.
	/// </summary>
	private AudioSource[] sounds = null;
	/// <summary>
	/// Both start at the compound's child count. The first drops for every sub-part resolved, found
	/// or not, and removes the loading view at 0. The second drops only on a successful load and
	/// triggers color setup at 0.
	/// </summary>
	private int compoundPropSubPrefabCount = 0;
	private int compoundPropSubPrefabLoadedCount = 0;
	/// <summary>
	/// Bound once, by the first InitializeParkEntity call, and set to null in OnDestroy after
	/// Dispose.
	/// </summary>
	protected ParkEntity parkEntity;

	/// <summary>
	/// Entry point for building or retrying an entity's model. It loads the shared VFX prefabs
	/// once, picks the load id (skin first), and creates the GameObject and component on a first
	/// attempt. It then reuses a same-id entity's source prefab or reads from Resources, and passes
	/// the prefab to OnPrefabLoaded. If no prefab is found it logs an error and returns without
	/// calling OnPrefabLoaded, so the creation callback is not invoked for that attempt.
	/// </summary>
	public static void LoadAndGetParkEntityGameObjectFromPrefab(BaseCardData peData, ParkEntity parkEntity, bool isNewEntity, ParkEntityComponent peComponent = null)
	{
		// The loading view is shown only once the park's initial entity load has finished;
		// OnPrefabLoaded and the compound sub-part path remove it under the same
		// LoadedParkEntities condition.
		if (ParkManager.currentParkManager.LoadedParkEntities)
		{
			AtomViewsManager.SetLoadingView(AtomViewNames.PARK_ENTITY_LOAD);
		}

		if (brokenVFXPrefab == null)
		{
			brokenVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_BROKEN_VFX);
			softCollectVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_SOFT_COLLECT_VFX);
			hardCollectVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_PARK_ENTITY_HARD_COLLECT_VFX);
			heartCollectVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_PARK_ENTITY_HEART_COLLECT_VFX);
			fameCollectVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_PARK_ENTITY_FAME_COLLECT_VFX);
			cardUpgradeVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_UPGRADE_VFX);
			entityPlacedVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_ENTITY_PLACED_VFX);
			entityRemovedVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_PARK_ENTITY_REMOVED_VFX);
			coasterCloseTrackVFXPrefab = (GameObject)Resources.Load(RESOURCE_VFX_PATH + PREFAB_AND_TAG_PARK_COASTER_CLOSE_TRACK_VFX);
		}

		// A non-empty AppliedSkinId wins over the card's own identificationName; isSkinLoad then
		// rules out reusing another entity's prefab.
		string loadPath = parkEntity.AppliedSkinId;
		bool isSkinLoad = true;
		if (string.IsNullOrEmpty(loadPath))
		{
			loadPath = peData.identificationName;
			isSkinLoad = false;
		}

        // isFirstAttempt is derived from the caller passing no component, so a retry with an
        // existing component is reported to the callback as a later attempt.
        OnParkEntityComponentLoadedParam localData = new OnParkEntityComponentLoadedParam
        {
            cardData = peData,
            isNewEntity = isNewEntity,
            isFirstAttempt = peComponent == null
        };

		if (peComponent == null)
		{
			// Named after the card even when a skin is loaded. The callback is wired only here, so
			// a retry that passes in its own component keeps whatever callback it already had.
			GameObject peGameObject = new GameObject(peData.identificationName);
			peComponent = peGameObject.AddComponent<ParkEntityComponent>();
			peComponent.OnParkEntityComponentCreatedAction = parkEntity.OnParkEntityComponentInitialized;
		}

		List<ParkEntity> existingEntities = null;
		// Reusing an on-screen copy is allowed only for a plain model on the first attempt. Skins,
		// BYO coasters and compound props always load from Resources.
		if (!isSkinLoad && localData.isFirstAttempt && peData.cardType != CardTypeEnum.BYO && peData.subCategory != SubCategoryEnum.Compound)
		{
			existingEntities = ParkManager.currentPark.GetParkEntitiesById(loadPath);
		}

		// Clones the prefab that an already loaded entity of the same id was made from instead of
		// reading from Resources, not that entity's model, which carries its runtime effects and
		// hidden parts. That copy must itself carry no skin, or the wrong model would be cloned.
		if (existingEntities != null && existingEntities.Count > 0 && existingEntities[0].VisualsLoaded && string.IsNullOrEmpty(existingEntities[0].AppliedSkinId))
		{
			localData.assetBundleName = null;
			// OnPrefabLoaded stores this same prefab as the new copy's loadedPrefab, so later
			// copies of the id keep cloning the Resources asset rather than any live model.
			peComponent.OnPrefabLoaded(localData, existingEntities[0].ParkEntityComponentInstance.loadedPrefab);
			return;
		}

		GameObject entityPrefab = null;
		// In water park the WP folder is tried first and the classic folder is the fallback; with
		// id "X" that is "ItemsWP/X", then "Items/X". A classic park reads only "Items/X".
		bool isWaterPark = SystemManager.IsPlayingWaterPark();
		if (isWaterPark)
		{
			entityPrefab = (GameObject)Resources.Load(RESOURCE_WP_ASSET_PATH + loadPath);
		}
		else
		{
			entityPrefab = (GameObject)Resources.Load(RESOURCE_ASSET_PATH + loadPath);
		}
		if (entityPrefab == null && isWaterPark)
		{
			entityPrefab = (GameObject)Resources.Load(RESOURCE_ASSET_PATH + loadPath);
		}
		if (entityPrefab == null)
		{
			DebugTools.LogError("ParkEntityComponent - Error loading park entity " + loadPath);
			return;
		}
		else
		{
			localData.assetBundleName = null;
			peComponent.OnPrefabLoaded(localData, entityPrefab);
		}
	}

	/// <summary>
	/// Receives the chosen prefab (or null) for a model load; the object parameter must be a boxed
	/// OnParkEntityComponentLoadedParam. It instantiates the prefab under this GameObject and wires
	/// its sound and texture animation helpers. For a compound prop it fills each placeholder child
	/// with its sub-part. It then invokes the creation callback and scans for lights and renderers.
	/// On a null prefab only the callback runs, with success false.
	/// </summary>
	private void OnPrefabLoaded(object callbackParameter, GameObject prefab)
	{
		OnParkEntityComponentLoadedParam cbParameter = (OnParkEntityComponentLoadedParam)callbackParameter;
		if (ParkManager.currentParkManager.LoadedParkEntities)
		{
			// A compound prop keeps the loading view until its sub-parts are resolved; all other
			// entities remove it here.
			if (cbParameter.cardData.cardType != CardTypeEnum.Prop || cbParameter.cardData.subCategory != SubCategoryEnum.Compound)
			{
				AtomViewsManager.RemoveLoadingView(AtomViewNames.PARK_ENTITY_LOAD);
			}
		}
		if (prefab == null)
		{
			if (OnParkEntityComponentCreatedAction != null)
			{
				OnParkEntityComponentCreatedAction(this, false, cbParameter.isFirstAttempt);
			}

			return;
		}

		// Recorded before instantiating so other entities with the same id can clone this source
		// prefab instead of this entity's live model.
		loadedPrefab = prefab;
		GameObject newItem = Instantiate(prefab) as GameObject;
		newItem.transform.SetParent(gameObject.transform);
		// Only AudioSources on the model root are collected here; Start falls back to searching
		// all children when this finds none.
		sounds = newItem.GetComponents<AudioSource>();
		SoundSource soundSourceHolder = newItem.GetComponent<SoundSource>();

		if (soundSourceHolder != null)
		{
			// Gives the model's SoundSource a back reference to this component.
			soundSourceHolder.parkEntityComponent = this;
		}

		AnimateTiledTexture animateTiledTexture = newItem.GetComponent<AnimateTiledTexture>();
		if (animateTiledTexture != null)
		{
			// Awake already created the entity block, since AddComponent on an active GameObject
			// runs Awake at once, so the texture animator receives a live block shared with
			// tinting and recoloring.
			animateTiledTexture.Initialize(materialPropertyBlockEntity);
		}

		if (cbParameter.cardData.cardType == CardTypeEnum.Prop && cbParameter.cardData.subCategory == SubCategoryEnum.Compound)
		{
			string parkEntityId = string.Empty;
			GameObject prefabToSpawn = null;
			// Each direct child of a compound prop is a placeholder whose name gives the id of the
			// sub-part model to load into it.
			compoundPropSubPrefabCount = newItem.transform.childCount;
			compoundPropSubPrefabLoadedCount = compoundPropSubPrefabCount;
			for (int i = compoundPropSubPrefabCount - 1; i >= 0; i--)
			{
				Transform compositePrefabTransform = newItem.transform.GetChild(i);
				parkEntityId = compositePrefabTransform.name;
				// The id is the name's text before the first space, so a placeholder called "Bench
				// 2" loads the model "Bench".
				string[] splitName = parkEntityId.Split(' ');
				if (splitName.Length > 0)
				{
					parkEntityId = splitName[0];
				}

				OnCompoundPropSubPrefabLoadedParam cbCompositeParameter = new OnCompoundPropSubPrefabLoadedParam
				{
					parentTransform = compositePrefabTransform,
					parkEntityData = cbParameter.cardData,
					isFirstAttempt = true
				};

				// Sub-parts are looked up in ItemsWP in water park and in Items otherwise, with no
				// fallback between the two folders here.
				if (SystemManager.IsPlayingWaterPark())
				{
					prefabToSpawn = (GameObject)Resources.Load(RESOURCE_WP_ASSET_PATH + parkEntityId);
				}
				else
				{
					prefabToSpawn = (GameObject)Resources.Load(RESOURCE_ASSET_PATH + parkEntityId);
				}
				if (prefabToSpawn != null)
				{
					OnCompoundPropSubPrefabLoaded(cbCompositeParameter, prefabToSpawn);
				}
				else
				{
					// A missing sub-part lowers only the resolve counter, so the loaded counter
					// never reaches zero and the prop's color setup in
					// OnCompoundPropSubPrefabLoaded does not run for this model.
					DebugTools.LogError("ParkEntityComponent - Couldn't find sub part of compound prop with id: " + parkEntityId);
					compoundPropSubPrefabCount--;
					if (compoundPropSubPrefabCount <= 0 && ParkManager.currentParkManager.LoadedParkEntities)
					{
						AtomViewsManager.RemoveLoadingView(AtomViewNames.PARK_ENTITY_LOAD);
					}
				}

			}
		}

		// A newly placed BYO coaster gets its station set to the basic look for its coaster type;
		// this expects a CoasterStationVisuals somewhere in the model.
		if (cbParameter.isNewEntity && cbParameter.cardData is BYOCoasterData)
		{
			CoasterStationVisuals coasterStationVisualsComponent = newItem.GetComponentInChildren<CoasterStationVisuals>();
			coasterStationVisualsComponent.InitializeValues(cbParameter.cardData.GetCoasterType());
			coasterStationVisualsComponent.ChangeToBasicStationVisuals();
		}

		// Instantiate adds "(Clone)" to the name; restoring the prefab's name lets
		// transform.Find(loadPath) in InitializeParkEntity and ApplySkin locate the model.
		newItem.name = prefab.name;

		if (OnParkEntityComponentCreatedAction != null)
		{
			OnParkEntityComponentCreatedAction(this, true, cbParameter.isFirstAttempt);
		}

		// Scans the whole hierarchy under this GameObject, so prop lights in compound sub-parts
		// loaded above are counted too.
		hasLightVFX = CheckHasLightVFX(gameObject.transform);

		// BYO coasters and compound props skip caching here; compound props cache after their
		// sub-parts load, and the tint methods reload the cache on demand for coasters.
		if (cbParameter.cardData.cardType != CardTypeEnum.BYO && cbParameter.cardData.subCategory != SubCategoryEnum.Compound)
		{
			renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		}
	}

	/// <summary>
	/// Places one compound sub-part under its placeholder, keeping the placeholder's local
	/// position, rotation and scale (worldPositionStays false). After the last successful sub-part
	/// it applies the prop's red, green and blue color codes as both custom and default colors. It
	/// then caches renderers, queues the saved color cards and refreshes the world blocks under the
	/// entity. For a null prefab on a first attempt it reports an error dialog during play, or sets
	/// errorLoadingParkEntity during the initial park load.
	/// </summary>
	private void OnCompoundPropSubPrefabLoaded(object callbackParameter, GameObject prefab)
	{
		OnCompoundPropSubPrefabLoadedParam compositeCallbackParameter;
		BaseCardData parentCardData = null;
		if (callbackParameter is OnCompoundPropSubPrefabLoadedParam)
		{
			compositeCallbackParameter = (OnCompoundPropSubPrefabLoadedParam)callbackParameter;
			if (prefab != null)
			{
				prefab = Instantiate(prefab) as GameObject;
				prefab.transform.SetParent(compositeCallbackParameter.parentTransform, false);
				parentCardData = compositeCallbackParameter.parkEntityData;
				compoundPropSubPrefabLoadedCount--;
				compoundPropSubPrefabCount--;
				if (compoundPropSubPrefabCount <= 0 && ParkManager.currentParkManager.LoadedParkEntities)
				{
					AtomViewsManager.RemoveLoadingView(AtomViewNames.PARK_ENTITY_LOAD);
				}
			}
			else
			{
				if (compositeCallbackParameter.isFirstAttempt)
				{
					if (ParkManager.currentParkManager.LoadedParkEntities)
					{
						DebugTools.LogError("ParkEntityComponent - Error loading composite prop part: " + compositeCallbackParameter.subPrefabData.identificationName);
						ParkManager.currentParkManager.ShowErrorLoadingResourceDialog();
					}
					else
					{
						ParkManager.currentParkManager.errorLoadingParkEntity = true;
					}
					compositeCallbackParameter.isFirstAttempt = false;
					compoundPropSubPrefabCount--;
				}
				if (compoundPropSubPrefabCount <= 0 && ParkManager.currentParkManager.LoadedParkEntities)
				{
					AtomViewsManager.RemoveLoadingView(AtomViewNames.PARK_ENTITY_LOAD);
				}
				return;
			} 

			if (compoundPropSubPrefabLoadedCount <= 0)
			{
				PropData propData = parentCardData as PropData;
				if (propData != null)
				{
					// Each color code is applied to the live blocks and also stored as the
					// default, so a later reset to default brings back the prop's own codes rather
					// than the material colors.
					Color customColor = propData.GetColorFromCode(propData.red);
					SetCustomColor(EntityColorParts.Main, customColor, CoasterColorPartFilters.None);
					defaultEntityMainColor = customColor;
					customColor = propData.GetColorFromCode(propData.green);
					SetCustomColor(EntityColorParts.Secondary, customColor, CoasterColorPartFilters.None);
					defaultEntitySecondaryColor = customColor;
					customColor = propData.GetColorFromCode(propData.blue);
					SetCustomColor(EntityColorParts.Detail, customColor, CoasterColorPartFilters.None);
					defaultEntityDetailColor = customColor;

					// Marking defaults ready here is what releases ApplyLoadedColorsAsync below,
					// which then waits only for parkEntity to be bound.
					defaultColorsInitialized = true;
					renderers = gameObject.GetComponentsInChildren<MeshRenderer>();

					CoroutineRunner.RunCoroutine(ApplyLoadedColorsAsync());
					ParkManager.currentParkManager.ForceRefreshUnderbuildingWorldBlocks(parkEntity);
				}
			}
		}
	}

	/// <summary>
	/// Replaces the model with the given skin, or with the base card model when skinId is null,
	/// loading from the classic Items folder only. The new model goes through OnPrefabLoaded as a
	/// first attempt, so the creation callback fires again. It is then moved under
	/// visualComponentsParent at child 0, like in InitializeParkEntity.
	/// </summary>
	public void ApplySkin(string skinId)
	{
		GameObject.Destroy(parkEntity.parkEntityModels);
		string loadPath = skinId == null ? parkEntity.parkEntityData.identificationName : skinId;
		GameObject entityPrefab = (GameObject)Resources.Load(RESOURCE_ASSET_PATH + loadPath);

		OnParkEntityComponentLoadedParam callbackData = new OnParkEntityComponentLoadedParam
		{
			cardData = parkEntity.parkEntityData,
			isNewEntity = false,
			isFirstAttempt = true
		};

		OnPrefabLoaded(callbackData, entityPrefab);
		parkEntity.parkEntityModels = transform.Find(loadPath).gameObject;
		parkEntity.parkEntityModels.transform.SetParent(parkEntity.visualComponentsParent.transform, false);
		parkEntity.parkEntityModels.transform.localPosition = Vector3.zero;
		parkEntity.parkEntityModels.transform.SetAsFirstSibling();

		// Renderer-dependent work waits a frame because Destroy on the old model takes effect only
		// at the end of the frame; reading renderers now would still include the old ones.
		CoroutineRunner.RunCoroutine(ApplyRendererDependentValuesToLoadedSkin());
	}

	/// <summary>
	/// Runs one frame after a skin swap: rebuilds the renderer cache and reapplies the entity's
	/// visual state. It then reads defaults from the new materials and resets the three channels
	/// with ids 0 to 2 to default, clearing their card ids to empty. Night lights are reapplied
	/// because the new materials start with whatever value they hold.
	/// </summary>
	private IEnumerator ApplyRendererDependentValuesToLoadedSkin()
	{
		yield return null;

		ReloadRendererReferences();
		parkEntity.ApplyVisualState();
		InitializeMainDefaultColors();
		for (int i = 0; i < 3; ++i)
		{
			SetDefaultColor((EntityColorParts)i, CoasterColorPartFilters.None);
			SetCustomColorId((EntityColorParts)i, CoasterColorPartFilters.None, string.Empty);
			SetIsDefaultColor((EntityColorParts)i, CoasterColorPartFilters.None, true);
		}

		if (ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime())
		{
			CoroutineRunner.RunCoroutine(SetNightLightsState());
		}
	}

	/// <summary>
	/// GetComponentsInChildren skips inactive objects, so callers reload after activating parts or
	/// swapping models to keep tinting and night lights reaching every visible renderer.
	/// </summary>
	public void ReloadRendererReferences()
	{
		renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
	}

	/// <summary>
	/// Creating the entity block here, before any load, guarantees OnPrefabLoaded can hand it to
	/// AnimateTiledTexture.
	/// </summary>
	private void Awake()
	{
		InitializeDefaultPropertyBlock();
	}

	/// <summary>
	/// Every collected AudioSource starts disabled; SetAnimationEnabled is what turns them back on
	/// with the animation.
	/// </summary>
	private void Start()
	{
		if (sounds == null || sounds.Length <= 0)
		{
			sounds = gameObject.GetComponentsInChildren<AudioSource>();
		}
		if (sounds != null)
		{
			foreach (AudioSource source in  sounds)
			{
				if (source != null)
				{
					source.enabled = false;
				}
			}
		}
			
	}

	/// <summary>
	/// Binds the ParkEntity on the first call and creates visualComponentsParent (plus influence
	/// tiles when the entity affects others); later calls skip binding. With visualsLoaded it swaps
	/// any placeholder for the real model, sets up colors, hooks peep sounds and applies night
	/// lights. Without it, it builds a gray box placeholder sized to the footprint, using the
	/// building material. After the first call parkEntityToInitialize is used only to read the skin
	/// or card id.
	/// </summary>
	public void InitializeParkEntity(ParkEntity parkEntityToInitialize, bool visualsLoaded)
	{
		if (parkEntity == null)
		{
			parkEntity = parkEntityToInitialize;
			parkEntity.ParkEntityComponentInstance = this;
			parkEntity.gameObject = gameObject;

			parkEntity.visualComponentsParent = new GameObject();
			parkEntity.visualComponentsParent.transform.SetParent(parkEntity.gameObject.transform, false);
			parkEntity.visualComponentsParent.transform.localPosition = Vector3.zero;

			// Only entities whose data influences others get the influence area container and
			// tile.
			if (ParkEntityIdentityHelper.DoesParkEntityDataInfluenceOthers(parkEntity.parkEntityData))
			{
				CreateOrUpdateRadiusOfInfluenceTiles();
			}

		}

		if (visualsLoaded)
		{
			// The box shown while visuals were loading is removed once the real model exists.
			if (parkEntity.boxPlaceholder != null)
			{
				GameObject.Destroy(parkEntity.boxPlaceholder);
				parkEntity.boxPlaceholder = null;
			}

			string loadPath = parkEntityToInitialize.AppliedSkinId;
			if (string.IsNullOrEmpty(loadPath))
			{
				loadPath = parkEntityToInitialize.parkEntityData.identificationName;
			}

			// Reparents the model under visualComponentsParent, so that node alone holds all
			// visuals. SetAsFirstSibling keeps the model at child 0.
			parkEntity.parkEntityModels = transform.Find(loadPath).gameObject;
			parkEntity.parkEntityModels.transform.SetParent(parkEntity.visualComponentsParent.transform, false);
			parkEntity.parkEntityModels.transform.localPosition = Vector3.zero;
			parkEntity.parkEntityModels.transform.SetAsFirstSibling();

			// Compound props skip this block because their colors were set when the last sub-part
			// loaded.
			if (parkEntity.parkEntityData.subCategory != SubCategoryEnum.Compound)
			{
				if (SystemManager.IsPlayingWaterPark())
				{
                    // Water park defaults always come from the card's color codes; saved color
                    // cards are applied at once only for recolorable collectibles.
                    InitializeMainDefaultColors();

                    if (parkEntity.parkEntityData.recolor && parkEntity.parkEntityData is CollectiblePEData)
					{
						ApplyLoadedColors();
					}
				}
				else
				{
					// Classic props apply their card color codes as custom colors only; the
					// defaults below still come from the materials.
					if (parkEntity.parkEntityData.cardType == CardTypeEnum.Prop)
					{
						Color customColor = parkEntity.parkEntityData.GetColorFromCode(parkEntity.parkEntityData.red);
						SetCustomColor(EntityColorParts.Main, customColor, CoasterColorPartFilters.None);
						customColor = parkEntity.parkEntityData.GetColorFromCode(parkEntity.parkEntityData.green);
						SetCustomColor(EntityColorParts.Secondary, customColor, CoasterColorPartFilters.None);
						customColor = parkEntity.parkEntityData.GetColorFromCode(parkEntity.parkEntityData.blue);
						SetCustomColor(EntityColorParts.Detail, customColor, CoasterColorPartFilters.None);
					}

					// The defaults are read from the materials only once; collectibles then get
					// their saved color cards applied immediately.
					if (parkEntity.parkEntityData.recolor && !defaultColorsInitialized)
					{
                        InitializeMainDefaultColors();

                        if (parkEntity.parkEntityData is CollectiblePEData)
						{
							ApplyLoadedColors();
						}
					}
				}
			}

			// The peep sound hook is removed again in OnDestroy.
			BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
			if (basicBrick != null)
			{
				basicBrick.PlaySoundOnPeep += PlaySoundOnPeeps;
			}

			if (ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime())
			{
				CoroutineRunner.RunCoroutine(SetNightLightsState());
			}
		}
		else if (parkEntity.boxPlaceholder == null)
		{
			// Placeholder box sized 10 units per tile: a footprint of 2 by 3 with height 4 gives
			// makeBlock(20, 40, 30). Height comes from BaseParkEntityData, else from the coaster
			// station data of a BYO coaster, else 0.
			Material buildingMaterial = Resources.Load<Material>(CoasterEditor.BuildingMaterial);
			if (buildingMaterial != null)
			{
				parkEntity.boxPlaceholder = new GameObject();
				MeshRenderer meshRenderer = parkEntity.boxPlaceholder.AddComponent<MeshRenderer>();
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				meshRenderer.material = buildingMaterial;
				parkEntity.boxPlaceholder.AddComponent<MeshFilter>();
				Point size = parkEntity.GetCurrentSizing();
				int h = 0;
				if (parkEntity.parkEntityData is BaseParkEntityData)
				{
					h = ((BaseParkEntityData)parkEntity.parkEntityData).height;
				}
				else if (parkEntity.parkEntityData is BYOCoasterData && parkEntity.construction.GetBrick<CoasterBrick>() != null)
				{
					h = parkEntity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height;
				}
				parkEntity.boxPlaceholder.AddComponent<block_mesh>().makeBlock(size.x * 10, h * 10, size.y * 10);
				parkEntity.boxPlaceholder.transform.SetParent(parkEntity.visualComponentsParent.transform, false);
				parkEntity.boxPlaceholder.transform.localPosition = Vector3.zero;
			}

		}

	}

	public ParkEntity ParkEntity
	{
		get
		{
			return parkEntity;
		}
	}

	/// <summary>
	/// Unsubscribes the peep sound, stops the broken loop sound (its handle may still be -1) and
	/// disposes the ParkEntity before dropping the reference.
	/// </summary>
	public void OnDestroy()
	{
		BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
		if (basicBrick != null)
		{
			basicBrick.PlaySoundOnPeep -= PlaySoundOnPeeps;
		}

		SoundManager.Instance.StopLoopingSound3D(brokenSoundId);

		parkEntity.Dispose();
		parkEntity = null;
	}

	/// <summary>
	/// Four slots, one per side; slot 0 being null is the only check for whether arrows exist.
	/// </summary>
	protected GameObject[] movingArrows = new GameObject[4];
	protected static readonly string PARK_ENTITY_PREFABS_PATH = "Environment/ParkEntity_Editing";
	protected static readonly string PARK_ENTITY_MOVING_ARROWS_NAME = "ParkEntity_MovingArrow";
	/// <summary>
	/// Places four arrows around the footprint at height 2, on the +z, +x, -z and -x sides. Half
	/// extents are (1 + size) * 10 / 2 truncated, so a horizontal size of 3 gives 20. Arrow i uses
	/// the position and angle of rotation index (r + i), wrapping past 3 to Rotated_0, so arrow 0
	/// always faces the entity's own rotation.
	/// </summary>
	public void CreateMovingArrows()
    {
        if (movingArrows[0] == null)
        {
            int halfWidthInMeters = (int)(0.5f * ((1 + parkEntity.GetHorizontalSize()) * 10));
            int halfHeightInMeters = (int)(0.5f * ((1 + parkEntity.GetVerticalSize()) * 10));
            Vector3[] arrowProportionalPositions = { new Vector3(0, 2, halfHeightInMeters),
                                                     new Vector3(halfWidthInMeters, 2, 0),
                                                     new Vector3(0, 2, -halfHeightInMeters),
                                                     new Vector3(-halfWidthInMeters, 2, 0) };

            ParkConstants.RotationAngleMultiplier arrowRotation = parkEntity.GetRotation();
            for (int i = 0; i < movingArrows.Length; ++i)
            {
                movingArrows[i] = Instantiate(Resources.Load<GameObject>(Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_ARROWS_NAME)));
                Transform arrowTransform = movingArrows[i].transform;
                // Parented to the root first so localPosition is relative to the entity; the next
                // reparent keeps the world position and moves the arrow under
                // visualComponentsParent.
                arrowTransform.SetParent(gameObject.transform);
                arrowTransform.rotation = Quaternion.Euler(0, ParkConstants.ConvertRotationAngleMultiplierToAngle(arrowRotation), 0);
                arrowTransform.localPosition = arrowProportionalPositions[(int)arrowRotation];
                arrowTransform.SetParent(parkEntity.visualComponentsParent.transform);

                arrowRotation = (ParkConstants.RotationAngleMultiplier)(1 + (int)arrowRotation);
                if ((int)arrowRotation >= 4)
                {
                    arrowRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
                }
            }
        }

    }
    protected GameObject[] colorMovingArrows = new GameObject[4];
	protected static readonly string ParkEntityColorMovingArrowsName = "ParkEntity_ColorMovingArrow";
    /// <summary>
    /// Same layout as CreateMovingArrows with the color-mode arrow prefab, but the arrows stay
    /// parented to the entity root.
    /// </summary>
    public void CreateColorMovingArrows()
    {
        if (colorMovingArrows[0] == null)
        {
            int halfWidthInMeters = (int)(0.5f * ((1 + parkEntity.GetHorizontalSize()) * 10));
            int halfHeightInMeters = (int)(0.5f * ((1 + parkEntity.GetVerticalSize()) * 10));
            Vector3[] arrowProportionalPositions = { new Vector3(0, 2, halfHeightInMeters),
                                                     new Vector3(halfWidthInMeters, 2, 0),
                                                     new Vector3(0, 2, -halfHeightInMeters),
                                                     new Vector3(-halfWidthInMeters, 2, 0) };

            ParkConstants.RotationAngleMultiplier arrowRotation = parkEntity.GetRotation();
            for (int i = 0; i < colorMovingArrows.Length; ++i)
            {
                colorMovingArrows[i] = Instantiate(Resources.Load<GameObject>(Path.Combine(PARK_ENTITY_PREFABS_PATH, ParkEntityColorMovingArrowsName)));
                Transform arrowTransform = colorMovingArrows[i].transform;
                arrowTransform.SetParent(gameObject.transform);
                arrowTransform.rotation = Quaternion.Euler(0, ParkConstants.ConvertRotationAngleMultiplierToAngle(arrowRotation), 0);
                arrowTransform.localPosition = arrowProportionalPositions[(int)arrowRotation];

                arrowRotation = (ParkConstants.RotationAngleMultiplier)(1 + (int)arrowRotation);
                if ((int)arrowRotation >= 4)
                {
                    arrowRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
                }
            }
        }

    }

    /// <summary>
    /// On the first enable parkEntity is not yet bound and nothing happens; on later enables
    /// animation, extras and lighting follow ShouldBeAnimated.
    /// </summary>
    public void OnEnable()
    {
        if (parkEntity == null)
        {
            return;
        }

        bool shouldBeAnimated = parkEntity.ShouldBeAnimated();

        SetAnimationEnabled(shouldBeAnimated);
        SetExtrasInRideEnabled(shouldBeAnimated);
        SetLightingAnimationEnabled(shouldBeAnimated);
    }

    /// <summary>
    /// Only slot 0 is checked, relying on all four arrows being created and destroyed together.
    /// </summary>
    public void DestroyMovingArrows()
    {
        if (movingArrows[0] != null)
        {
            for (int i = 0; i < movingArrows.Length; ++i)
            {
                Destroy(movingArrows[i]);
                movingArrows[i] = null;
            }
        }
    }

    public void DestroyColorMovingArrows()
    {
        if (colorMovingArrows[0] != null)
        {
            for (int i = 0; i < colorMovingArrows.Length; ++i)
            {
                Destroy(colorMovingArrows[i]);
                colorMovingArrows[i] = null;
            }
        }
    }

    /// <summary>
    /// Rows 0 to availableTiles.Length - 1 are footprint tiles; any further rows hold the
    /// coaster-safe tiles placed around the footprint.
    /// </summary>
    protected GameObject[][] movingTiles;
    protected GameObject movingTilesParent;

    protected static readonly string PARK_ENTITY_MOVING_TILES_GREEN_NAME = "ParkEntity_GreenTile";
    protected static readonly string PARK_ENTITY_MOVING_TILES_RED_NAME = "ParkEntity_RedTile";
    protected static readonly string PARK_ENTITY_MOVING_TILES_YELLOW_NAME = "ParkEntity_YellowTile";
    protected static readonly string PARK_ENTITY_MOVING_TILES_CYAN_NAME = "ParkEntity_CyanTile";
    protected static readonly string ParkEntityMovingTilesWhiteName = "ParkEntity_WhiteTile";

	/// <summary>
	/// Lays one tile per footprint cell, 10 units apart at height 0.1, green when available and red
	/// when not. Cells a compound composition marks as empty are skipped but still advance the
	/// position. Extra rows place yellow or red coaster-safe tiles outside the footprint. Tiles are
	/// positioned in world space from the entity's position, so tiles kept from a previous call are
	/// simply moved.
	/// </summary>
	public void CreateOrUpdateMovingTiles(bool[][] availableTiles, bool[][] coasterSafeTiles)
	{
		if (availableTiles == null || availableTiles.Length == 0 || availableTiles[0].Length == 0)
		{
			DebugTools.LogError("ParkEntityComponent.CreateOrUpdateMovingTiles called with invalid parameters!");
			return;
		}

		// Update tiles if needed
		if (movingTiles != null && availableTiles.Length != movingTiles.Length)
		{
			DestroyMovingTiles();
		}

		// Create tiles if none are present
		if (movingTiles == null)
		{
			movingTiles = new GameObject[availableTiles.Length + coasterSafeTiles.Length][];
			for (int i = 0; i < availableTiles.Length; ++i)
			{
				movingTiles[i] = new GameObject[availableTiles[i].Length];
			}			

			int j = availableTiles.Length;
			int propIndex = 0;
			for (; j < movingTiles.Length; ++j)
			{
				movingTiles[j] = new GameObject[coasterSafeTiles[propIndex].Length];
				++propIndex;
			}

			movingTilesParent = new GameObject("MovingTiles");
			movingTilesParent.transform.SetParent(transform);
			movingTilesParent.transform.rotation = Quaternion.identity;
		}

		// Constants
		float sizeZ = parkEntity.GetVerticalSize(); // how much to move in the z direction
		float sizeX = parkEntity.GetHorizontalSize(); // how much to move in the x direction
		string prefabGreenPath = Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_GREEN_NAME);
		string prefabRedPath = Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_RED_NAME);
		string prefabYellowPath = Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_YELLOW_NAME);

		// Initial Position
		int tileWidth = 5;
		// Integer division centers the grid: for size 3 the corner is 10 left of center and x
		// offsets run -10, 0, +10; for size 2 it is also 10 left, the start shifts by 5, and
		// offsets are -5, +5.
		int halfWidthInMeters = 10 * (parkEntity.GetHorizontalSize() / 2);
		int halfHeightInMeters = 10 * (parkEntity.GetVerticalSize() / 2);
		Vector2 initialPosition = new Vector2(transform.position.x - halfWidthInMeters, transform.position.z - halfHeightInMeters);

		int posX = (parkEntity.GetHorizontalSize() % 2 == 0) ? tileWidth : 0;
		bool[][] compoundComposition = null;
		if (parkEntity.CompoundCompositionData != null)
		{
			compoundComposition = parkEntity.CompoundCompositionData.GetCompoundComposition(parkEntity.GetRotation());
		}

		for (int i = 0; i < availableTiles.Length; ++i)
		{
			int posZ = ((parkEntity.GetVerticalSize() % 2) == 0) ? tileWidth : 0;
			for (int j = 0; j < availableTiles[i].Length; ++j)
			{
				// Update tile if needed
				if (movingTiles[i][j] != null &&
					(availableTiles[i][j] && movingTiles[i][j].name != PARK_ENTITY_MOVING_TILES_GREEN_NAME ||
					!availableTiles[i][j] && movingTiles[i][j].name != PARK_ENTITY_MOVING_TILES_RED_NAME))
				{
					Destroy(movingTiles[i][j]);
					movingTiles[i][j] = null;
				}

				// Create tile if none is present
				if (compoundComposition == null || compoundComposition[i][j])
				{
					if (movingTiles[i][j] == null)
					{
						movingTiles[i][j] = Instantiate(Resources.Load<GameObject>(availableTiles[i][j] ? prefabGreenPath : prefabRedPath));
						movingTiles[i][j].transform.SetParent(movingTilesParent.transform);
					}

					movingTiles[i][j].transform.position = new Vector3(initialPosition.x + posX, 0.1f, initialPosition.y + posZ);
				}

				posZ += 10;
			} // for j

			posX += 10;
		} // for i

		// Coaster-safe tiles start one and a half tiles outside the corner on the longer axis and
		// one tile on the shorter one. With sizeX 3 and sizeZ 2, rows start at x -15, z -10 from
		// the corner; a row of two tiles then steps z by 10 * (2 + 1) = 30, jumping over the
		// footprint to its far side.
		posX = (sizeX < sizeZ) ? -(tileWidth * 2) : -(tileWidth * 3);
		int compositionIndex = availableTiles.Length;
		int propIndex2 = 0;
		for (; compositionIndex < movingTiles.Length; ++compositionIndex)
		{
			float posZ = (sizeX > sizeZ) ? -(tileWidth * 2) : -(tileWidth * 3);
			for (int j = 0; j < coasterSafeTiles[propIndex2].Length; ++j)
			{
				// Update tile if needed
				if (movingTiles[compositionIndex][j] != null &&
					(coasterSafeTiles[propIndex2][j] && movingTiles[compositionIndex][j].name != PARK_ENTITY_MOVING_TILES_YELLOW_NAME ||
					!coasterSafeTiles[propIndex2][j] && movingTiles[compositionIndex][j].name != PARK_ENTITY_MOVING_TILES_RED_NAME))
				{
					Destroy(movingTiles[compositionIndex][j]);
					movingTiles[compositionIndex][j] = null;
				}

				// Create tile if none is present
				if (movingTiles[compositionIndex][j] == null)
				{
					bool isCoasterSafeTile = coasterSafeTiles[propIndex2][j];
					movingTiles[compositionIndex][j] = Instantiate(Resources.Load<GameObject>(isCoasterSafeTile ? prefabYellowPath : prefabRedPath));
					movingTiles[compositionIndex][j].transform.SetParent(movingTilesParent.transform);
				}

				movingTiles[compositionIndex][j].transform.position = new Vector3(initialPosition.x + posX, 0.1f, initialPosition.y + posZ);

				if (sizeX > sizeZ)
				{
					posZ += coasterSafeTiles[propIndex2].Length > 2 ? 10 : (10 * (sizeZ + 1));
				}
				else
				{
					posZ += coasterSafeTiles[propIndex2].Length > 4 ? 10 : (j == 1) ? (sizeZ + 1) * 10 : 10;
				}
			} // for j

			posX += 10;
			++propIndex2;
		} // for i
	}

    /// <summary>
    /// Color mode variant of the footprint grid: every cell gets a white tile whatever its
    /// availability flag, using the same spacing and centering as CreateOrUpdateMovingTiles.
    /// </summary>
    public void CreateOrUpdateColorModeTiles(bool[][] availableTiles)
    {
        if (availableTiles == null || availableTiles.Length == 0 || availableTiles[0].Length == 0)
        {
            DebugTools.LogError("ParkEntityComponent.CreateOrUpdateColorModeTiles called with invalid parameters!");
            return;
        }

        // Update tiles if needed
        if (movingTiles != null && availableTiles.Length != movingTiles.Length)
        {
            DestroyMovingTiles();
        }

        // Create tiles if none are present
        if (movingTiles == null)
        {
            movingTiles = new GameObject[availableTiles.Length][];
            for (int i = 0; i < availableTiles.Length; ++i)
            {
                movingTiles[i] = new GameObject[availableTiles[i].Length];
            }            

            int j = availableTiles.Length;
            int propIndex = 0;
            for (; j < movingTiles.Length; ++j)
            {
                movingTiles[j] = new GameObject[0];
                ++propIndex;
            }

            movingTilesParent = new GameObject("MovingTiles");
            movingTilesParent.transform.SetParent(transform);
            movingTilesParent.transform.rotation = Quaternion.identity;
        }

        // Constants
        float sizeZ = parkEntity.GetVerticalSize(); // how much to move in the z direction
        string prefabGreenPath = Path.Combine(PARK_ENTITY_PREFABS_PATH, ParkEntityMovingTilesWhiteName);

        // Initial Position
        int tileWidth = 5;
        int halfWidthInMeters = 10 * (parkEntity.GetHorizontalSize() / 2);
        int halfHeightInMeters = 10 * (parkEntity.GetVerticalSize() / 2);
        Vector2 initialPosition = new Vector2(transform.position.x - halfWidthInMeters, transform.position.z - halfHeightInMeters);

        int posX = (parkEntity.GetHorizontalSize() % 2 == 0) ? tileWidth : 0;
        for (int i = 0; i < availableTiles.Length; ++i)
        {
            int posZ = ((parkEntity.GetVerticalSize() % 2) == 0) ? tileWidth : 0;
            for (int j = 0; j < availableTiles[i].Length; ++j)
            {
                // Update tile if needed
                if (movingTiles[i][j] != null &&
                    (availableTiles[i][j] && movingTiles[i][j].name != PARK_ENTITY_MOVING_TILES_GREEN_NAME ||
                    !availableTiles[i][j] && movingTiles[i][j].name != PARK_ENTITY_MOVING_TILES_RED_NAME))
                {
                    Destroy(movingTiles[i][j]);
                    movingTiles[i][j] = null;
                }

                // Create tile if none is present
                if (movingTiles[i][j] == null)
                {
                    movingTiles[i][j] = Instantiate(Resources.Load<GameObject>(prefabGreenPath));
                    movingTiles[i][j].transform.SetParent(movingTilesParent.transform);
                }

                movingTiles[i][j].transform.position = new Vector3(initialPosition.x + posX, 0.1f, initialPosition.y + posZ);
                posZ += 10;

            } // for j
            posX += 10;
        } // for i
    }

    /// <summary>
    /// Destroys every tile and the parent and nulls both, so the next Create call rebuilds the
    /// array from scratch.
    /// </summary>
    public void DestroyMovingTiles()
    {
        if (movingTiles != null)
        {
            for (int i = 0; i < movingTiles.Length; ++i)
            {
	            for (int j = 0; j < movingTiles[i].Length; ++j)
	            {
		            Destroy(movingTiles[i][j]);
		            movingTiles[i][j] = null;
	            }
            }
            movingTiles = null;

            Destroy(movingTilesParent);
            movingTilesParent = null;
        }
    }

    /// <summary>
    /// Shows or hides the nodes tagged as ride extras; prop lights are switched too only when
    /// hiding and shouldAffectLights is set.
    /// </summary>
    public void SetExtrasInRideEnabled(bool enabled = true, bool shouldAffectLights = false)
    {
        SetExtrasInRideEnabledRecursive(transform, enabled, shouldAffectLights);

        if (enabled)
        {
            // Reload references in case prefab lod levels were changed
            ReloadRendererReferences();
        }
    }

    /// <summary>
    /// Recursion stops at a matching node, so tagged nodes nested inside a tagged node are switched
    /// only through their parent.
    /// </summary>
    private void SetExtrasInRideEnabledRecursive(Transform currentTransform, bool enabled = true, bool shouldAffectLights = false)
    {
        int childCount = currentTransform.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            Transform childTransform = currentTransform.GetChild(i);

            if (childTransform.CompareTag(TAG_PARK_ENTITY_EXTRA) || (!enabled && shouldAffectLights && childTransform.CompareTag(TAG_PROP_LIGHT_VFX)))
            {
                childTransform.gameObject.SetActive(enabled);
            }
            else
            {
                SetExtrasInRideEnabledRecursive(childTransform, enabled, shouldAffectLights);
            }                
        }        
    }

    public static bool HasParameter(string paramName, Animator animator)
    {
        for (int i = 0; i < animator.parameters.Length; i++)
        {
            AnimatorControllerParameter param = animator.parameters[i];
            if (param.name == paramName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pauses or resumes the first Animator found below this object through its Paused parameter,
    /// when it is active and declares that parameter, and enables or disables the AudioSources to
    /// match. If a cached source was destroyed, the list is refetched from all children and the
    /// call repeats once; isReentrant stops further repeats.
    /// </summary>
    public void SetAnimationEnabled(bool animationEnabled = true, bool isReentrant = false)
    {
        Animator sourceAnimator = GetComponentInChildren<Animator>();
        if (sourceAnimator != null && sourceAnimator.gameObject.activeSelf && sourceAnimator.runtimeAnimatorController != null && AnimatorExtensions.HasParameter(ANIMATION_PARAMETER_PAUSED, sourceAnimator))
        {
            sourceAnimator.SetBool(ANIMATION_PARAMETER_PAUSED, !animationEnabled);
        }

		if (sounds == null || sounds.Length <= 0 || isReentrant)
		{
			sounds = gameObject.GetComponentsInChildren<AudioSource>();
		}
		if (sounds != null)
		{
			foreach (AudioSource source in sounds)
			{
				if (source != null)
				{
					source.enabled = animationEnabled;
				}
				else if (!isReentrant)
				{
					SetAnimationEnabled(animationEnabled, true);
					break;
				}
			}
		}

    }

	/// <summary>
	/// Any previous broken loop sound is stopped first so repeated calls never stack loops; a new
	/// one starts only when broken.
	/// </summary>
	public void SetBrokenVFX(bool broken = true)
	{
		SoundManager.Instance.StopLoopingSound3D(brokenSoundId);
			
		if (broken)
		{
			brokenSoundId = SoundManager.Instance.PlayLoopingSound3D(SoundManager.Instance.SoundBank.Broken3D, transform.position, DISTANCE_FOR_PEEPS_SOUND);
		}		

		SetBrokenVFXRecursive(transform, broken);
	}

	/// <summary>
	/// A broken-tagged anchor gets the component's single broken effect, reset to the default color
	/// and registered with BrokenFXManager. When repaired, each particle renderer fades to alpha 0
	/// over 2 seconds and the instance is destroyed after the standard VFX duration. Particle
	/// systems and renderers are paired by index only when their counts match.
	/// </summary>
	private void SetBrokenVFXRecursive(Transform currentTransform, bool broken)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_BROKEN_VFX))
			{
				if (broken)
				{
					if (brokenVFXPrefabInstance == null)
					{
						brokenVFXPrefabInstance = Instantiate(brokenVFXPrefab);
						brokenVFXPrefabInstance.transform.SetParent(childTransform, false);
					}

					ParticleSystem[] particleSystems = brokenVFXPrefabInstance.GetComponentsInChildren<ParticleSystem>();
					Renderer[] particleSystemRenderers = brokenVFXPrefabInstance.GetComponentsInChildren<Renderer>();
					if (particleSystems != null && particleSystems.Length > 0 && particleSystems.Length == particleSystemRenderers.Length)
					{
						int numberOfSystems = particleSystems.Length;
						for (int j = 0; j < numberOfSystems; ++j)
						{
							// Renderer.material gives each particle renderer its own material
							// instance, so this color change and the later fade affect only this
							// entity's effect.
							particleSystemRenderers[j].material.SetColor(BROKEN_VFX_MATERIAL_COLOR_PROPERTY_NAME, BROKEN_VFX_DEFAULT_COLOR);
						}
					}
					BrokenFXManager.Instance.AddBrokenEntity(particleSystems);
				}
				else
				{
					if (brokenVFXPrefabInstance != null)
					{
						ParticleSystem[] particleSystems = brokenVFXPrefabInstance.GetComponentsInChildren<ParticleSystem>();
						Renderer[] particleSystemRenderers = brokenVFXPrefabInstance.GetComponentsInChildren<Renderer>();
						if (particleSystems != null && particleSystems.Length > 0 && particleSystems.Length == particleSystemRenderers.Length)
						{
							int numberOfSystems = particleSystems.Length;
							for (int j = 0; j < numberOfSystems; ++j)
							{
								particleSystemRenderers[j].material.DOColor(BROKEN_VFX_FADE_COLOR, BROKEN_VFX_MATERIAL_COLOR_PROPERTY_NAME, 2f);
							}
						}
						CoroutineRunner.RunCoroutine(RemoveBrokenVFXInstance());
					}
				}
			}
			else
			{
				SetBrokenVFXRecursive(childTransform, broken);
			}
		}
	}

	/// <summary>
	/// Waits the standard VFX duration, long enough for the two-second fade, then destroys the
	/// broken effect and clears the field.
	/// </summary>
	private IEnumerator RemoveBrokenVFXInstance()
	{
		if (brokenVFXPrefabInstance != null)
		{
			yield return waitForSecondsVFXStopCoroutine;
			Destroy(brokenVFXPrefabInstance);
			brokenVFXPrefabInstance = null;
		}
	}

	/// <summary>
	/// Plays the drop sound for the current park type and a placed effect at each placed-VFX
	/// anchor; each instance removes itself after the VFX duration.
	/// </summary>
	public void PlayPlacedVFX()
	{
		if (SystemManager.IsPlayingWaterPark())
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WaterParkDrop);
		}
		else
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Drop);
		}

		PlayPlacedVFXRecursive(transform);
	}

	private void PlayPlacedVFXRecursive(Transform currentTransform)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_PLACED_VFX))
			{
				GameObject entityPlacedVFXPrefabInstance = Instantiate(entityPlacedVFXPrefab);
				entityPlacedVFXPrefabInstance.transform.SetParent(childTransform, false);
				ParticleSystem particleSystem = entityPlacedVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}
				CoroutineRunner.RunCoroutine(RemovePlacedVFXInstance(entityPlacedVFXPrefabInstance));
			}
			else
			{
				PlayPlacedVFXRecursive(childTransform);
			}
		}
	}

	private IEnumerator RemovePlacedVFXInstance(GameObject entityPlacedVFXPrefabInstance)
	{
		if (entityPlacedVFXPrefabInstance != null)
		{
			yield return waitForSecondsVFXStopCoroutine;
			Destroy(entityPlacedVFXPrefabInstance);
			entityPlacedVFXPrefabInstance = null;
		}
	}

	/// <summary>
	/// After starting the removal effects it hides every node that holds no VFX, so only the
	/// effects stay visible on the removed entity.
	/// </summary>
	public void PlayRemovedVFX()
	{
		if (SystemManager.IsPlayingWaterPark())
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WaterParkDelete);
		}
		else
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Delete);
		}

		PlayRemovedVFXRecursive(transform);
		HideAllVisualsExceptVFX();
	}

	private void PlayRemovedVFXRecursive(Transform currentTransform)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			// Removal effects reuse the placed-VFX anchors.
			if (childTransform.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_PLACED_VFX))
			{
				GameObject entityRemovedVFXPrefabInstance = Instantiate(entityRemovedVFXPrefab);
				entityRemovedVFXPrefabInstance.transform.SetParent(childTransform, false);
				ParticleSystem particleSystem = entityRemovedVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}
				CoroutineRunner.RunCoroutine(RemoveRemovedVFXInstance(entityRemovedVFXPrefabInstance));
			}
			else
			{
				PlayRemovedVFXRecursive(childTransform);
			}
		}
	}

	private IEnumerator RemoveRemovedVFXInstance(GameObject entityRemovedVFXPrefabInstance)
	{
		if (entityRemovedVFXPrefabInstance != null)
		{
			yield return waitForSecondsVFXStopCoroutine;
			Destroy(entityRemovedVFXPrefabInstance);
			entityRemovedVFXPrefabInstance = null;
		}
	}

	/// <summary>
	/// Starts a track-close effect at every anchor tagged for it; when the effect has no particle
	/// system the anchor node itself is activated instead.
	/// </summary>
	public void PlayTrackCloseVFX()
	{
		PlayTrackCloseVFX(transform);
	}

	private void PlayTrackCloseVFX(Transform currentTransform)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.CompareTag(PREFAB_AND_TAG_PARK_COASTER_CLOSE_TRACK_VFX))
			{
				GameObject coasterCloseTrackVFXPrefabInstance = Instantiate(coasterCloseTrackVFXPrefab);
				coasterCloseTrackVFXPrefabInstance.transform.SetParent(childTransform, false);
				ParticleSystem particleSystem = coasterCloseTrackVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}
				else
				{
					childTransform.gameObject.SetActive(true);
				}
				CoroutineRunner.RunCoroutine(RemoveTrackCloseVFXInstance(coasterCloseTrackVFXPrefabInstance));
			}
			else
			{
				PlayTrackCloseVFX(childTransform);
			}
		}
	}

	private IEnumerator RemoveTrackCloseVFXInstance(GameObject coasterCloseTrackVFXPrefabInstance)
	{
		if (coasterCloseTrackVFXPrefabInstance != null)
		{
			yield return waitForSecondsVFXStopCoroutine;
			Destroy(coasterCloseTrackVFXPrefabInstance);
			coasterCloseTrackVFXPrefabInstance = null;
		}
	}

	/// <summary>
	/// Plays the sound for Fame, Coin, Ticket or Heart (other currencies play none) and a collect
	/// effect at every soft-collect anchor.
	/// </summary>
	public void PlayCollectVFX(CurrencyTypeEnum currencyType)
	{
		switch (currencyType)
		{
			case CurrencyTypeEnum.Fame:
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.FameCollect);
				break;
			case CurrencyTypeEnum.Coin:
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);
				break;
			case CurrencyTypeEnum.Ticket:
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect);
				break;
			case CurrencyTypeEnum.Heart:
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HeartCollect);
				break;
		}

		PlayCollectVFXRecursive(transform, currencyType);
	}

	private void PlayCollectVFXRecursive(Transform currentTransform, CurrencyTypeEnum currencyType)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_SOFT_COLLECT_VFX))
			{
				GameObject collectVFXPrefabInstance;
				switch (currencyType)
				{
					// Coin and any currency without its own case use the soft collect effect;
					// Ticket, Heart and Fame each have their own prefab.
					case CurrencyTypeEnum.Coin:
					default:
						collectVFXPrefabInstance = Instantiate(softCollectVFXPrefab);
						break;
					case CurrencyTypeEnum.Ticket:
						collectVFXPrefabInstance = Instantiate(hardCollectVFXPrefab);
						break;
					case CurrencyTypeEnum.Heart:
						collectVFXPrefabInstance = Instantiate(heartCollectVFXPrefab);
						break;
					case CurrencyTypeEnum.Fame:
						collectVFXPrefabInstance = Instantiate(fameCollectVFXPrefab);
						break;
				}
				collectVFXPrefabInstance.transform.SetParent(childTransform, false);
				ParticleSystem particleSystem = collectVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}
				else
				{
					childTransform.gameObject.SetActive(true);
				}
				CoroutineRunner.RunCoroutine(RemoveCollectVFXInstance(collectVFXPrefabInstance));
			}
			else
			{
				PlayCollectVFXRecursive(childTransform, currencyType);
			}
		}
	}

	private IEnumerator RemoveCollectVFXInstance(GameObject collectVFXPrefabInstance)
	{
		if (collectVFXPrefabInstance != null)
		{
			yield return waitForSecondsVFXStopCoroutine;
			Destroy(collectVFXPrefabInstance);
			collectVFXPrefabInstance = null;
		}
	}

	public void HideAllVisualsExceptVFX()
	{
		HideAllVisualsExceptVFXRecursive(transform);
	}

	/// <summary>
	/// Returns true when the subtree holds a node whose tag contains the VFX marker; every node
	/// with no such descendant is deactivated, and ancestors of VFX nodes stay active so the
	/// effects still render. With a root holding a plain Model and a placed-VFX anchor, Model is
	/// hidden and the root stays active; with no VFX anywhere the root itself is hidden.
	/// </summary>
	private bool HideAllVisualsExceptVFXRecursive(Transform currentTransform)
	{
		bool recursiveCandidate = false;
		int childCount = currentTransform.childCount;
		
		if (childCount == 0)
		{
			currentTransform.gameObject.SetActive(false);
		}

		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.tag.Contains(TAG_VFX_MARKER))
			{
				recursiveCandidate = true;
			}
			else
			{
				recursiveCandidate = HideAllVisualsExceptVFXRecursive(childTransform) || recursiveCandidate;
			}
		}

		if (!recursiveCandidate)
		{
			currentTransform.gameObject.SetActive(false);
		}

		return recursiveCandidate;
	}

	/// <summary>
	/// Hands this component to UpgradeFXManager instead of playing the fireworks directly.
	/// </summary>
	public void PlayUpgradeVFX()
	{
		UpgradeFXManager.Instance.AddUpgradedEntity(this);
	}

	public void StartingUpgradeVFX(Action<int> OnVFXStoppedPlaying)
	{
		PlayUpgradeVFXRecursive(transform, OnVFXStoppedPlaying);
	}

	/// <summary>
	/// At the first upgrade-tagged anchor it creates the single upgrade effect and, if its particle
	/// system is not already playing, loops it with a looping sound of range 100. It then schedules
	/// StopUpgradeVFX. Later calls return at once while the instance exists.
	/// </summary>
	private void PlayUpgradeVFXRecursive(Transform currentTransform, Action<int> OnVFXStoppedPlaying)
	{
		if (cardUpgradeVFXPrefabInstance != null)
		{
			return;
		}
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.CompareTag(PREFAB_AND_TAG_PARK_ENTITY_UPGRADE_VFX))
			{
				cardUpgradeVFXPrefabInstance = Instantiate(cardUpgradeVFXPrefab);
				cardUpgradeVFXPrefabInstance.transform.SetParent(childTransform, false);
				ParticleSystem particleSystem = cardUpgradeVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();
				if (particleSystem != null && !particleSystem.isPlaying)
				{
					ParticleSystem.MainModule particleSystemMainModule = particleSystem.main;
					particleSystemMainModule.loop = true;
					particleSystem.Play();
					upgradeSoundId = SoundManager.Instance.PlayLoopingSound3D(SoundManager.Instance.SoundBank.CardUpgradeFireworks, transform.position, 100);
					CoroutineRunner.RunCoroutine(StopUpgradeVFX(particleSystem, OnVFXStoppedPlaying));
				}
			}
			else
			{
				PlayUpgradeVFXRecursive(childTransform, OnVFXStoppedPlaying);
			}
		}
	}

	/// <summary>
	/// The entity's intGuid is read before waiting so the callback still gets it even if OnDestroy
	/// clears parkEntity during the wait; the second wait lets remaining particles finish before
	/// the instance is destroyed.
	/// </summary>
	private IEnumerator StopUpgradeVFX(ParticleSystem upgradeParticleSystem, Action<int> OnVFXStoppedPlaying)
	{
		int intGuid = parkEntity.intGuid;
		yield return waitForSecondsFireworksVFXStopCoroutine;
		SoundManager.Instance.StopLoopingSound3D(upgradeSoundId);
		if (upgradeParticleSystem != null)
		{
			upgradeParticleSystem.Stop();
		}

		if (OnVFXStoppedPlaying != null)
		{
			OnVFXStoppedPlaying(intGuid);
		}
		if (cardUpgradeVFXPrefabInstance != null)
		{
			yield return waitForSecondsFireworksVFXStopCoroutine;
			Destroy(cardUpgradeVFXPrefabInstance);
			cardUpgradeVFXPrefabInstance = null;
		}		
	}

	/// <summary>
	/// Only the first AnimateTiledTexture below this object is started or stopped.
	/// </summary>
	public void SetLightingAnimationEnabled(bool lightingAnimationEnabled = true)
	{
		AnimateTiledTexture sourceAnimator = GetComponentInChildren<AnimateTiledTexture>();
		if (sourceAnimator != null)
		{
			if (lightingAnimationEnabled)
			{
				sourceAnimator.StartUpdatingTiling();
			}
			else
			{
				sourceAnimator.StopUpdatingTiling();
			}

		}
	}

	private float nextTime = 0.0f;
	private float nextCollectorBubbleTime = 0.0f;
	private InfluenceBrick influenceBrick;
	/// <summary>
	/// Runs nothing while visiting a friend's park or in editor mode. Every 3 seconds it lets a
	/// collectable brick add cash when the entity is connected to the entrance. The security guard
	/// brick is updated every frame. In regular mode, after each collector bubble delay, a
	/// connected collector booth that can collect shows its collect-all marker.
	/// </summary>
	private void Update()
	{
		// no park entity related update when visiting friends place
		if (SystemManager.IsVisitingFriendPark() || (ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.EditorMode))
		{
			return;
		}

		if (Time.time >= nextTime)
		{
			if (parkEntity != null && parkEntity.ConnectedToEntrance)
			{
				CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
				if (collectableBrick != null)
				{
					collectableBrick.AddCash();
				}
			}
			nextTime = Time.time + CashUpdateFrequency;
		}

		if (parkEntity != null)
		{
			SecurityGuardBrick securityGuardBrick = parkEntity.construction.GetBrick<SecurityGuardBrick>();
			if (securityGuardBrick != null)
			{
				securityGuardBrick.Update();
			}
		}

		// collector bubble regular icon update logic
		if(ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.RegularMode && ParkEntitiesIconMarkerManager.CanUpdateCollectorDelay && Time.time >= nextCollectorBubbleTime)
		{
			if (parkEntity != null && parkEntity.parkEntityData is CollectorBoothData)
			{
				if (influenceBrick == null)
				{
					influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
				}

				if (parkEntity.ConnectedToEntrance && influenceBrick != null && influenceBrick.CanCollectEntities())
				{
					ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(parkEntity, ParkEntityIconMarker.Marker.CollectAll);
				}
			}
			
			// The delay is restarted even when no marker was shown, so booths are checked at most
			// once per delay.
			nextCollectorBubbleTime = Time.time + ParkDatabase.collectorBubbleDelay;
		}
	}

	/// <summary>
	/// Pushes the next collector bubble check a full delay away from now.
	/// </summary>
	public void ResetCollectorBubbleDelay()
	{
		nextCollectorBubbleTime = Time.time + ParkDatabase.collectorBubbleDelay;
	}

	/// <summary>
	/// Reads the influence range for the entity's current level from influenceable data or food
	/// court data; other entities and a range of 0 return early. The container and one blue tile
	/// are created once and reused, and the area always ends hidden; ShowAreaOfInfluenceTiles sizes
	/// and shows it.
	/// </summary>
	public void CreateOrUpdateRadiusOfInfluenceTiles()
	{
		if (parkEntity.parkEntityData is InfluenceablePEData)
		{
			((InfluenceablePEData)parkEntity.parkEntityData).Range(parkEntity.Level, out rangeOfInfluence);
		}
		else if (ParkEntityIdentityHelper.IsParkEntityFoodCourt(parkEntity))
		{
			((RestoData)parkEntity.parkEntityData).Range(parkEntity.Level, out rangeOfInfluence);
		}
		else
		{
			return;
		}

		if (rangeOfInfluence == 0)
		{
			return;
		}

		if (areaOfInfluenceTiles == null)
		{
            areaOfInfluenceTiles = new GameObject(AOI_GAMEOBJECT_NAME);
            areaOfInfluenceTiles.transform.SetParent(parkEntity.visualComponentsParent.transform, false);
            areaOfInfluenceTiles.transform.rotation = Quaternion.identity;

			if (blueTilePrefab == null)
			{
				blueTilePrefab = Resources.Load<GameObject>(Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_CYAN_NAME));
			}
			
			blueTile = GameObject.Instantiate(blueTilePrefab);
			blueTile.transform.SetParent(areaOfInfluenceTiles.transform, false);

            // right now, we are going to use a properties block for this
            materialPropertyBlockBlueTile = new MaterialPropertyBlock();
		}		

		HideRadiusOfInfluenceTiles();
	}

	/// <summary>
	/// Static, so a show request from any entity cancels a show still pending from another one.
	/// </summary>
	private static IEnumerator showInfluenceTilesCoroutine = null;

	public void ShowAreaOfInfluenceTiles()
	{
		if (areaOfInfluenceTiles != null && rangeOfInfluence > 0)
		{
			if (showInfluenceTilesCoroutine != null)
			{
				CoroutineRunner.StopCoroutine(showInfluenceTilesCoroutine);
			}

			showInfluenceTilesCoroutine = DelayShowAreaOfInfluenceTiles();
			CoroutineRunner.RunCoroutine(showInfluenceTilesCoroutine);
		}
	}

	/// <summary>
	/// Waits a frame, then scales the single tile to the footprint plus the range on each side: a 2
	/// by 2 entity with range 3 gives 2 + 2 * 3 = 8, an 8 by 8 tile. Texture tiling uses the same
	/// numbers so the pattern repeats once per cell, and the tile takes the entity's yaw.
	/// </summary>
	private IEnumerator DelayShowAreaOfInfluenceTiles()
	{
		yield return null;

		int xScale = parkEntity.GetHorizontalSize() + 2 * rangeOfInfluence;
		int zScale = parkEntity.GetVerticalSize() + 2 * rangeOfInfluence;

		blueTile.transform.localScale = new Vector3(xScale, zScale, zScale);
		blueTile.transform.eulerAngles = new Vector3(0f, parkEntity.gameObject.transform.eulerAngles.y, 0f);
		materialPropertyBlockBlueTile.SetVector(MAIN_TEXTURE_PROPERTY_NAME, new Vector4(xScale, zScale, zScale));
		blueTile.GetComponentInChildren<Renderer>().SetPropertyBlock(materialPropertyBlockBlueTile);
		areaOfInfluenceTiles.SetActive(true);

		showInfluenceTilesCoroutine = null;
	}

	public void HideRadiusOfInfluenceTiles()
	{
		if (areaOfInfluenceTiles != null)
		{
			areaOfInfluenceTiles.SetActive(false);
		}
	}

	/// <summary>
	/// Endless loop that moves the tint level from 1 to 0.5 over 0.5 seconds, then swaps the ends
	/// and comes back; 0.25 seconds into the first half the level is 0.75. Only
	/// StopHighlightAnimation ends it.
	/// </summary>
	private IEnumerator HightlightParkEntity()
	{
		float totalTime = 0.5f;
		float timeElapsed = 0f;
		float startValue = 1f;
		float endValue = 0.5f;
		while (true)
		{
			timeElapsed += Time.deltaTime;

			if (timeElapsed >= totalTime)
			{
				timeElapsed = 0f;

				// swap values of start and end value
				float tempValue = startValue;
				startValue = endValue;
				endValue = tempValue;
			}
			float currentValue = Mathf.Lerp(startValue, endValue, timeElapsed / totalTime);

			SetTintColorAndLevel(Color.white, currentValue);

			yield return null;
		}
	}

	private IEnumerator highlightAnimationCoroutine;
	/// <summary>
	/// Any running highlight is stopped first, so repeated starts restart the pulse rather than
	/// running two.
	/// </summary>
	public void StartHighlightAnimation()
	{
		StopHighlightAnimation();

		highlightAnimationCoroutine = HightlightParkEntity();
		CoroutineRunner.RunCoroutine(highlightAnimationCoroutine);
	}

	/// <summary>
	/// Same ping-pong as the entity highlight but between 1 and 0, tinting only track parts red.
	/// </summary>
	private IEnumerator HightlightRedCoasterTrack()
	{
		float totalTime = 0.5f;
		float timeElapsed = 0f;
		float startValue = 1f;
		float endValue = 0f;
		while (true)
		{
			timeElapsed += Time.deltaTime;

			if (timeElapsed >= totalTime)
			{
				timeElapsed = 0f;

				// swap values of start and end value
				float tempValue = startValue;
				startValue = endValue;
				endValue = tempValue;
			}
			float currentValue = Mathf.Lerp(startValue, endValue, timeElapsed / totalTime);

			TintCoasterTrackOnly(Color.red, currentValue);

			yield return null;
		}
	}

	private IEnumerator highlightRedTrackAnimationCoroutine;
	/// <summary>
	/// A second start while the pulse is running does nothing.
	/// </summary>
	public void StartRedCoasterTrackHighlightAnimation()
	{
		if (highlightRedTrackAnimationCoroutine != null)
		{
			return;
		}
		highlightRedTrackAnimationCoroutine = HightlightRedCoasterTrack();
		CoroutineRunner.RunCoroutine(highlightRedTrackAnimationCoroutine);
	}

	/// <summary>
	/// Stopping resets the track to white at full level so no red tint is left behind.
	/// </summary>
	public void StopRedCoasterTrackHighlightAnimation()
	{
		if (highlightRedTrackAnimationCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(highlightRedTrackAnimationCoroutine);
			highlightRedTrackAnimationCoroutine = null;
			TintCoasterTrackOnly(Color.white, 1f);
		}
	}

	/// <summary>
	/// Writes the tint into the rail block and sets it on renderers whose material name contains
	/// rail, support or track but not node, skipping VFX-tagged ones. When the level is above 0 the
	/// current channel colors are pushed first. With no renderer cache it reloads once and retries;
	/// isReentrant stops further retries.
	/// </summary>
	public void TintCoasterTrackOnly(Color color, float value, bool isReentrant = false)
	{
		if (renderers != null)
		{
			if (materialPropertyBlockRail == null)
			{
				InitializeTrackPropertyBlock();
			}

			materialPropertyBlockRail.SetFloat(Park.TogglePropertyID, value);
			materialPropertyBlockRail.SetColor(Park.ColorPropertyID, color);

			if (value > 0f)
			{
				ApplyCurrentColors();
			}

			for (int i = 0; i < renderers.Length; ++i)
			{
				Renderer renderer = renderers[i];
				if (renderer != null)
				{
					if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
					{
						continue;
					}

					// Have to use the p-block since new LODs break the light groups
					string name = renderer.sharedMaterial.name.ToLower();
					if (name.Contains(RailPartName) || name.Contains(SupportPartName) || name.Contains(TrackPartName))
					{
						if (!name.Contains(NodePartName))
						{
							renderer.SetPropertyBlock(materialPropertyBlockRail);
						}
					}
				}
			}
		}
		else if (!isReentrant)
		{
			ReloadRendererReferences();
			TintCoasterTrackOnly(color, value, true);
		}
	}

	public void StopHighlightAnimation()
	{
		if (highlightAnimationCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(highlightAnimationCoroutine);
			highlightAnimationCoroutine = null;
			SetTintColorAndLevel(Color.white, 1f);
		}
	}

	public void Tint(Color colorToTint, float level)
	{
		SetTintColorAndLevel(colorToTint, level);
	}

	public void RemoveTint()
	{
		SetTintColorAndLevel(Color.white, 1f);
	}
	
	/// <summary>
	/// Writes the tint level and color into the entity block, and for BYO coasters into the train
	/// and rail blocks too. Each renderer then gets the block that matches its material name:
	/// train, track parts, or entity for everything else. A destroyed renderer or missing cache
	/// causes one reload and a full retry.
	/// </summary>
	private void SetTintColorAndLevel(Color colorToTint, float level, bool isReentrant = false)
	{
		if (renderers != null)
		{
			if (materialPropertyBlockEntity == null)
			{
				InitializeDefaultPropertyBlock();
			}

			materialPropertyBlockEntity.SetFloat(Park.TogglePropertyID, level);
			materialPropertyBlockEntity.SetColor(Park.ColorPropertyID, colorToTint);

			bool isCoasterEntity = (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO);

			if (isCoasterEntity)
			{
				if (materialPropertyBlockTrain == null)
				{
					InitializeTrainPropertyBlock();
				}

				materialPropertyBlockTrain.SetFloat(Park.TogglePropertyID, level);
				materialPropertyBlockTrain.SetColor(Park.ColorPropertyID, colorToTint);

				if (materialPropertyBlockRail == null)
				{
					InitializeTrackPropertyBlock();
				}

				materialPropertyBlockRail.SetFloat(Park.TogglePropertyID, level);
				materialPropertyBlockRail.SetColor(Park.ColorPropertyID, colorToTint);
			}

			if (level > 0f)
			{
				ApplyCurrentColors();
			}

			for (int i = 0; i < renderers.Length; ++i)
			{
				Renderer renderer = renderers[i];
				if (renderer != null)
				{
					if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
					{
						continue;
					}

					if (isCoasterEntity)
					{
						// Have to use the p-block since new LODs break the light groups
						string name = renderer.sharedMaterial.name.ToLower();
						if (name.Contains(TrainPartName))
						{
							renderer.SetPropertyBlock(materialPropertyBlockTrain);
						}
						else if (name.Contains(RailPartName) || name.Contains(SupportPartName) || name.Contains(TrackPartName))
						{
							renderer.SetPropertyBlock(materialPropertyBlockRail);
						}
						else
						{
							renderer.SetPropertyBlock(materialPropertyBlockEntity);
						}
					}
					else
					{
						renderer.SetPropertyBlock(materialPropertyBlockEntity);
					}
				}
				else if (!isReentrant)
				{
					ReloadRendererReferences();
					SetTintColorAndLevel(colorToTint, level, true);
					break;
				}
			}
		}
		else if (!isReentrant)
		{
			ReloadRendererReferences();
			SetTintColorAndLevel(colorToTint, level, true);
		}
	}

	/// <summary>
	/// The camera's view center is projected onto the ground and the sound plays only within 75
	/// units of it (squared distance below 5625): a toilet flush for bathrooms, a cash sound
	/// otherwise.
	/// </summary>
	private void PlaySoundOnPeeps()
	{
		Vector3 cameraCenter = CameraUtils.ScreenToGround(new Vector2(Screen.width / 2.0f, Screen.height / 2.0f));
		if ((cameraCenter - transform.position).sqrMagnitude < (DISTANCE_FOR_PEEPS_SOUND * DISTANCE_FOR_PEEPS_SOUND))
		{
			if (parkEntity.construction.GetBrick<BathroomBrick>() != null)
			{
				SoundManager.Instance.PlaySound3D(SoundManager.Instance.SoundBank.ToiletFlush3D, transform.position, DISTANCE_FOR_PEEPS_SOUND);
			}
			else
			{
				SoundManager.Instance.PlaySound3D(SoundManager.Instance.SoundBank.ChaChing3D, transform.position, DISTANCE_FOR_PEEPS_SOUND);
			}
		}
	}

	/// <summary>
	/// Sets the night light property to 1 at night and 0 otherwise on each cached renderer's shared
	/// material, so every object using that material changes with it. On a destroyed renderer it
	/// reloads the cache, starts a fresh run and ends this one. After a frame it switches prop
	/// light nodes when the model has any.
	/// </summary>
	public IEnumerator SetNightLightsState(bool isReentrant = false)
	{
		bool areLightsOn = (ParkManager.currentPark != null) && ParkManager.currentPark.IsNightTime();
		float value = areLightsOn ? 1f : 0f;

		if (renderers != null)
		{
			for (int i = 0; i < renderers.Length; ++i)
			{
				if (renderers[i] != null)
				{
					if (renderers[i].sharedMaterial != null)
					{
						renderers[i].sharedMaterial.SetFloat(Park.NightLightPropertyID, value);
					}
				}
				else if (!isReentrant)
				{
					ReloadRendererReferences();
					CoroutineRunner.RunCoroutine(SetNightLightsState(true));
					yield break;
				}
			}
			yield return null;
		}

		if (gameObject != null && hasLightVFX)
		{
			SetPropLightStateRecursive(gameObject.transform, areLightsOn);
		}
	}

	/// <summary>
	/// Only nodes tagged as prop lights are switched; the walk does not go below a switched node.
	/// </summary>
	private void SetPropLightStateRecursive(Transform currentTransform, bool arePropLightsOn)
	{
		int childCount = currentTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.CompareTag(TAG_PROP_LIGHT_VFX))
			{
				childTransform.gameObject.SetActive(arePropLightsOn);
			}
			else
			{
				SetPropLightStateRecursive(childTransform, arePropLightsOn);
			}
		}
	}

	/// <summary>
	/// Pushes a stored default channel color into the matching block for every recolorable
	/// renderer, found fresh from all Renderers rather than the cached list. For coasters, Station
	/// or None goes to station and waterpark_ materials, Train to train materials, and Track to
	/// rail, support or track materials. For other entities every recolorable renderer gets the
	/// entity block. Setting one channel leaves the other two channels of the shared block as they
	/// were.
	/// </summary>
	public void SetDefaultColor(EntityColorParts type, CoasterColorPartFilters filter)
	{
		Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
		if (renderers != null)
		{
			bool isCoasterEntity = (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO);
			string objectName;
			for (int i = 0; i < renderers.Length; ++i)
			{
				Renderer renderer = renderers[i];
				if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
				{
					continue;
				}
				if (!renderer.sharedMaterial.shader.name.Contains(WPColorShaderName) &&
					!renderer.sharedMaterial.shader.name.Contains(CustomColorShaderName))
				{
					continue;
				}
				if (isCoasterEntity)
				{
					objectName = renderer.sharedMaterial.name.ToLower();
					if (filter == CoasterColorPartFilters.Station || filter == CoasterColorPartFilters.None)
					{
						if (objectName.Contains(StationPartName) || objectName.Contains(WaterParkMaterialName))
						{
							if (materialPropertyBlockEntity == null)
							{
								InitializeDefaultPropertyBlock();
							}

							switch (type)
							{
								case EntityColorParts.Main:
									materialPropertyBlockEntity.SetColor(ChannelR, defaultEntityMainColor);
									break;
								case EntityColorParts.Secondary:
									materialPropertyBlockEntity.SetColor(ChannelG, defaultEntitySecondaryColor);
									break;
								case EntityColorParts.Detail:
									materialPropertyBlockEntity.SetColor(ChannelB, defaultEntityDetailColor);
									break;
							}

							renderer.SetPropertyBlock(materialPropertyBlockEntity);
							continue;
						}
					}
					if (filter == CoasterColorPartFilters.Train && objectName.Contains(TrainPartName))
					{
						if (materialPropertyBlockTrain == null)
						{
							InitializeTrainPropertyBlock();
						}

						switch (type)
						{
							case EntityColorParts.Main:
								materialPropertyBlockTrain.SetColor(ChannelR, defaultTrainMainColor);
								break;
							case EntityColorParts.Secondary:
								materialPropertyBlockTrain.SetColor(ChannelG, defaultTrainSecondaryColor);
								break;
							case EntityColorParts.Detail:
								materialPropertyBlockTrain.SetColor(ChannelB, defaultTrainDetailColor);
								break;
						}

						renderer.SetPropertyBlock(materialPropertyBlockTrain);
					}
					else if (filter == CoasterColorPartFilters.Track)
					{
						if (objectName.Contains(RailPartName) || objectName.Contains(SupportPartName) || objectName.Contains(TrackPartName))
						{
							if (materialPropertyBlockRail == null)
							{
								InitializeTrackPropertyBlock();
							}

							switch (type)
							{
								case EntityColorParts.Main:
									materialPropertyBlockRail.SetColor(ChannelR, defaultTrackMainColor);
									break;
								case EntityColorParts.Secondary:
									materialPropertyBlockRail.SetColor(ChannelG, defaultTrackSecondaryColor);
									break;
								case EntityColorParts.Detail:
									materialPropertyBlockRail.SetColor(ChannelB, defaultTrackDetailColor);
									break;
							}

							renderer.SetPropertyBlock(materialPropertyBlockRail);
						}
					}
				}
				else
				{
					if (materialPropertyBlockEntity == null)
					{
						InitializeDefaultPropertyBlock();
					}

					switch (type)
					{
						case EntityColorParts.Main:
							materialPropertyBlockEntity.SetColor(ChannelR, defaultEntityMainColor);
							break;
						case EntityColorParts.Secondary:
							materialPropertyBlockEntity.SetColor(ChannelG, defaultEntitySecondaryColor);
							break;
						case EntityColorParts.Detail:
							materialPropertyBlockEntity.SetColor(ChannelB, defaultEntityDetailColor);
							break;
					}

					renderer.SetPropertyBlock(materialPropertyBlockEntity);
				}
			}
		}
	}

	/// <summary>
	/// Recolors the whole entity; see SetCustomColorToPart for the routing.
	/// </summary>
	public void SetCustomColor(EntityColorParts type, Color customColor, CoasterColorPartFilters filter)
	{
		this.SetCustomColorToPart(this.gameObject, type, customColor, filter);
	}

	/// <summary>
	/// Same routing as SetCustomColor but limited to renderers under the given part; the block
	/// itself is shared, so its new channel value is also what other renderers get on their next
	/// SetPropertyBlock.
	/// </summary>
	public void SetCustomColorToPart(GameObject part, EntityColorParts type, Color customColor, CoasterColorPartFilters filter)
	{
        Renderer[] renderers = part.GetComponentsInChildren<Renderer>();
		if (renderers != null)
		{
			bool isCoasterEntity = (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO);
			string objectName;
			for (int i = 0; i < renderers.Length; ++i)
			{
				Renderer renderer = renderers[i];
				if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
				{
					continue;
				}
				if (!renderer.sharedMaterial.shader.name.Contains(WPColorShaderName) &&
					!renderer.sharedMaterial.shader.name.Contains(CustomColorShaderName))
				{
					continue;
				}
				if (isCoasterEntity)
				{
					objectName = renderer.sharedMaterial.name.ToLower();
					if (filter == CoasterColorPartFilters.Station || filter == CoasterColorPartFilters.None)
					{
						if (objectName.Contains(StationPartName) || objectName.Contains(WaterParkMaterialName))
						{
							if (materialPropertyBlockEntity == null)
							{
								InitializeDefaultPropertyBlock();
							}

							switch (type)
                            {
								case EntityColorParts.Main:
									materialPropertyBlockEntity.SetColor(ChannelR, customColor);
									break;
								case EntityColorParts.Secondary:
									materialPropertyBlockEntity.SetColor(ChannelG, customColor);
									break;
								case EntityColorParts.Detail:
									materialPropertyBlockEntity.SetColor(ChannelB, customColor);
									break;
							}

							renderer.SetPropertyBlock(materialPropertyBlockEntity);
							continue;
						}
					}
					if (filter == CoasterColorPartFilters.Train && objectName.Contains(TrainPartName))
					{
						if (materialPropertyBlockTrain == null)
						{
							InitializeTrainPropertyBlock();
						}

						switch (type)
						{
							case EntityColorParts.Main:
								materialPropertyBlockTrain.SetColor(ChannelR, customColor);
								break;
							case EntityColorParts.Secondary:
								materialPropertyBlockTrain.SetColor(ChannelG, customColor);
								break;
							case EntityColorParts.Detail:
								materialPropertyBlockTrain.SetColor(ChannelB, customColor);
								break;
						}

						renderer.SetPropertyBlock(materialPropertyBlockTrain);
					}
					else if (filter == CoasterColorPartFilters.Track)
					{
						if (objectName.Contains(RailPartName) || objectName.Contains(SupportPartName) || objectName.Contains(TrackPartName))
						{
							if (materialPropertyBlockRail == null)
							{
								InitializeTrackPropertyBlock();
							}

							switch (type)
							{
								case EntityColorParts.Main:
									materialPropertyBlockRail.SetColor(ChannelR, customColor);
									break;
								case EntityColorParts.Secondary:
									materialPropertyBlockRail.SetColor(ChannelG, customColor);
									break;
								case EntityColorParts.Detail:
									materialPropertyBlockRail.SetColor(ChannelB, customColor);
									break;
							}

							renderer.SetPropertyBlock(materialPropertyBlockRail);
						}
					}
				}
				else
				{
					if (materialPropertyBlockEntity == null)
					{
						InitializeDefaultPropertyBlock();
					}

					switch (type)
					{
						case EntityColorParts.Main:
							materialPropertyBlockEntity.SetColor(ChannelR, customColor);
							break;
						case EntityColorParts.Secondary:
							materialPropertyBlockEntity.SetColor(ChannelG, customColor);
							break;
						case EntityColorParts.Detail:
							materialPropertyBlockEntity.SetColor(ChannelB, customColor);
							break;
					}

					renderer.SetPropertyBlock(materialPropertyBlockEntity);
				}
			}
		}
	}

	/// <summary>
	/// Records which color card a channel uses; Station and None share the same slots, and an empty
	/// or null id marks the channel as not customized.
	/// </summary>
	public void SetCustomColorId(EntityColorParts type, CoasterColorPartFilters filter, string colorName)
	{
		switch (filter)
		{
			case CoasterColorPartFilters.Track:
				switch (type)
				{
					case EntityColorParts.Main:
						currentCustomTrackMainColor = colorName;
						break;
					case EntityColorParts.Secondary:
						currentCustomTrackSecondaryColor = colorName;
						break;
					case EntityColorParts.Detail:
						currentCustomTrackDetailColor = colorName;
						break;
				}
				break;
			case CoasterColorPartFilters.Train:
				switch (type)
				{
					case EntityColorParts.Main:
						currentCustomTrainMainColor = colorName;
						break;
					case EntityColorParts.Secondary:
						currentCustomTrainSecondaryColor = colorName;
						break;
					case EntityColorParts.Detail:
						currentCustomTrainDetailColor = colorName;
						break;
				}
				break;
			case CoasterColorPartFilters.None:
			case CoasterColorPartFilters.Station:
				switch (type)
				{
					case EntityColorParts.Main:
						currentCustomMainColor = colorName;
						break;
					case EntityColorParts.Secondary:
						currentCustomSecondaryColor = colorName;
						break;
					case EntityColorParts.Detail:
						currentCustomDetailColor = colorName;
						break;
				}
				break;
		}
	}

	/// <summary>
	/// Reads the channel color back from the block of the group; Track and Train read the rail and
	/// train blocks, which exist only once something has created them.
	/// </summary>
	public Color? GetCustomColor(EntityColorParts type, CoasterColorPartFilters filter)
	{
		switch (filter)
		{
			case CoasterColorPartFilters.Track:
				switch (type)
				{
					case EntityColorParts.Main:
						return materialPropertyBlockRail.GetVector(ChannelR);
					case EntityColorParts.Secondary:
						return materialPropertyBlockRail.GetVector(ChannelG);
					case EntityColorParts.Detail:
						return materialPropertyBlockRail.GetVector(ChannelB);
				}
				break;
			case CoasterColorPartFilters.Train:
				switch (type)
				{
					case EntityColorParts.Main:
						return materialPropertyBlockTrain.GetVector(ChannelR);
					case EntityColorParts.Secondary:
						return materialPropertyBlockTrain.GetVector(ChannelG);
					case EntityColorParts.Detail:
						return materialPropertyBlockTrain.GetVector(ChannelB);
				}
				break;
			case CoasterColorPartFilters.None:
			case CoasterColorPartFilters.Station:
				switch (type)
				{
					case EntityColorParts.Main:
						return materialPropertyBlockEntity.GetVector(ChannelR);
					case EntityColorParts.Secondary:
						return materialPropertyBlockEntity.GetVector(ChannelG);
					case EntityColorParts.Detail:
						return materialPropertyBlockEntity.GetVector(ChannelB);
				}
				break;
		}

		return null;
	}

	/// <summary>
	/// Returns the recorded card id for the channel, or null for a filter and part pair not
	/// handled.
	/// </summary>
	public string GetCustomColorId(EntityColorParts type, CoasterColorPartFilters filter)
	{
		switch (filter)
		{
			case CoasterColorPartFilters.Track:
				switch (type)
				{
					case EntityColorParts.Main:
						return currentCustomTrackMainColor;
					case EntityColorParts.Secondary:
						return currentCustomTrackSecondaryColor;
					case EntityColorParts.Detail:
						return currentCustomTrackDetailColor;
				}
				break;
			case CoasterColorPartFilters.Train:
				switch (type)
				{
					case EntityColorParts.Main:
						return currentCustomTrainMainColor;
					case EntityColorParts.Secondary:
						return currentCustomTrainSecondaryColor;
					case EntityColorParts.Detail:
						return currentCustomTrainDetailColor;
				}
				break;
			case CoasterColorPartFilters.None:
			case CoasterColorPartFilters.Station:
				switch (type)
				{
					case EntityColorParts.Main:
						return currentCustomMainColor;
					case EntityColorParts.Secondary:
						return currentCustomSecondaryColor;
					case EntityColorParts.Detail:
						return currentCustomDetailColor;
				}
				break;
		}

		return null;
	}

	/// <summary>
	/// True when any of the nine channel card ids is non-empty; a skin swap clears the three entity
	/// ids to empty.
	/// </summary>
	public bool IsEntityCustomized()
	{
		return !string.IsNullOrEmpty(currentCustomMainColor) || !string.IsNullOrEmpty(currentCustomSecondaryColor) || !string.IsNullOrEmpty(currentCustomDetailColor) ||
			!string.IsNullOrEmpty(currentCustomTrackMainColor) || !string.IsNullOrEmpty(currentCustomTrackSecondaryColor) || !string.IsNullOrEmpty(currentCustomTrackDetailColor) ||
			!string.IsNullOrEmpty(currentCustomTrainMainColor) || !string.IsNullOrEmpty(currentCustomTrainSecondaryColor) || !string.IsNullOrEmpty(currentCustomTrainDetailColor);
	}

	/// <summary>
	/// Returns null until defaults have been initialized, and for any filter and part pair not
	/// handled.
	/// </summary>
	public Color? GetDefaultColor(EntityColorParts part, CoasterColorPartFilters filter)
	{
		if (!defaultColorsInitialized)
		{
			return null;
		}

		switch (filter)
		{
			case CoasterColorPartFilters.Track:
				switch (part)
				{
					case EntityColorParts.Main:
						return defaultTrackMainColor;
					case EntityColorParts.Secondary:
						return defaultTrackSecondaryColor;
					case EntityColorParts.Detail:
						return defaultTrackDetailColor;
				}
				break;
			case CoasterColorPartFilters.Train:
				switch (part)
				{
					case EntityColorParts.Main:
						return defaultTrainMainColor;
					case EntityColorParts.Secondary:
						return defaultTrainSecondaryColor;
					case EntityColorParts.Detail:
						return defaultTrainDetailColor;
				}
				break;
			case CoasterColorPartFilters.None:
			case CoasterColorPartFilters.Station:
				switch (part)
				{
					case EntityColorParts.Main:
						return defaultEntityMainColor;
					case EntityColorParts.Secondary:
						return defaultEntitySecondaryColor;
					case EntityColorParts.Detail:
						return defaultEntityDetailColor;
				}
				break;
		}

		return null;
	}

	/// <summary>
	/// Channels not handled by the switch count as default.
	/// </summary>
	public bool IsDefaultColor(EntityColorParts type, CoasterColorPartFilters filter)
	{
		switch (filter)
		{
			case CoasterColorPartFilters.Track:
				switch (type)
				{
					case EntityColorParts.Main:
						return isTrackMainColorDefault;
					case EntityColorParts.Secondary:
						return isTrackSecondaryColorDefault;
					case EntityColorParts.Detail:
						return isTrackDetailColorDefault;
				}
				break;
			case CoasterColorPartFilters.Train:
				switch (type)
				{
					case EntityColorParts.Main:
						return isTrainMainColorDefault;
					case EntityColorParts.Secondary:
						return isTrainSecondaryColorDefault;
					case EntityColorParts.Detail:
						return isTrainDetailColorDefault;
				}
				break;
			case CoasterColorPartFilters.None:
			case CoasterColorPartFilters.Station:
				switch (type)
				{
					case EntityColorParts.Main:
						return isMainColorDefault;
					case EntityColorParts.Secondary:
						return isSecondaryColorDefault;
					case EntityColorParts.Detail:
						return isDetailColorDefault;
				}
				break;
		}

		return true;
	}

	public void SetIsDefaultColor(EntityColorParts type, CoasterColorPartFilters filter, bool isOn)
	{
		switch (filter)
		{
			case CoasterColorPartFilters.Track:
				switch (type)
				{
					case EntityColorParts.Main:
						isTrackMainColorDefault = isOn;
						break;
					case EntityColorParts.Secondary:
						isTrackSecondaryColorDefault = isOn;
						break;
					case EntityColorParts.Detail:
						isTrackDetailColorDefault = isOn;
						break;
				}
				break;
			case CoasterColorPartFilters.Train:
				switch (type)
				{
					case EntityColorParts.Main:
						isTrainMainColorDefault = isOn;
						break;
					case EntityColorParts.Secondary:
						isTrainSecondaryColorDefault = isOn;
						break;
					case EntityColorParts.Detail:
						isTrainDetailColorDefault = isOn;
						break;
				}
				break;
			case CoasterColorPartFilters.None:
			case CoasterColorPartFilters.Station:
				switch (type)
				{
					case EntityColorParts.Main:
						isMainColorDefault = isOn;
						break;
					case EntityColorParts.Secondary:
						isSecondaryColorDefault = isOn;
						break;
					case EntityColorParts.Detail:
						isDetailColorDefault = isOn;
						break;
				}
				break;
		}
	}

    /// <summary>
    /// In water park the defaults come from card color codes (the station data for BYO coasters)
    /// and are pushed to the renderers at once. In a classic park they are read from the first
    /// recolorable material: for coasters the first whose renderer name, not material name,
    /// contains "station". Water park marks defaults ready even when coaster station data is
    /// missing; the classic path only when a material matched.
    /// </summary>
    public void InitializeMainDefaultColors()
    {
        if (SystemManager.IsPlayingWaterPark())
        {
            if (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
            {
                BaseCoasterData coasterData = parkEntity.parkEntityData as BaseCoasterData;

                if (coasterData != null && coasterData.Station != null)
                {
                    Color customColor = coasterData.Station.GetColorFromCode(coasterData.Station.red);
                    defaultEntityMainColor = customColor;
                    SetDefaultColor(EntityColorParts.Main, CoasterColorPartFilters.Station);
                    customColor = coasterData.Station.GetColorFromCode(coasterData.Station.green);
                    defaultEntitySecondaryColor = customColor;
                    SetDefaultColor(EntityColorParts.Secondary, CoasterColorPartFilters.Station);
                    customColor = coasterData.Station.GetColorFromCode(coasterData.Station.blue);
                    defaultEntityDetailColor = customColor;
                    SetDefaultColor(EntityColorParts.Detail, CoasterColorPartFilters.Station);
                }
            }
            else
            {
                Color customColor = parkEntity.parkEntityData.GetColorFromCode(parkEntity.parkEntityData.red);
                defaultEntityMainColor = customColor;
                SetDefaultColor(EntityColorParts.Main, CoasterColorPartFilters.None);
                customColor = parkEntity.parkEntityData.GetColorFromCode(parkEntity.parkEntityData.green);
                defaultEntitySecondaryColor = customColor;
                SetDefaultColor(EntityColorParts.Secondary, CoasterColorPartFilters.None);
                customColor = parkEntity.parkEntityData.GetColorFromCode(parkEntity.parkEntityData.blue);
                defaultEntityDetailColor = customColor;
                SetDefaultColor(EntityColorParts.Detail, CoasterColorPartFilters.None);
            }

            defaultColorsInitialized = true;
            return;
        }


        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            string objectName;
            Renderer renderer;
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderer = renderers[i];
                if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }
                if (renderer.sharedMaterial == null)
                {
                    continue;
                }
                if (!renderer.sharedMaterial.shader.name.Contains(WPColorShaderName) &&
                    !renderer.sharedMaterial.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }
                if (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                {
                    objectName = renderer.name.ToLower();
                    if (objectName.Contains(StationPartName))
                    {
                        defaultEntityMainColor = renderer.sharedMaterial.GetColor(ChannelR);
                        defaultEntitySecondaryColor = renderer.sharedMaterial.GetColor(ChannelG);
                        defaultEntityDetailColor = renderer.sharedMaterial.GetColor(ChannelB);
                        defaultColorsInitialized = true;
                        break;
                    }
                }
                else
                {
                    defaultEntityMainColor = renderer.sharedMaterial.GetColor(ChannelR);
                    defaultEntitySecondaryColor = renderer.sharedMaterial.GetColor(ChannelG);
                    defaultEntityDetailColor = renderer.sharedMaterial.GetColor(ChannelB);
                    defaultColorsInitialized = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Track counterpart of InitializeMainDefaultColors, using the coaster's base set codes in
    /// water park and the first rail, support or track material otherwise; non-coasters get no
    /// track defaults.
    /// </summary>
    public void InitializeTrackDefaultColors()
    {
        if (SystemManager.IsPlayingWaterPark())
        {
            if (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
            {
                BaseCoasterData coasterData = parkEntity.parkEntityData as BaseCoasterData;

                if (coasterData != null && coasterData.BaseSet != null)
                {
                    Color customColor = coasterData.BaseSet.GetColorFromCode(coasterData.BaseSet.red);
                    defaultTrackMainColor = customColor;
                    SetDefaultColor(EntityColorParts.Main, CoasterColorPartFilters.Track);
                    customColor = coasterData.BaseSet.GetColorFromCode(coasterData.BaseSet.green);
                    defaultTrackSecondaryColor = customColor;
                    SetDefaultColor(EntityColorParts.Secondary, CoasterColorPartFilters.Track);
                    customColor = coasterData.BaseSet.GetColorFromCode(coasterData.BaseSet.blue);
                    defaultTrackDetailColor = customColor;
                    SetDefaultColor(EntityColorParts.Detail, CoasterColorPartFilters.Track);
                }
            }

            defaultColorsInitialized = true;
            return;
        }


        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            string objectName;
            Renderer renderer;
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderer = renderers[i];
                if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }
                if (!renderer.sharedMaterial.shader.name.Contains(WPColorShaderName) &&
                    !renderer.sharedMaterial.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }
                if (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                {
                    objectName = renderer.sharedMaterial.name.ToLower();
                    if (objectName.Contains(RailPartName) || objectName.Contains(SupportPartName) || objectName.Contains(TrackPartName))
                    {
                        defaultTrackMainColor = renderer.sharedMaterial.GetColor(ChannelR);
                        defaultTrackSecondaryColor = renderer.sharedMaterial.GetColor(ChannelG);
                        defaultTrackDetailColor = renderer.sharedMaterial.GetColor(ChannelB);
                        defaultColorsInitialized = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Train counterpart, using the coaster's train codes in water park and the first material
    /// named for the train otherwise.
    /// </summary>
    public void InitializeTrainDefaultColors()
    {
        if (SystemManager.IsPlayingWaterPark())
        {
            if (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
            {
                BaseCoasterData coasterData = parkEntity.parkEntityData as BaseCoasterData;

                if (coasterData != null && coasterData.Train != null)
                {
                    Color customColor = coasterData.Train.GetColorFromCode(coasterData.Train.red);
                    defaultTrainMainColor = customColor;
                    SetDefaultColor(EntityColorParts.Main, CoasterColorPartFilters.Train);
                    customColor = coasterData.Train.GetColorFromCode(coasterData.Train.green);
                    defaultTrainSecondaryColor = customColor;
                    SetDefaultColor(EntityColorParts.Secondary, CoasterColorPartFilters.Train);
                    customColor = coasterData.Train.GetColorFromCode(coasterData.Train.blue);
                    defaultTrainDetailColor = customColor;
                    SetDefaultColor(EntityColorParts.Detail, CoasterColorPartFilters.Train);
                }
            }

            defaultColorsInitialized = true;
            return;
        }


        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            string objectName;
            Renderer renderer;
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderer = renderers[i];
                if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
                {
                    continue;
                }
                if (!renderer.sharedMaterial.shader.name.Contains(WPColorShaderName) &&
                    !renderer.sharedMaterial.shader.name.Contains(CustomColorShaderName))
                {
                    continue;
                }
                if (parkEntity != null && parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                {
                    objectName = renderer.sharedMaterial.name.ToLower();
                    if (objectName.Contains(TrainPartName))
                    {
                        defaultTrainMainColor = renderer.sharedMaterial.GetColor(ChannelR);
                        defaultTrainSecondaryColor = renderer.sharedMaterial.GetColor(ChannelG);
                        defaultTrainDetailColor = renderer.sharedMaterial.GetColor(ChannelB);
                        defaultColorsInitialized = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Polls every frame until defaults are ready and the ParkEntity is bound, then applies the
    /// saved color cards.
    /// </summary>
    private IEnumerator ApplyLoadedColorsAsync()
	{
		while (!defaultColorsInitialized || parkEntity == null)
		{
			yield return null;
		}

		ApplyLoadedColors();
	}

	/// <summary>
	/// Applies each saved color card id on the ParkEntity that resolves to a ColorData. For
	/// coasters, a body card also covers track and train when the matching track id is null.
	/// Specific track and train cards are applied afterwards so they override it. With Main "A",
	/// MainTrack null and MainTrain "B", station and track end as A and the train as B.
	/// </summary>
	public void ApplyLoadedColors()
	{
		if (defaultColorsInitialized && parkEntity != null)
		{
            ColorData colorDataCard;

            if (!string.IsNullOrEmpty(parkEntity.MainColorCardId))
			{
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.MainColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					if (parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
					{
						ApplyLoadedColorPart(EntityColorParts.Main, CoasterColorPartFilters.Station, colorDataCard);

                        if (parkEntity.MainTrackColorCardId == null)
                        {
                            ApplyLoadedColorPart(EntityColorParts.Main, CoasterColorPartFilters.Track, colorDataCard);
                            ApplyLoadedColorPart(EntityColorParts.Main, CoasterColorPartFilters.Train, colorDataCard);
                        }
					}
					else
					{
						ApplyLoadedColorPart(EntityColorParts.Main, CoasterColorPartFilters.None, colorDataCard);
					}
				}
			}

            if (!string.IsNullOrEmpty(parkEntity.SecondaryColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.SecondaryColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					if (parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
					{
						ApplyLoadedColorPart(EntityColorParts.Secondary, CoasterColorPartFilters.Station, colorDataCard);

                        if (parkEntity.SecondaryTrackColorCardId == null)
                        {
                            ApplyLoadedColorPart(EntityColorParts.Secondary, CoasterColorPartFilters.Track, colorDataCard);
                            ApplyLoadedColorPart(EntityColorParts.Secondary, CoasterColorPartFilters.Train, colorDataCard);
                        }
					}
					else
					{
						ApplyLoadedColorPart(EntityColorParts.Secondary, CoasterColorPartFilters.None, colorDataCard);
					}
				}
			}

            if (!string.IsNullOrEmpty(parkEntity.DetailColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.DetailColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					if (parkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
					{
						ApplyLoadedColorPart(EntityColorParts.Detail, CoasterColorPartFilters.Station, colorDataCard);

                        if (parkEntity.DetailTrackColorCardId == null)
                        {
                            ApplyLoadedColorPart(EntityColorParts.Detail, CoasterColorPartFilters.Track, colorDataCard);
                            ApplyLoadedColorPart(EntityColorParts.Detail, CoasterColorPartFilters.Train, colorDataCard);
                        }
					}
					else
					{
						ApplyLoadedColorPart(EntityColorParts.Detail, CoasterColorPartFilters.None, colorDataCard);
					}
				}
			}

            if (!string.IsNullOrEmpty(parkEntity.MainTrackColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.MainTrackColorCardId) as ColorData;
                if (colorDataCard != null)
                {
                    ApplyLoadedColorPart(EntityColorParts.Main, CoasterColorPartFilters.Track, colorDataCard);
                }
            }

            if (!string.IsNullOrEmpty(parkEntity.SecondaryTrackColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.SecondaryTrackColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					ApplyLoadedColorPart(EntityColorParts.Secondary, CoasterColorPartFilters.Track, colorDataCard);
				}
			}

            if (!string.IsNullOrEmpty(parkEntity.DetailTrackColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.DetailTrackColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					ApplyLoadedColorPart(EntityColorParts.Detail, CoasterColorPartFilters.Track, colorDataCard);
				}
			}

            if (!string.IsNullOrEmpty(parkEntity.MainTrainColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.MainTrainColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					ApplyLoadedColorPart(EntityColorParts.Main, CoasterColorPartFilters.Train, colorDataCard);
				}
			}

            if (!string.IsNullOrEmpty(parkEntity.SecondaryTrainColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.SecondaryTrainColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					ApplyLoadedColorPart(EntityColorParts.Secondary, CoasterColorPartFilters.Train, colorDataCard);
				}
			}

            if (!string.IsNullOrEmpty(parkEntity.DetailTrainColorCardId))
            {
                colorDataCard = CardDatabase.GetCardByIdentificationName(parkEntity.DetailTrainColorCardId) as ColorData;
                if (colorDataCard != null)
				{
					ApplyLoadedColorPart(EntityColorParts.Detail, CoasterColorPartFilters.Train, colorDataCard);
				}
			}
		}
	}

	/// <summary>
	/// Recolors the channel, records the card id and clears its default flag, so
	/// ApplyCurrentColorPart will restore this card later.
	/// </summary>
	private void ApplyLoadedColorPart(EntityColorParts type, CoasterColorPartFilters filter, ColorData colorData)
	{
		SetCustomColor(type, colorData.GetCardColor(), filter);
		SetCustomColorId(type, filter, colorData.identificationName);
		SetIsDefaultColor(type, filter, false);
	}

	/// <summary>
	/// Reapplies the remembered state of every channel, defaults or cards, to the given part or the
	/// whole entity; the tint methods call it so tinting does not leave stale channel values.
	/// </summary>
	public void ApplyCurrentColors(GameObject part = null)
	{
		if(part == null)
        {
			part = this.gameObject;
        }

		if (defaultColorsInitialized && parkEntity != null)
		{
			bool isCoasterEntity = parkEntity.parkEntityData.cardType == CardTypeEnum.BYO;
			if (isCoasterEntity)
			{
				ApplyCurrentColorPart(part, CoasterColorPartFilters.Station);
				ApplyCurrentColorPart(part, CoasterColorPartFilters.Track);
				ApplyCurrentColorPart(part, CoasterColorPartFilters.Train);
			}
			else
			{
				ApplyCurrentColorPart(part, CoasterColorPartFilters.None);
			}					
		}
	}

	/// <summary>
	/// Picks the flags and card ids for the group, then for each channel applies the default or the
	/// card color. A card id missing from the database leaves that channel unchanged.
	/// </summary>
	private void ApplyCurrentColorPart(GameObject part, CoasterColorPartFilters filter)
	{
		bool isDefaultMain = true;
		bool isDefaultSecondary = true;
		bool isDefaultDetail = true;
		string customMainColor = string.Empty;
		string customSecondaryColor = string.Empty;
		string customDetailColor = string.Empty;
		switch (filter)
		{
			case CoasterColorPartFilters.Track:
				isDefaultMain = isTrackMainColorDefault;
				isDefaultSecondary = isTrackSecondaryColorDefault;
				isDefaultDetail = isTrackDetailColorDefault;
				customMainColor = currentCustomTrackMainColor;
				customSecondaryColor = currentCustomTrackSecondaryColor;
				customDetailColor = currentCustomTrackDetailColor;
				break;
			case CoasterColorPartFilters.Train:
				isDefaultMain = isTrainMainColorDefault;
				isDefaultSecondary = isTrainSecondaryColorDefault;
				isDefaultDetail = isTrainDetailColorDefault;
				customMainColor = currentCustomTrainMainColor;
				customSecondaryColor = currentCustomTrainSecondaryColor;
				customDetailColor = currentCustomTrainDetailColor;
				break;
			case CoasterColorPartFilters.Station:
			case CoasterColorPartFilters.None:
			default:
				isDefaultMain = isMainColorDefault;
				isDefaultSecondary = isSecondaryColorDefault;
				isDefaultDetail = isDetailColorDefault;
				customMainColor = currentCustomMainColor;
				customSecondaryColor = currentCustomSecondaryColor;
				customDetailColor = currentCustomDetailColor;
				break;
		}

            ColorData colorDataCard;

            if (!isDefaultMain)
			{
                colorDataCard = CardDatabase.GetCardByIdentificationName(customMainColor) as ColorData;
                if (colorDataCard != null)
				{
					SetCustomColorToPart(part, EntityColorParts.Main, colorDataCard.GetCardColor(), filter);
				}
			}
			else
			{
				SetDefaultColor(EntityColorParts.Main, filter);
			}

			if (!isDefaultSecondary)
			{
                colorDataCard = CardDatabase.GetCardByIdentificationName(customSecondaryColor) as ColorData;
                if (colorDataCard != null)
				{
					SetCustomColorToPart(part, EntityColorParts.Secondary, colorDataCard.GetCardColor(), filter);
				}
			}
			else
			{
				SetDefaultColor(EntityColorParts.Secondary, filter);
			}

			if (!isDefaultDetail)
			{
                colorDataCard = CardDatabase.GetCardByIdentificationName(customDetailColor) as ColorData;
                if (colorDataCard != null)
				{
					SetCustomColorToPart(part, EntityColorParts.Detail, colorDataCard.GetCardColor(), filter);
				}
			}
			else
			{
				SetDefaultColor(EntityColorParts.Detail, filter);
			}
	}

	/// <summary>
	/// Depth-first search for a prop-light tag that stops as soon as one is found.
	/// </summary>
	private bool CheckHasLightVFX(Transform currentTransform)
	{
		int childCount = currentTransform.childCount;
		bool hasLightVFX = false;
		for (int i = 0; i < childCount && !hasLightVFX; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);

			if (childTransform.CompareTag(TAG_PROP_LIGHT_VFX))
			{
				hasLightVFX = true;
			}
			else
			{
				hasLightVFX = CheckHasLightVFX(childTransform);
			}
		}
		return hasLightVFX;
	}

	/// <summary>
	/// Each block starts untinted: toggle 1 and white, the same values RemoveTint and the stop
	/// methods restore.
	/// </summary>
	private void InitializeDefaultPropertyBlock()
	{
		materialPropertyBlockEntity = new MaterialPropertyBlock();
		materialPropertyBlockEntity.SetFloat(Park.TogglePropertyID, 1f);
		materialPropertyBlockEntity.SetColor(Park.ColorPropertyID, Color.white);
	}

	private void InitializeTrainPropertyBlock()
	{
		materialPropertyBlockTrain = new MaterialPropertyBlock();
		materialPropertyBlockTrain.SetFloat(Park.TogglePropertyID, 1f);
		materialPropertyBlockTrain.SetColor(Park.ColorPropertyID, Color.white);
	}

	private void InitializeTrackPropertyBlock()
	{
		materialPropertyBlockRail = new MaterialPropertyBlock();
		materialPropertyBlockRail.SetFloat(Park.TogglePropertyID, 1f);
		materialPropertyBlockRail.SetColor(Park.ColorPropertyID, Color.white);
	}
}
