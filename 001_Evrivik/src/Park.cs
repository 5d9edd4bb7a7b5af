/*
 * Keeps the set of placed park entities and drives how the park scene looks around them. Entities
 * are indexed three ways: a flat list, buckets keyed by the hash of their identification name, and
 * lists per card type. AddEntity and RemoveEntity keep these indexes in step with red badges,
 * coverage, achievements and the statistics calculator. The class also runs the entry sequence,
 * saves and restores object and light state when leaving the park or switching modes, and reacts
 * to registered game events in HandleEvent. LoadPark must run before SavePark, and
 * InitialzeParkStatisticsCalculator before any add or remove.
 */
using Evrivik.RCTM.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Achievements;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Copper.Utils;
using Evrivik.RCTM.Engine.Spawner;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.Influence;

public class Park : MonoBehaviour, Evrivik.RCTM.Events.IEventObserver
{
    /// <summary>
    /// Static hook raised by DispatchParkBeingEntered, which EnterPark calls right after
    /// dispatching GameStateEvent.ParkBeingEntered.
    /// </summary>
    public static Action OnParkBeingEntered;
    private static readonly string TAG_PARK_SURROUNDINGS = "ParkSurroundings";
    private static readonly string TAG_VFX_MARKER = "VFX";
    private static readonly string ANIMATION_FINISHED_STATE_NAME = "Finished";
    private static readonly string TAG_PARK_ENTITY_EXTRA = "ParkEntityExtra";

    private const int INITIAL_PARK_PLOT_SIZE = 32;

    /// <summary>
    /// Shader property IDs stay static so every Park shares them; Awake fills them, so they hold 0
    /// until the first Park has woken.
    /// </summary>
    public static int NightLightPropertyID;
    public static int ColorPropertyID;
    public static int TogglePropertyID;

    /// <summary>
    /// Newest-first for entities added at runtime, save order for loaded ones; coroutines iterate
    /// over copies because adds and removes can happen between their yields.
    /// </summary>
    private List<ParkEntity> parkEntities;
    /// <summary>
    /// Keyed by identificationName.GetHashCode(), so every lookup hashes the given id string the
    /// same way before reading the bucket.
    /// </summary>
    private Dictionary<int, List<ParkEntity>> parkEntitiesById;
    private Dictionary<CardTypeEnum, List<ParkEntity>> parkEntitiesByType;
    /// <summary>
    /// Raised and lowered together with parkEntities, so it matches that list's size between calls;
    /// it is the value sent with ObjectiveEnum.ItemPlaced.
    /// </summary>
    private int parkEntitiesCount;

    [SerializeField]
    private ParkEntrance parkEntrance;
    [SerializeField]
    private GameObject parkEntranceExtraNightLights;

    [SerializeField]
    private GameObject staticLightGameObject;

    [SerializeField]
    private Animator dayNightLightsAnimator;
    [SerializeField]
    private DayNightCycleController dayNightCycleController;
    [SerializeField]
    private Animator cameraIntroAnimator;
    [SerializeField]
    private Animator cinemascopeAnimator;
    [SerializeField]
    private GameObject[] turnedOffWhenAwayFromPark;
    /// <summary>
    /// Snapshot of each object's activeSelf, taken by PrepareToGoAwayFromPark and consumed and
    /// cleared by GoToPark.
    /// </summary>
    private bool[] turnedOffWhenAwayFromParkActiveState;
    [SerializeField]
    private GameObject[] turnedOffForDifferentModes;
    /// <summary>
    /// Snapshot taken by DifferentParkModeEntered and consumed and cleared by
    /// DifferentParkModeExited.
    /// </summary>
    private bool[] turnedOffForDifferentModesActiveState;

    // Object containing particles (snow, fall leaves, etc).
    [SerializeField]
    private GameObject snowParticle;
    [SerializeField]
    private GameObject marketingPlane;
    [SerializeField]
    private GameObject[] waterJets;
    /// <summary>
    /// The add and remove methods below keep it free of duplicates, and they save only when the
    /// list actually changes.
    /// </summary>
    public List<string> collectivePriceChangeEntitiesIds = new List<string>();

    /// <summary>
    /// Read from RenderSettings when leaving the park and written back on return, so changes to
    /// ambient light made while away are undone.
    /// </summary>
    private Color ambientLightColor;
    private GameObject parkSurroundings;
    /// <summary>
    /// Set true only at the end of the entry coroutine, after ParkEntered is dispatched.
    /// ParkLoading or ParkExited reset it to false.
    /// </summary>
    public bool IsCurrentlyInPark { get; private set; }

    private MaterialPropertyBlock materialPropertyBlockParkSurroundings;

    /// <summary>
    /// Handle of the running inventory check, kept so Dispose and the ParkExited/ParkLoading
    /// handler can stop it; null when none is pending.
    /// </summary>
    IEnumerator inventoryConsistencyCoroutine;

    /// <summary>
    /// Contains is a linear scan. A name already present causes no save; a new one triggers a save
    /// that is deferred to the next frame through SavePark.
    /// </summary>
    public void AddEntityIdToColletivePriceChangeList(string identificationName)
    {
        if (!collectivePriceChangeEntitiesIds.Contains(identificationName))
        {
            collectivePriceChangeEntitiesIds.Add(identificationName);
            SavePark();
        }
    }

    /// <summary>
    /// Mirror of the add method: an absent name is a no-op, and removing a present one schedules a
    /// save.
    /// </summary>
    public void RemoveEntityIdFromColletivePriceChangeList(string identificationName)
    {
        if (collectivePriceChangeEntitiesIds.Contains(identificationName))
        {
            collectivePriceChangeEntitiesIds.Remove(identificationName);
            SavePark();
        }
    }

    public int currentParkTileCount;
    public Transform officeBuildingSoftCollectTransform;
    GameObject peepSpawnerGO;
    PeepSpawner peepSpawner;
    const string DEMO_VARIATIONS_PATH = "DemoPeepVariations";
    const string WATER_PARK_VARIATIONS_PATH = "WaterParkPeepVariations";
    const string PEEP_SPAWNER_NAME = "PeepSpawner";

    /// <summary>
    /// Re-reads the component from peepSpawnerGO when the cached one reads as null. Unity's ==
    /// treats a destroyed component as null, so once Dispose has destroyed the spawner and cleared
    /// peepSpawnerGO, this returns null.
    /// </summary>
    public PeepSpawner PeepSpawner
    {
        get
        {
            if (peepSpawner == null)
            {
                if (peepSpawnerGO == null)
                {
                    return null;
                }

                peepSpawner = peepSpawnerGO.GetComponent<PeepSpawner>();
            }

            return peepSpawner;
        }
    }

    ParkStatisticsCalculator parkStatisticsCalc;
    /// <summary>
    /// Reads through parkStatisticsCalc without a null check, so it depends on
    /// InitialzeParkStatisticsCalculator having run.
    /// </summary>
    public ParkStatistics ParkStatistics { get { return parkStatisticsCalc.parkStatistics; } }

    /// <summary>
    /// Only the main park and friend visits load the seasonal park; OnSeasonalSceneLoaded then
    /// looks up the surroundings once that scene is ready.
    /// </summary>
    private void Awake()
    {
        if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark || SystemManager.Instance.CurrentGameStatus == GameStatus.FriendParkVisit)
        {
            SeasonalManager.Instance.LoadSeasonalPark();
            SeasonalManager.Instance.onSeasonalSceneLoaded += OnSeasonalSceneLoaded;
        }

        IsCurrentlyInPark = false;
        currentParkTileCount = 1024;

        // Dispose unregisters this same set of event types; the two lists must stay identical.
        EventSystem.Register(this,
            typeof(NatureEvents),
            typeof(LocalizationEvent),
            typeof(SeasonalEvent),
            typeof(GameStateEvent),
            typeof(TutorialEvent),
            typeof(InfluenceSystemEvent)
        );

        NightLightPropertyID = Shader.PropertyToID("_NightLights");
        ColorPropertyID = Shader.PropertyToID("_Color");
        TogglePropertyID = Shader.PropertyToID("_Toggle");

        parkEntities = new List<ParkEntity>();
        parkEntitiesById = new Dictionary<int, List<ParkEntity>>();
        parkEntitiesByType = new Dictionary<CardTypeEnum, List<ParkEntity>>();
        parkEntitiesCount = 0;

        // Forces the selection view to recount red badges, since the entity indexes are starting
        // empty.
        ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();

        // Swaps the serialized reference for a scene copy, which EnterPark reparents under the
        // main canvas and the entry coroutine detaches again.
        cinemascopeAnimator = Instantiate(cinemascopeAnimator);
        ParkManager.SetPark(this);

        // Built at runtime at the origin; the water park loads its own peep variations from
        // Resources, and every other mode loads the demo set.
        peepSpawnerGO = new GameObject();
        peepSpawnerGO.name = PEEP_SPAWNER_NAME;
        peepSpawnerGO.transform.position = Vector2.zero;

        PeepSpawner spawner = peepSpawnerGO.AddComponent<PeepSpawner>();
        if (SystemManager.IsPlayingWaterPark())
        {
            spawner.peepVariations = Resources.Load<DemoPeepVariations>(WATER_PARK_VARIATIONS_PATH);
        }
        else
        {
            spawner.peepVariations = Resources.Load<DemoPeepVariations>(DEMO_VARIATIONS_PATH);
        }

        peepSpawner = spawner;

        parkEntrance.InitializeParkEntrance();

        // Example: a level 3 player gets the animator disabled and static lights on; level 4 and
        // up gets the animated day/night lights.
        SetDayNightCyclesEnabled(Account.Instance.PlayerLevel >= 4);
    }

    void Start()
    {
        // Runs before the surroundings renderers are looked up, so unless they were already found
        // it only switches the light mode.
        RemoveParkSurroundingsTint();

        // The plane stays hidden until tutorial sequence 1008 is complete; HandleEvent shows it
        // later when the "Sequence1" completion arrives.
        if (!TutorialManager.Instance.IsSequenceCompleted(1008))
        {
            SetMarketingPlaneVisibility(false);
        }

        // Main park surroundings arrive through OnSeasonalSceneLoaded instead, so only other modes
        // look them up here.
        if (SystemManager.Instance.CurrentGameStatus != GameStatus.MainPark)
        {
            LoadParkSurroundingsGameObjectsAndRenderers();
        }
    }

    /// <summary>
    /// Skipped on friend visits, leaving the renderers null so tinting does nothing. Otherwise it
    /// expects an object tagged ParkSurroundings, because FindWithTag returns null when none exists
    /// and the next call dereferences the result.
    /// </summary>
    private void LoadParkSurroundingsGameObjectsAndRenderers()
    {
        if (!SystemManager.IsVisitingFriendPark())
        {
            parkSurroundings = null;
            parkSurroundingRenderers = null;
            parkSurroundings = GameObject.FindWithTag(TAG_PARK_SURROUNDINGS);
            parkSurroundingRenderers = parkSurroundings.GetComponentsInChildren<Renderer>();
            materialPropertyBlockParkSurroundings = new MaterialPropertyBlock();
        }
    }

    private void OnSeasonalSceneLoaded()
    {
        LoadParkSurroundingsGameObjectsAndRenderers();
    }

    /// <summary>
    /// Goal monitoring starts only for a scenario that is still incomplete; OnDisable stops it for
    /// any current scenario, finished or not.
    /// </summary>
    private void OnEnable()
    {
        if (SystemManager.IsPlayingScenario() && !ScenarioManager.Instance.IsCurrentScenarioCompleted())
        {
            ScenarioManager.Instance.currentScenario.StartGoalMonitoring();
        }
    }

    private void OnDisable()
    {
        if (ScenarioManager.Instance.currentScenario != null)
        {
            ScenarioManager.Instance.currentScenario.StopGoalMonitoring();
        }
    }

    public static void DispatchParkBeingEntered()
    {
        if (OnParkBeingEntered != null)
            OnParkBeingEntered();
    }

    /// <summary>
    /// Loaded entities count as not new: they are appended in save order, and they skip the
    /// red-badge and achievement updates.
    /// </summary>
    public void AddEntityFromSavedData(ParkEntity parkEntity)
    {
        AddEntity(parkEntity, false);
    }

    /// <summary>
    /// Entities placed by the player count as new. fromSwap skips the red-badge bookkeeping.
    /// </summary>
    public void AddEntity(ParkEntity parkEntity, bool fromSwap = false)
    {
        AddEntity(parkEntity, true, fromSwap);
    }

    /// <summary>
    /// Adding an entity already in its type list returns before any index changes, so repeats are
    /// ignored. The card's new flag is read here and read again after indexing and the ItemPlaced
    /// dispatch. Only when it flipped from new to not new in between is the red badge count lowered
    /// by one. Example: a new card reads true before and false after, so AddRedBadges gets -1; if
    /// it still reads true, the badges are left alone.
    /// </summary>
    private void AddEntity(ParkEntity parkEntity, bool isNewEntity, bool fromSwap = false)
    {
        OwnedCard playerOwnedCard = null;
        bool isRedBadgeToAdd = false;
        if (!fromSwap && isNewEntity)
        {
            playerOwnedCard = parkEntity.parkEntityData.ownedCard;
            if (playerOwnedCard != null)
            {
                isRedBadgeToAdd = playerOwnedCard.IsNewCard();
            }
        }

        List<ParkEntity> typedParkEntityList = null;
        CardTypeEnum cardType = parkEntity.parkEntityData.cardType;
        parkEntitiesByType.TryGetValue(parkEntity.parkEntityData.cardType, out typedParkEntityList);

        if (typedParkEntityList == null)
            typedParkEntityList = new List<ParkEntity>();
        else if (typedParkEntityList.Contains(parkEntity))
            return;

        int cardId = parkEntity.parkEntityData.identificationName.GetHashCode();
        List<ParkEntity> sameIdEntityList;

        parkEntitiesById.TryGetValue(cardId, out sameIdEntityList);

        // Buckets are created on first use, and RemoveEntity drops them again once they empty, so
        // a missing key means nothing with that id is placed.
        if (sameIdEntityList == null)
        {
            List<ParkEntity> newSameIdEntityList = new List<ParkEntity>();
            parkEntitiesById[cardId] = newSameIdEntityList;
            sameIdEntityList = newSameIdEntityList;
        }

        sameIdEntityList.Add(parkEntity);

        if (isNewEntity)
        {
            // Inserting at index 0 keeps player placements newest-first in both the flat and typed
            // lists.
            parkEntities.Insert(0, parkEntity);
            typedParkEntityList.Insert(0, parkEntity);
        }
        else
        {
            parkEntities.Add(parkEntity);
            typedParkEntityList.Add(parkEntity);
        }

        // Needed when the typed list was just created above; otherwise it rewrites the same
        // reference.
        parkEntitiesByType[cardType] = typedParkEntityList;

        parkEntitiesCount++;

        // Sent after every add and every remove with the new total, so listeners receive a count
        // and not a delta.
        EventSystem.Dispatch(ObjectiveEnum.ItemPlaced, parkEntitiesCount);

        if (!fromSwap)
        {
            if (isNewEntity)
            {
                if (playerOwnedCard != null)
                {
                    if (isRedBadgeToAdd && !playerOwnedCard.IsNewCard())
                    {
                        ParkEntitySelectionView.AddRedBadges(parkEntity.parkEntityData, -1);
                    }
                }
            }
        }

        CoverageSystem.Instance().SetCoverageDirty();

        if (isNewEntity)
        {
            // Only runtime placements update achievements; loaded entities skip this.
            AchievementManager.Instance.UpdateAchievementLists(parkEntity, true, false);
        }

        // Statistics stay in step only while every placement goes through here; the calculator
        // must already exist.
        parkStatisticsCalc.AddParkEntityCapacity(parkEntity);
    }


    /// <summary>
    /// Entities missing from their type list are ignored. Because AddEntity put each entity into
    /// both indexes, its id bucket is then present, and the indexer does not throw. Unlike id
    /// buckets, an emptied type list is kept, so GetParkEntitiesByType can return an empty list. A
    /// card that still counts as new gets one red badge back, which reverses the adjustment made on
    /// add.
    /// </summary>
    public void RemoveEntity(ParkEntity parkEntity, bool fromSwap = false, bool isFastRemoval=false)
    {
        List<ParkEntity> typedParkEntityList = null;
        CardTypeEnum cardType = parkEntity.parkEntityData.cardType;
        parkEntitiesByType.TryGetValue(parkEntity.parkEntityData.cardType, out typedParkEntityList);

        if (typedParkEntityList == null || !typedParkEntityList.Contains(parkEntity))
            return;

        int cardId = parkEntity.parkEntityData.identificationName.GetHashCode();
        List<ParkEntity> sameIdEntityList = parkEntitiesById[cardId];
        sameIdEntityList.Remove(parkEntity);

        if (sameIdEntityList.Count == 0)
            parkEntitiesById.Remove(cardId);

        if (!fromSwap)
        {
            OwnedCard playerOwnedCard = parkEntity.parkEntityData.ownedCard;
            if (playerOwnedCard != null)
            {
                if (playerOwnedCard.IsNewCard())
                {
                    ParkEntitySelectionView.AddRedBadges(parkEntity.parkEntityData, 1);
                }
            }
        }

        parkEntities.Remove(parkEntity);
        typedParkEntityList.Remove(parkEntity);
        parkEntitiesByType[cardType] = typedParkEntityList;

        parkEntitiesCount--;

        EventSystem.Dispatch(ObjectiveEnum.ItemPlaced, parkEntitiesCount);

        CoverageSystem.Instance().SetCoverageDirty();

        // Runs for every removal, saved or new, and passes isFastRemoval along to the achievement
        // system.
        AchievementManager.Instance.UpdateAchievementLists(parkEntity, false, isFastRemoval);

        parkStatisticsCalc.RemoveParkEntity(parkEntity);
    }

    public void Dispose()
    {
        // Peeps stop at once; their objects go with the spawner at the end of the frame.
        PeepSpawner.PeepsActivate(false);
        // A reload disposes the park from inside an event's handling, before its queued ParkExited can stop the pending
        // inventory check, so the check stops here.
        CoroutineRunner.StopCoroutine(inventoryConsistencyCoroutine);
        inventoryConsistencyCoroutine = null;
        Destroy(peepSpawnerGO);
        peepSpawnerGO = null;
        // The lookup methods check these for null, so after Dispose they report null or zero
        // rather than throwing.
        parkEntities = null;
        parkEntitiesById = null;
        parkEntitiesByType = null;
        parkEntitiesCount = 0;
        ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();

        parkEntrance.Dispose();
        parkEntrance = null;

        // Must list the same event types that Awake registers.
        EventSystem.Unregister(this,
            typeof(NatureEvents),
            typeof(LocalizationEvent),
            typeof(SeasonalEvent),
            typeof(GameStateEvent),
            typeof(TutorialEvent),
            typeof(InfluenceSystemEvent)
        );
    }

    /// <summary>
    /// Returns the live list, not a copy; changing it from outside would leave the other indexes
    /// and the count out of step.
    /// </summary>
    public List<ParkEntity> GetParkEntities()
    {
        return parkEntities;
    }

    /// <summary>
    /// Returns the live bucket, or null when nothing with that id is placed or the park has been
    /// disposed.
    /// </summary>
    public List<ParkEntity> GetParkEntitiesById(string id)
    {
        int cardId = id.GetHashCode();
        if (parkEntitiesById != null)
        {
            List<ParkEntity> entityList;
            parkEntitiesById.TryGetValue(cardId, out entityList);
            return entityList;
        }

        return null;
    }

    public int GetParkEntitiesCountById(string id)
    {
        int cardId = id.GetHashCode();
        if (parkEntitiesById != null)
        {
            List<ParkEntity> entityList;
            parkEntitiesById.TryGetValue(cardId, out entityList);
            if (entityList != null)
            {
                return entityList.Count;
            }
        }

        return 0;
    }

    /// <summary>
    /// Live list; null for a type never placed, possibly empty for a type whose entities were all
    /// removed.
    /// </summary>
    public List<ParkEntity> GetParkEntitiesByType(CardTypeEnum type)
    {
        if (parkEntitiesByType != null)
        {
            List<ParkEntity> entityList;
            parkEntitiesByType.TryGetValue(type, out entityList);
            return entityList;
        }

        return null;
    }

    public int GetParkEntitiesCountByType(CardTypeEnum type)
    {
        if (parkEntitiesByType != null)
        {
            List<ParkEntity> entityList;
            parkEntitiesByType.TryGetValue(type, out entityList);
            if (entityList != null)
            {
                return entityList.Count;
            }
        }

        return 0;
    }

    public Dictionary<CardTypeEnum, List<ParkEntity>> GetParkEntitiesMap()
    {
        return parkEntitiesByType;
    }

    public List<ParkEntity> GetAllDecorations()
    {
        return GetParkEntitiesByType(CardTypeEnum.Prop);
    }

    /// <summary>
    /// Copies the flat-ride list before appending BYO coasters, so the index is not modified. Never
    /// null; flat rides come first, then BYO coasters.
    /// </summary>
    public List<ParkEntity> GetAllRides()
    {
        List<ParkEntity> rideList = GetParkEntitiesByType(CardTypeEnum.FlatRide);
        if (rideList == null)
        {
            rideList = new List<ParkEntity>();
        }
        else
        {
            rideList = new List<ParkEntity>(rideList);
        }

        List<ParkEntity> byoList = GetParkEntitiesByType(CardTypeEnum.BYO);
        if (byoList != null && byoList.Count > 0)
        {
            rideList.AddRange(byoList);
        }

        return rideList;
    }

    public int GetAllRidesCount()
    {
        // Builds a fresh list on each call just to count it.
        List<ParkEntity> rideList = GetAllRides();
        if (rideList != null)
        {
            return rideList.Count;
        }

        return 0;
    }

    public List<ParkEntity> GetAllFlatRides()
    {
        return GetParkEntitiesByType(CardTypeEnum.FlatRide);
    }

    public List<ParkEntity> GetAllBYOCoasters()
    {
        return GetParkEntitiesByType(CardTypeEnum.BYO);
    }

    /// <summary>
    /// Copies the Utilities list and filters it backwards, so removing an element never shifts
    /// entries not yet visited. Remove(item) takes out that single entity, since the add guard
    /// keeps each entity in the list only once. Returns null when no Utilities entity was ever
    /// placed.
    /// </summary>
    public List<ParkEntity> GetAllMechanicalBooths()
    {
        List<ParkEntity> boothsList = GetParkEntitiesByType(CardTypeEnum.Utilities);

        if (boothsList != null)
        {
            boothsList = new List<ParkEntity>(boothsList);
            for (int i = boothsList.Count - 1; i >= 0; i--)
            {
                if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(boothsList[i]))
                {
                    boothsList.Remove(boothsList[i]);
                }
            }
        }

        return boothsList;
    }

    /// <summary>
    /// Same copy-and-filter as the maintenance booths, keeping entertainer booths.
    /// </summary>
    public List<ParkEntity> GetAllEntertainerBooths()
    {
        List<ParkEntity> boothsList = GetParkEntitiesByType(CardTypeEnum.Utilities);

        if (boothsList != null)
        {
            boothsList = new List<ParkEntity>(boothsList);
            for (int i = boothsList.Count - 1; i >= 0; i--)
            {
                if (!ParkEntityIdentityHelper.IsParkEntityEntertainer(boothsList[i]))
                {
                    boothsList.Remove(boothsList[i]);
                }
            }
        }

        return boothsList;
    }


    /// <summary>
    /// Same copy-and-filter over Utilities, keeping bathroom booths.
    /// </summary>
    public List<ParkEntity> GetAllBathrooms()
    {
        List<ParkEntity> boothsList = GetParkEntitiesByType(CardTypeEnum.Utilities);

        if (boothsList != null)
        {
            boothsList = new List<ParkEntity>(boothsList);
            for (int i = boothsList.Count - 1; i >= 0; i--)
            {
                if (!ParkEntityIdentityHelper.IsParkEntityBathroomBooth(boothsList[i]))
                {
                    boothsList.Remove(boothsList[i]);
                }
            }
        }

        return boothsList;
    }

    public List<ParkEntity> GetAllRestos()
    {
        return GetParkEntitiesByType(CardTypeEnum.Resto);
    }

    public int GetBathroomsCount()
    {
        List<ParkEntity> boothsList = GetAllBathrooms();
        return boothsList == null ? 0 : boothsList.Count;
    }

    /// <summary>
    /// Same copy-and-filter over Utilities, keeping info booths.
    /// </summary>
    public List<ParkEntity> GetAllInfoBooths()
    {
        List<ParkEntity> boothsList = GetParkEntitiesByType(CardTypeEnum.Utilities);

        if (boothsList != null)
        {
            boothsList = new List<ParkEntity>(boothsList);
            for (int i = boothsList.Count - 1; i >= 0; i--)
            {
                if (!ParkEntityIdentityHelper.IsParkEntityInfoBooth(boothsList[i]))
                {
                    boothsList.Remove(boothsList[i]);
                }
            }
        }

        return boothsList;
    }

    /// <summary>
    /// Same copy-and-filter over Utilities, keeping collector booths.
    /// </summary>
    public List<ParkEntity> GetAllCollectorBooths()
    {
        List<ParkEntity> boothsList = GetParkEntitiesByType(CardTypeEnum.Utilities);

        if (boothsList != null)
        {
            boothsList = new List<ParkEntity>(boothsList);
            for (int i = boothsList.Count - 1; i >= 0; i--)
            {
                if (!ParkEntityIdentityHelper.IsParkEntityCollectorBooth(boothsList[i]))
                {
                    boothsList.Remove(boothsList[i]);
                }
            }
        }

        return boothsList;
    }

    /// <summary>
    /// Same copy-and-filter, but over Prop entities, keeping gift tree decorations.
    /// </summary>
    public List<ParkEntity> GetAllGiftTreeDecorations()
    {
        List<ParkEntity> giftTrees = GetParkEntitiesByType(CardTypeEnum.Prop);

        if (giftTrees != null)
        {
            giftTrees = new List<ParkEntity>(giftTrees);
            for (int i = giftTrees.Count - 1; i >= 0; i--)
            {
                if (!ParkEntityIdentityHelper.IsParkEntityGiftTreeDecoration(giftTrees[i]))
                {
                    giftTrees.Remove(giftTrees[i]);
                }
            }
        }

        return giftTrees;
    }

    /// <summary>
    /// Order is flat rides, BYO coasters, restos, then shops. The result is a new list, so callers
    /// may modify it freely.
    /// </summary>
    public List<ParkEntity> GetAllCollectableEntities()
    {
        List<ParkEntity> collectableEntities = GetAllRides();
        if (collectableEntities == null)
        {
            collectableEntities = new List<ParkEntity>();
        }
        else
        {
            collectableEntities = new List<ParkEntity>(collectableEntities);
        }

        List<ParkEntity> restos = GetParkEntitiesByType(CardTypeEnum.Resto);
        if (restos != null && restos.Count > 0)
        {
            collectableEntities.AddRange(restos);
        }

        List<ParkEntity> shops = GetParkEntitiesByType(CardTypeEnum.Shop);
        if (shops != null && shops.Count > 0)
        {
            collectableEntities.AddRange(shops);
        }

        return collectableEntities;
    }

    public int GetTotalParkEntitiesAmount()
    {
        return parkEntitiesCount;
    }

    /// <summary>
    /// Rides without a DecoratedBrick are not counted. Example: deco values 40 and 75 plus one ride
    /// without a brick, compared against 50, give 1.
    /// </summary>
    public int GetRidesCountWithAverageDecoration(int percentToCompare)
    {
        int ridesCountWithAverageDecoration = 0;
        List<ParkEntity> allRides = GetAllRides();

        if ( allRides != null)
        {
            int listCount = allRides.Count;

            for (int index = 0; index < listCount; index++)
            {
                DecoratedBrick decoratedBrick = allRides[index].construction.GetBrick<DecoratedBrick>();
                if (decoratedBrick != null)
                {
                    if (decoratedBrick.DecoValue >= percentToCompare)
                    {
                        ridesCountWithAverageDecoration++;
                    }
                }
            }
        }

        return ridesCountWithAverageDecoration;
    }

    public ParkEntrance GetParkEntrance()
    {
        return parkEntrance;
    }

    /// <summary>
    /// Set by LoadPark; a save requested before it closes the game with a localized error.
    /// </summary>
    bool isLoaded = false;
    /// <summary>
    /// Coalesces requests: any number of calls within one frame start a single LateSave. Example:
    /// three price-list changes in one frame lead to one save on the next frame.
    /// </summary>
    public void SavePark()
    {
        if (!isLoaded)
        {
            SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "Park:SavePark");
            return;
        }

        if (!needLateSave)
        {
            needLateSave = true;
            CoroutineRunner.RunCoroutine(LateSave());
        }
    }

    bool needLateSave;
    /// <summary>
    /// Waits one frame, then saves the park as it is at that moment.
    /// </summary>
    private IEnumerator LateSave()
    {
        yield return null;
        if (needLateSave)
        {
            needLateSave = false;
            SaveData<Park, ParkSaveData>.CreateSaveDataObject(this).Save();
        }
    }

    public ParkSaveData LoadPark(bool isFriendly = false)
    {
        // Set before loading, so saves triggered while the data is applied are allowed.
        isLoaded = true;
        return SaveData<Park, ParkSaveData>.LoadSaveData(isFriendly);
    }

    /// <summary>
    /// Level 0 together with the tint colour, and static lights. RemoveParkSurroundingsTint
    /// reverses both, using white at level 1.
    /// </summary>
    public void TintParkSurroundings(Color colorToTint)
    {
        SetStaticLightMode(true);
        SetParkSurroundingsTintColorAndLevel(colorToTint, 0);
    }

    public void RemoveParkSurroundingsTint()
    {
        SetParkSurroundingsTintColorAndLevel(Color.white, 1.0f);
        SetStaticLightMode(false);

    }

    Renderer[] parkSurroundingRenderers;
    /// <summary>
    /// A single shared property block goes to every surrounding renderer. Renderers whose tag
    /// contains "VFX" are skipped, as are destroyed ones, which Unity's == reports as null. Does
    /// nothing until the surroundings have been looked up.
    /// </summary>
    private void SetParkSurroundingsTintColorAndLevel(Color colorToTint, float level)
    {
        if (parkSurroundingRenderers != null)
        {
            if (materialPropertyBlockParkSurroundings == null)
            {
                materialPropertyBlockParkSurroundings = new MaterialPropertyBlock();
            }

            materialPropertyBlockParkSurroundings.SetFloat(TogglePropertyID, level);
            materialPropertyBlockParkSurroundings.SetColor(ColorPropertyID, colorToTint);

            for (int i = 0; i < parkSurroundingRenderers.Length; i++)
            {
                Renderer surroundingsRenderer = parkSurroundingRenderers[i];
                if (surroundingsRenderer != null)
                {
                    if (surroundingsRenderer.gameObject.tag.Contains(TAG_VFX_MARKER))
                    {
                        continue;
                    }
                    surroundingsRenderer.SetPropertyBlock(materialPropertyBlockParkSurroundings);
                }
            }
        }
    }

    public void SetDayNightCyclesEnabled(bool dayNightCyclesEnabled)
    {
        if (dayNightLightsAnimator != null)
        {
            dayNightLightsAnimator.enabled = dayNightCyclesEnabled;
        }

        // Static lights are the inverse of the cycle: when the cycle runs they are off.
        SetStaticLightMode(!dayNightCyclesEnabled);
    }

    /// <summary>
    /// Static lights are found among active children only, while the animator's lights include
    /// inactive children too.
    /// </summary>
    public void SetStaticLightMode(bool staticLightMode)
    {
        if (staticLightGameObject != null)
        {
            SetLightsActive(staticLightGameObject.GetComponentsInChildren<Light>(), staticLightMode);
        }

        if (dayNightLightsAnimator != null)
        {
            SetLightsActive(dayNightLightsAnimator.gameObject.GetComponentsInChildren<Light>(true), !staticLightMode);
        }
    }

    /// <summary>
    /// Toggles Light components only; their GameObjects keep their active state.
    /// </summary>
    private void SetLightsActive(Light[] lights, bool isActive)
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = isActive;
        }
    }

    public void EnterPark()
    {
        QualitySettings.Instance.EndExperiment();
        
        // The intro runs only when both animators are assigned; the park-entering events below are
        // sent either way.
        if (cameraIntroAnimator != null && cinemascopeAnimator != null)
        {
            cameraIntroAnimator.enabled = true;
            cinemascopeAnimator.transform.SetParent(ViewManager.Instance.GetMainCanvas().transform, false);
            cinemascopeAnimator.enabled = true;
            CoroutineRunner.RunCoroutine(StopCameraMoveAndCinemascopeWhenDone());
        }

        EventSystem.Dispatch(GameStateEvent.ParkBeingEntered);
        DispatchParkBeingEntered();

        if (SystemManager.IsPlayingScenario() && Account.Instance.ActiveScenario != ScenarioManager.scenarioType)
        {
            Account.Instance.ActiveScenario = ScenarioManager.scenarioType;
        }
    }

    /// <summary>
    /// Waits until the camera animator is disabled or its base layer reaches the Finished state. A
    /// VIP popup covers any running VIP refresh, and RemoveView runs even when no popup was added.
    /// Only then does the park count as entered, and outside friend visits the inventory check
    /// starts.
    /// </summary>
    private IEnumerator StopCameraMoveAndCinemascopeWhenDone()
    {
        while (cameraIntroAnimator.isActiveAndEnabled && !cameraIntroAnimator.GetCurrentAnimatorStateInfo(0).IsName(ANIMATION_FINISHED_STATE_NAME))
        {
            yield return null;
        }

        cameraIntroAnimator.enabled = false;
        cinemascopeAnimator.enabled = false;
        cinemascopeAnimator.transform.SetParent(null);

        if (InAppPurchaseManager.IsRefreshingVIP)
        {
            ViewManager.Instance.AddView((int)ViewEnum.PopupVIP);
        }

        while (InAppPurchaseManager.IsRefreshingVIP)
        {
            yield return null;
        }

        ViewManager.Instance.RemoveView((int)ViewEnum.PopupVIP);

        EventSystem.Dispatch(GameStateEvent.ParkEntered);
        IsCurrentlyInPark = true;

        if (!SystemManager.IsVisitingFriendPark())
        {
            inventoryConsistencyCoroutine = CheckCardInventoryConsistency();
            CoroutineRunner.RunCoroutine(inventoryConsistencyCoroutine);
        }
    }
    /// <summary>
    /// Starts after a three-second delay. Each placed entity whose data has no owned card gets one,
    /// built with 1 and added to the inventory; BYO coasters do the same for every material in
    /// their recipe. It yields after entities 8, 16 and so on, so 20 entities are spread over three
    /// frames. Only when a card was added does it request reordering, recount badges and save the
    /// inventory.
    /// </summary>
    IEnumerator CheckCardInventoryConsistency()
    {
        const float delaySec = 3;

        yield return new WaitForSeconds(delaySec);

        CardInventory cardInventory = CardInventory.Instance;
        // Snapshot, because entities may be added or removed during the delay and the yields.
        List<ParkEntity> parkEntitiesCopy = new List<ParkEntity>(parkEntities);
        bool inventoryChanged = false;

        int count = parkEntitiesCopy.Count;
        for (int i = 0; i < count; ++i)
        {
            BaseCardData cardData = parkEntitiesCopy[i].parkEntityData;

            var card = cardData.ownedCard;
            if (card == null)
            {
                card = new OwnedCard(cardData, 1);
                cardInventory.AddCard(card);
                inventoryChanged = true;
            }

            // very specific code: deal with custom coaster pieces
            if (card.entityData.cardType == CardTypeEnum.BYO)
            {
                BYOCoasterData rd = card.entityData as BYOCoasterData;

                if (rd != null && rd.Recipe.Count > 0)
                {
                    var recipe = rd.Recipe;
                    foreach (var pair in recipe)
                    {
                        var matData = pair.Key;

                        if (matData != null)
                        {
                            card = matData.ownedCard;
                            if (card == null)
                            {
                                card = new OwnedCard(matData, 1);
                                cardInventory.AddCard(card);
                                inventoryChanged = true;
                            }
                        }
                    }
                }
            }
            if ((i != 0) && ((i & 7) == 0)) // yield after tiny bit of work
                yield return null;
        }

        if (inventoryChanged)
        {
            ParkEntitySelectionView.SetNeedCardsReorderingNextTime();
            ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();
            cardInventory.SaveCardInventory();
        }

        inventoryConsistencyCoroutine = null;
    }

    /// <summary>
    /// Must alternate with GoToPark: a second call would snapshot objects that are already hidden,
    /// and GoToPark would then keep them hidden. Static light mode is set before the static light
    /// object is deactivated.
    /// </summary>
    public void PrepareToGoAwayFromPark()
    {
        ViewManager viewManager = ViewManager.Instance;

        viewManager.GetMainCanvas().gameObject.SetActive(false);
        parkEntrance.gameObject.SetActive(false);
        SetStaticLightMode(true);

        staticLightGameObject.SetActive(false);

        if (turnedOffWhenAwayFromPark != null && turnedOffWhenAwayFromPark.Length > 0)
        {
            turnedOffWhenAwayFromParkActiveState = new bool[turnedOffWhenAwayFromPark.Length];

            for (int i = 0; i < turnedOffWhenAwayFromPark.Length; i++)
            {
                if (turnedOffWhenAwayFromPark[i] != null)
                {
                    turnedOffWhenAwayFromParkActiveState[i] = turnedOffWhenAwayFromPark[i].activeSelf;
                    if (turnedOffWhenAwayFromParkActiveState[i])
                    {
                        turnedOffWhenAwayFromPark[i].SetActive(false);
                    }
                }
            }
        }

        ambientLightColor = RenderSettings.ambientLight;
    }

    public void GoToPark()
    {
        ViewManager viewManager = ViewManager.Instance;

        viewManager.GetMainCanvas().gameObject.SetActive(true);
        parkEntrance.gameObject.SetActive(true);
        staticLightGameObject.SetActive(true);
        SetStaticLightMode(false);

        // Restores only from a snapshot matching the array's length, so objects that were inactive
        // when leaving stay inactive. The snapshot is dropped after use.
        if (turnedOffWhenAwayFromPark != null && turnedOffWhenAwayFromParkActiveState != null && turnedOffWhenAwayFromPark.Length == turnedOffWhenAwayFromParkActiveState.Length)
        {
            for (int i = 0; i < turnedOffWhenAwayFromPark.Length; i++)
            {
                if (turnedOffWhenAwayFromPark[i] != null)
                {
                    turnedOffWhenAwayFromPark[i].SetActive(turnedOffWhenAwayFromParkActiveState[i]);
                }
            }

            turnedOffWhenAwayFromParkActiveState = null;
        }

        RenderSettings.ambientLight = ambientLightColor;
    }

    /// <summary>
    /// Without a cycle controller the park always counts as daytime.
    /// </summary>
    public bool IsNightTime()
    {
        if (dayNightCycleController != null)
        {
            return dayNightCycleController.IsNightTime;
        }

        return false;
    }

    /// <summary>
    /// Dispatches on the enum type of the event. Seasonal events refresh the entrance night lights
    /// after any value, not just enable or disable. Entering a building, heatmap or editor mode
    /// hides objects and water jets, and quitting restores them. Loading or leaving the park stops
    /// any pending inventory check.
    /// </summary>
    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is NatureEvents)
        {
            NatureEvents e = (NatureEvents)gameEvent;
            switch (e)
            {
                case NatureEvents.DayNightTimeChanged:
                    {
                        CoroutineRunner.RunCoroutine(SetParkEntranceNightLightState());

                        break;
                    }
            }
        }
        else if (gameEvent is LocalizationEvent)
        {
            LocalizationEvent e = (LocalizationEvent)gameEvent;
            switch (e)
            {
                case LocalizationEvent.LanguageChanged:
                    {
                        CoroutineRunner.RunCoroutine(LocalizeParkEntitiesNames());
                    }
                    break;
            }
        }
        else if (gameEvent is SeasonalEvent)
        {
            SeasonalEvent e = (SeasonalEvent)gameEvent;
            switch (e)
            {
                case SeasonalEvent.DisableSeasonal:
                    {
                        DisableSeasonal();
                        break;
                    }
                case SeasonalEvent.EnableSeasonal:
                    {
                        EnableSeasonal();
                        break;
                    }
            }

            CoroutineRunner.RunCoroutine(SetParkEntranceNightLightState());
        }
        else if (gameEvent is GameStateEvent)
        {
            GameStateEvent e = (GameStateEvent)gameEvent;
            switch (e)
            {
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.HeatmapsState:
                case GameStateEvent.ParkEditorModeState:
                    {
                        DifferentParkModeEntered();
                        SetExtrasEnabled(false);
                        break;
                    }
                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                case GameStateEvent.QuitParkEditorModeState:
                    {
                        DifferentParkModeExited();
                        SetExtrasEnabled(true);
                        break;
                    }
                case GameStateEvent.ParkLoading:
                case GameStateEvent.ParkExited:
                    {
                        IsCurrentlyInPark = false;
                        if (inventoryConsistencyCoroutine != null)
                        {
                            CoroutineRunner.StopCoroutine(inventoryConsistencyCoroutine);
                            inventoryConsistencyCoroutine = null;
                        }
                        break;
                    }
                case GameStateEvent.ParkBeingEntered:
                    {
                        break;
                    }
                case GameStateEvent.ParkEntered:
                    {
                        break;
                    }
            }
        }
        else if (gameEvent is TutorialEvent)
        {
            TutorialEvent e = (TutorialEvent)gameEvent;
            switch (e)
            {
                case TutorialEvent.SequenceCompleted:
                    // Only the string payload "Sequence1" shows the marketing plane; other
                    // payloads and non-string data are ignored.
                    if (data is string && (string)data == "Sequence1")
                    {
                        SetMarketingPlaneVisibility(true);
                    }
                    break;
            }
        }
        else if (gameEvent is InfluenceSystemEvent)
        {
            InfluenceSystemEvent e = (InfluenceSystemEvent)gameEvent;
            switch (e)
            {
                case InfluenceSystemEvent.EntityConnectionToEntranceChangedStatus:
                    {
                        // Passes the entity's current ConnectedToEntrance flag, so statistics
                        // follow each change in connection state.
                        if (data != null && data is InfluenceSystemEventCommandStruct)
                        {
                            InfluenceSystemEventCommandStruct cs = (InfluenceSystemEventCommandStruct)data;
                            if (cs.parkEntity != null)
                            {
                                parkStatisticsCalc.ModifyConnectedState(cs.parkEntity, cs.parkEntity.ConnectedToEntrance);
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Snow is shown only for the Xmas season when seasonal effects are not disabled; otherwise
    /// enabling hides it.
    /// </summary>
    private void EnableSeasonal()
    {
        if (snowParticle)
        {
            if (SeasonalManager.Instance.SeasonEnum == FilterEnum.Xmas && !SeasonalManager.Instance.IsSeasonalFXDisabled)
            {
                snowParticle.SetActive(true);
            }
            else
            {
                snowParticle.SetActive(false);
            }
        }
    }

    private void DisableSeasonal()
    {
        if (snowParticle)
        {
            snowParticle.SetActive(false);
        }
    }

    private void SetMarketingPlaneVisibility(bool enable)
    {
        if (marketingPlane != null)
        {
            marketingPlane.SetActive(enable);
        }
    }

    /// <summary>
    /// Waits until ParkManager has a current park and reads night time from it. The float is set on
    /// the shared material, so it changes every renderer that uses that material.
    /// </summary>
    private IEnumerator SetParkEntranceNightLightState()
    {
        while (ParkManager.currentPark == null)
        {
            yield return null;
        }

        bool isNightTime = ParkManager.currentPark.IsNightTime();
        if (parkEntranceExtraNightLights != null)
        {
            parkEntranceExtraNightLights.SetActive(isNightTime);
        }

        MeshRenderer parkEntranceRenderer = parkEntrance == null ? null : parkEntrance.MeshRenderer;
        if (parkEntranceRenderer == null)
        {
            yield break;
        }

        float lightState = isNightTime ? 1 : 0;
        parkEntrance.MeshRenderer.sharedMaterial.SetFloat(NightLightPropertyID, lightState);
    }

    /// <summary>
    /// Yields at index 0 too, so the first batch starts on the next frame. Eight names are
    /// refreshed per frame: 20 entities take three frames.
    /// </summary>
    private IEnumerator LocalizeParkEntitiesNames()
    {
        List<ParkEntity> parkEntitiesCopy = new List<ParkEntity>(parkEntities);

        int parkEntitiesCount = parkEntitiesCopy.Count;
        for (int i = 0; i < parkEntitiesCount; ++i)
        {
            if ((i & 7) == 0) // do 8 items at a time
                yield return null;

            if (parkEntitiesCopy != null && parkEntitiesCopy[i] != null)
            {
                parkEntitiesCopy[i].SetParkEntityName();
            }
        }
    }

    /// <summary>
    /// Must alternate with DifferentParkModeExited, because entering twice would snapshot the
    /// already hidden objects and keep them hidden on exit.
    /// </summary>
    private void DifferentParkModeEntered()
    {
        if (turnedOffForDifferentModes != null && turnedOffForDifferentModes.Length > 0)
        {
            turnedOffForDifferentModesActiveState = new bool[turnedOffForDifferentModes.Length];

            for (int i = 0; i < turnedOffForDifferentModes.Length; i++)
            {
                if (turnedOffForDifferentModes[i] != null)
                {
                    turnedOffForDifferentModesActiveState[i] = turnedOffForDifferentModes[i].activeSelf;
                    if (turnedOffForDifferentModesActiveState[i])
                    {
                        turnedOffForDifferentModes[i].SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restores only from a snapshot matching the array's length, then discards it.
    /// </summary>
    private void DifferentParkModeExited()
    {
        if (turnedOffForDifferentModes != null && turnedOffForDifferentModesActiveState != null && turnedOffForDifferentModes.Length == turnedOffForDifferentModesActiveState.Length)
        {
            for (int i = 0; i < turnedOffForDifferentModes.Length; i++)
            {
                if (turnedOffForDifferentModes[i] != null)
                {
                    turnedOffForDifferentModes[i].SetActive(turnedOffForDifferentModesActiveState[i]);
                }
            }

            turnedOffForDifferentModesActiveState = null;
        }
    }

    public void OnCardUpgrade(OwnedCard card)
    {
        parkStatisticsCalc.OnCardUpgraded(card);
    }

    /// <summary>
    /// Replaces any previous calculator and its totals, so it must run before entities are added,
    /// or their capacity is lost.
    /// </summary>
    public void InitialzeParkStatisticsCalculator()
    {
        parkStatisticsCalc = new ParkStatisticsCalculator();
        parkStatisticsCalc.CalculateMaxCapacityValues();
    }

    public void AddDecorationToParkStatistics(DecoratedBrick brick)
    {
        parkStatisticsCalc.AddDecorationValueForEntity(brick);
    }

    public void RemoveDecorationFromParkStatistics(DecoratedBrick brick)
    {
        parkStatisticsCalc.RemoveDecorationValueForEntity(brick);
    }

    /// <summary>
    /// Goes through the hash bucket, so it is true while at least one entity with that id is
    /// placed.
    /// </summary>
    public bool HasPlacedItem(string identificationName)
    {
        return GetParkEntitiesCountById(identificationName) > 0;
    }

    /// <summary>
    /// Only jets tagged ParkEntityExtra are toggled; others keep their state.
    /// </summary>
    private void SetExtrasEnabled(bool enabled)
    {
        // Enable / Disable water jets
        if(waterJets != null)
        {
            foreach (GameObject jet in waterJets)
            {
                if (jet != null && jet.CompareTag(TAG_PARK_ENTITY_EXTRA))
                    jet.SetActive(enabled);
            }
        }
    }
}
